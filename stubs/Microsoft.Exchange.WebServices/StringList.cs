// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data; Exchange is a server and no package is served):
// a list of strings of an item (categories, companies).
using System.Collections.Generic;

namespace Microsoft.Exchange.WebServices.Data
{
    public class StringList : List<string>
    {
        public StringList()
        {
        }

        internal StringList(IEnumerable<string> strings) : base(strings)
        {
        }
    }
}
