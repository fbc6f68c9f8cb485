/*
 * Declares the input and output shapes for another send action. The input holds the sender, To and
 * Cc lists, JSON Bcc and attachment values, subject, body and a TokenOrLoginPass string, with no
 * Priority field. The output has no fields.
 */
using FenmeBex.Activities.Common;
using WelteNo.Common.Email;
using Microsoft.SharePoint.Client;
using System.Collections.ObjectModel;

namespace WelteNo
{
    public class SendEmailWithWordBodyInput : WFActionInput
    {
        public string FromEmailHeader { get; set; }

        public Collection<string> ToEmailHeader { get; set; }

        public Collection<string> CcEmailHeader { get; set; }

        public Newtonsoft.Json.Linq.JContainer BccEmailHeader { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public Newtonsoft.Json.Linq.JContainer AttachmentFiles { get; set; }

        public string TokenOrLoginPass { get; set; }
    }

    public class SendEmailWithWordBodyOutput : WFActionOutput
    {
    }
}
