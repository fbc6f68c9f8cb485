/*
 * Replaces sender or recipient profile macros in text for the SharePoint user with the given
 * e-mail address. It uses the personal replacer from EmailMacroReplacerFactory and profile models
 * from the injected factory.
 */
using System;
using WelteNo.Common.Administration;

namespace WelteNo.Common.Email
{
    using SharePoint = global::WelteNo.SharePoint;
    public class EmailMacroExpander
    {
        private readonly EmailMacroReplacer replacer = EmailMacroReplacerFactory.CreateForPersonal();

        public EmailMacroExpander(IUserProfileModelFactory userProfileModelFactory, SharePoint SP)
        {
            // Both dependencies are required; a null throws ArgumentNullException at construction.
            UserProfileModelFactory = userProfileModelFactory ?? throw new ArgumentNullException(nameof(userProfileModelFactory));
            this.SP = SP ?? throw new ArgumentNullException(nameof(SP));
        }

        private IUserProfileModelFactory UserProfileModelFactory { get; }
        private SharePoint SP { get; }

        /// <summary>
        /// Null text is treated as empty. The user lookup runs before the macro check, so it
        /// happens even when text has no sender macros; the profile model is built only when one is
        /// present.
        /// </summary>
        public string ReplaceSenderMacros(string text, string userEmailAddress)
        {
            if (String.IsNullOrWhiteSpace(userEmailAddress))
                throw new ArgumentException("The email address cannot be null or empty.", nameof(userEmailAddress));

            if (text == null)
                text = String.Empty;

            var user = EmailToUser(userEmailAddress);

            if (replacer.HasSenderMacros(text)) text = replacer.ReplaceSenderMacros(text, UserProfileModelFactory.CreateCached(user));

            return text;
        }

        /// <summary>
        /// Same steps as ReplaceSenderMacros, with the recipient macro set.
        /// </summary>
        public string ReplaceRecipientMacros(string text, string userEmailAddress)
        {
            if (String.IsNullOrWhiteSpace(userEmailAddress))
                throw new ArgumentException("The email address cannot be null or empty.", nameof(userEmailAddress));

            if (text == null)
                text = String.Empty;

            var user = EmailToUser(userEmailAddress);

            if (replacer.HasRecipientMacros(text)) text = replacer.ReplaceRecipientMacros(text, UserProfileModelFactory.CreateCached(user));

            return text;
        }

        private Microsoft.SharePoint.Client.User EmailToUser(string userEmailAddress)
        {
            return SP.GetUserByEmail(userEmailAddress);
        }
    }
}
