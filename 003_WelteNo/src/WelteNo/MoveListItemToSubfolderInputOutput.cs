/*
 * Input and output contracts for moving a list item into a named subfolder, with separate source
 * and target credentials and an output URL.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class MoveListItemToSubfolderInput : WFActionInput
    {
        public string ListItemUrl { get; set; }
        public string SubfolderName { get; set; }

        public string SourceTokenOrLoginPass { get; set; }

        public string TargetTokenOrLoginPass { get; set; }
    }

    public class MoveListItemToSubfolderOutput : WFActionOutput
    {
        public string OutputUrl { get; set; }
    }
}
