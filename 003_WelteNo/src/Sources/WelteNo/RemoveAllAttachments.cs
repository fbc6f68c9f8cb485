/*
 * Declares only the input and output shapes of an attachment-removal action. The input carries an
 * All string, the item URL and a credential string, and the output holds an integer Variable.
 */
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using DocumentFormat.OpenXml.Wordprocessing;

namespace WelteNo
{
    public class RemoveAllAttachmentsInput : WFActionInput
    {
       public string All { get; set; }
       public string ListItemUrl { get; set; }

       public string TokenOrLoginPass { get; set; }
       public RemoveAllAttachmentsInput()
            : base()
        { }
    }

    public class RemoveAllAttachmentsOutput : WFActionOutput
    {
        public int Variable { get; set; }
        public RemoveAllAttachmentsOutput()
            : base()
        { }
    }
}
