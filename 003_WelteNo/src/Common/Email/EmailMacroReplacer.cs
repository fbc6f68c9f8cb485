/*
 * Holds two case-insensitive tables that map macro names to user-profile fields: one for recipient
 * macros, and one for the same macros prefixed "Sender". An IMacroFinder uses these tables to
 * detect or substitute macros in text. The factory below builds the instance used for personal
 * e-mail.
 */
using System;
using System.Collections.Generic;
using WelteNo.Common.Administration;

namespace WelteNo.Common.Email
{
    internal class EmailMacroReplacer
    {
        protected readonly Dictionary<string, Func<IUserProfileModel, string>> recipientProfileMacros = new Dictionary<string, Func<IUserProfileModel, string>>(StringComparer.OrdinalIgnoreCase);
        protected readonly Dictionary<string, Func<IUserProfileModel, string>> senderProfileMacros = new Dictionary<string, Func<IUserProfileModel, string>>(StringComparer.OrdinalIgnoreCase);
        protected readonly IMacroFinder _macroFinder;

        public EmailMacroReplacer(IMacroFinder macroFinder)
        {
            if (macroFinder == null)
                throw new ArgumentNullException(nameof(macroFinder));

            recipientProfileMacros.Add("Name", m => m.Title);
            recipientProfileMacros.Add("Department", m => m.Department);
            recipientProfileMacros.Add("AccountName", m => m.AccountName);
            recipientProfileMacros.Add("JobTitle", m => m.JobTitle);
            recipientProfileMacros.Add("Manager", m => m.Manager);
            recipientProfileMacros.Add("MobilePhone", m => m.MobilePhone);
            recipientProfileMacros.Add("WorkPhone", m => m.WorkPhone);
            recipientProfileMacros.Add("WorkEmail", m => m.WorkEmail);
            recipientProfileMacros.Add("FirstName", m => m.FirstName);
            recipientProfileMacros.Add("LastName", m => m.LastName);
            recipientProfileMacros.Add("Office", m => m.Office);

            // Runs after every recipient entry exists, so the sender table gets the same eleven
            // fields as "SenderName", "SenderDepartment" and so on. Lookups ignore case, so
            // "sendername" matches too.
            foreach (var pair in recipientProfileMacros)
                senderProfileMacros.Add("Sender" + pair.Key, pair.Value);

            _macroFinder = macroFinder;
        }

        public bool HasSenderMacros(string text)
        {
            bool hasMacro = false;
            // |= does not short-circuit, so the callback runs for every macro found; the result is
            // true if any name is a known sender macro.
            _macroFinder.Find(text, m => hasMacro |= senderProfileMacros.ContainsKey(m));
            return hasMacro;
        }

        public string ReplaceSenderMacros(string text, IUserProfileModel sender)
        {
            if (text == null)
                throw new ArgumentNullException(nameof(text));

            if (sender == null)
                throw new ArgumentNullException(nameof(sender));

            // Known names are replaced by the sender's profile value; for an unknown name the
            // callback returns the name itself.
            return _macroFinder.FindAndReplace(text, m => senderProfileMacros.ContainsKey(m) ? senderProfileMacros[m](sender) : m);
        }

        public bool HasRecipientMacros(string text)
        {
            bool hasMacro = false;
            // Recipient keys have no prefix, so "SenderName" does not count as a recipient macro
            // here.
            _macroFinder.Find(text, m => hasMacro |= recipientProfileMacros.ContainsKey(m));
            return hasMacro;
        }

        public string ReplaceRecipientMacros(string text, IUserProfileModel recipient)
        {
            if (text == null)
                throw new ArgumentNullException(nameof(text));

            if (recipient == null)
                throw new ArgumentNullException(nameof(recipient));

            return _macroFinder.FindAndReplace(text, m => recipientProfileMacros.ContainsKey(m) ? recipientProfileMacros[m](recipient) : m);
        }
    }

    internal static class EmailMacroReplacerFactory
    {
        public static EmailMacroReplacer CreateForPersonal()
        {
            // Passes "%" for both MacroSettings arguments.
            return new EmailMacroReplacer(new StateMachineMacroFinder(new MacroFinderStateMachine.MacroSettings("%", "%")));
        }
    }
}
