using System;
using System.Collections.Generic;
using System.Net.Mail;
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;
using WelteNo.Common.Administration;

namespace WelteNo.Common.Email
{
    using SharePoint = global::WelteNo.SharePoint;

    public partial class EmailSender
    {
        /// <summary>
        /// The expander of the macros (%Name%, %SenderName%, ...) from the profiles of the site's users.
        /// </summary>
        internal static EmailMacroExpander CreateMacroExpander(ClientContext context)
        {
            return new EmailMacroExpander(new UserProfileModelFactory(context), new SharePoint(context));
        }

        /// <summary>
        /// The text with the sender's macros expanded and, for a message to one recipient, the recipient's; an
        /// address that is no user of the site leaves its macros as written.
        /// </summary>
        private static string ExpandMacros(EmailForSend email, string text, List<MailAddress> to)
        {
            if (email.MacroExpander == null)
            {
                return text;
            }

            text = Expand(text, t => email.MacroExpander.ReplaceSenderMacros(t, email.From.Address));
            return to.Count == 1 ? Expand(text, t => email.MacroExpander.ReplaceRecipientMacros(t, to[0].Address)) : text;
        }

        private static string Expand(string text, Func<string, string> replace)
        {
            try
            {
                return replace(text);
            }
            catch (HweItemNotFoundException)
            {
                return text;
            }
        }
    }
}
