/*
 * Carries two boolean email delivery options as plain settable properties: one for sending
 * personal email, one for expanding macros.
 */
using System.Net.Mail;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Microsoft.SharePoint.Client;
using FenmeBex.Activities.Common;

namespace WelteNo.Common.Email
{
    class EmailDeliveryOptionsStoreProperty
    {
        public bool IsSendPersonalEmail { get; set; }
        public bool IsExpandMacros { get; set; }
    }
}
