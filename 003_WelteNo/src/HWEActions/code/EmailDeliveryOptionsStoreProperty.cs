using System.Net.Mail;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Utilities;
using FenmeBex.Activities.Common;
using FenmeBex.Activities.Common.Actions;

namespace WelteNo.Common.Email
{
    class EmailDeliveryOptionsStoreProperty
    {
        public bool IsSendPersonalEmail { get; set; }
        public bool IsExpandMacros { get; set; }
    }
}
