using FenmeBex.Activities.Common;
using FenmeBex.Activities.Common.HWE2013;
using Newtonsoft.Json;

namespace WelteNo.Common.Email
{
    /// <summary>
    /// Reads the e-mail options that SetSmtpServerOptions and SetEmailDeliveryOptions saved for the workflow.
    /// </summary>
    internal static class EmailStorePropertiesDecoder
    {
        /// <summary>
        /// The delivery options; none saved: one message for all recipients, macros left as they are.
        /// </summary>
        public static EmailDeliveryOptionsStoreProperty DecodeDeliveryOptions(string emailDeliveryOptions)
        {
            if (string.IsNullOrWhiteSpace(emailDeliveryOptions))
            {
                return new EmailDeliveryOptionsStoreProperty();
            }

            return JsonConvert.DeserializeObject<EmailDeliveryOptionsStoreProperty>(emailDeliveryOptions);
        }

        public static SmtpOptionsStoreProperty DecodeSmtpOptions(string smtpOptions)
        {
            if (string.IsNullOrWhiteSpace(smtpOptions))
            {
                throw new HweException("The SMTP server is not set. Use the SetSmtpServerOptions action.");
            }

            return JsonConvert.DeserializeObject<SmtpOptionsStoreProperty>(smtpOptions);
        }

        /// <summary>
        /// Gives an e-mail whose delivery options expand macros the expander of its macros, from the profiles of the
        /// running action's site.
        /// </summary>
        public static void SetEmailToEmailAutomationInfo(EmailSender.EmailForSend email)
        {
            if (email.AreMacrosExpanded)
            {
                email.MacroExpander = EmailSender.CreateMacroExpander(ActionRequestContext.Action.GetClientContext(null, null));
            }
        }
    }
}
