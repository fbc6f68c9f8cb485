/*
 * Input holding the document URL, the new leaf name and a credential string.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class RenameDocumentInput : WFActionInput
    {
        public string ListItemUrl { get; set; }
        public string NewFileName { get; set; }
        public string TokenOrLoginPass { get; set; }
    }
}
