/*
 * Declares the input and output contracts for a publish action as partial classes; the input
 * carries the item URL, a comment and credentials.
 */
using Microsoft.SharePoint.Client;
using FenmeBex.Activities.Common;
using static FenmeBex.Activities.Common.HwActivityUtils;
using PathIO = System.IO.Path;
using System.IO;
using static FenmeBex.Activities.Common.SpExtensions;

namespace WelteNo
{
    public partial class PublishItemInput : WFActionInput
    {
        public string ListItemUrl { get; set; }
        public string Comments { get; set; }
        public string TokenOrLoginPass { get; set; }

    }

    public partial class PublishItemOutput : WFActionOutput
    {
    }
}
