using System.Collections.Generic;

namespace FenmeBex.Activities.Common
{
    /// <summary>
    /// Base of every action output; Succeded/Error/Log is the wire contract the SharePoint proxy reads.
    /// </summary>
    public class WFActionOutput
    {
        public WFActionOutput()
        {
            Succeded = true;
        }

        public bool Succeded { get; set; }
        public string Error { get; set; }
        public List<string> Log { get; set; }
        public State State { get; set; }
    }
}
