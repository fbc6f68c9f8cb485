/*
 * Workflow action that changes an Active Directory user account's enabled state,
 * password-never-expires setting, must-change-password-at-next-logon setting and expiry date.
 * ActionBody validates the inputs and finds the user through a session built from the stored
 * LoginPassAD and ADOptions. It then edits userAccountControl, pwdLastSet and accountExpires in
 * the entry's property cache. Each setting is a three-way choice, and KeepExisting leaves its
 * attribute untouched. All edits are written together by the single CommitChanges at the end.
 */
using FenmeBex.Activities.Common;
using WelteNo.Common.ActiveDirectory;
using System;
using System.DirectoryServices;
using System.Threading.Tasks;

namespace WelteNo
{
    public class ChangeActiveDirectoryAccountSettingsInput : WFActionInput
    {
        public string UserLogonName { get; set; }
        public int AccountEnable { get; set; }
        public int PasswordNeverExpires { get; set; }
        public int ChangePasswordNextLogon { get; set; }
        public int AccountExpires { get; set; }
        public object AccountExpirationDate { get; set; }
    }

    public class ChangeActiveDirectoryAccountSettingsOutput : WFActionOutput
    {
    }
    
    [WFAction(ID = "{B53D54A8-5C28-411E-ACCB-8C7958655FD7}")]
    public class ChangeActiveDirectoryAccountSettings : DirectActionWF<ChangeActiveDirectoryAccountSettingsInput, ChangeActiveDirectoryAccountSettingsOutput>
    {
        // The choices of the settings: 0 keeps the account's value, 1 turns the setting on, 2 turns it off.
        private const int KeepExisting = 0;
        private const int Yes = 1;
        /// <summary>
        /// userAccountControl bit that marks the account as disabled.
        /// </summary>
        private const int AccountDisableFlag = 0x2;
        /// <summary>
        /// userAccountControl bit that stops the password from expiring.
        /// </summary>
        private const int DontExpirePasswordFlag = 0x10000;
        /// <summary>
        /// The largest long value, which is the accountExpires value for an account that never
        /// expires.
        /// </summary>
        private const long NeverExpires = 0x7FFFFFFFFFFFFFFF;

        private string adUsername;
        private string adPassword;

        public string UserLogonName { get; set; }

        public int AccountEnable { get; set; }

        public int PasswordNeverExpires { get; set; }

        public int ChangePasswordNextLogon { get; set; }

        public int AccountExpires { get; set; }

        public object AccountExpirationDate { get; set; }

        #region WorkFlow Stored properties

        [WFStoreProperty]
        public string LoginPassAD { get; set; }

        [WFStoreProperty]
        public ADOptions ADOptions { get; set; }

        #endregion

        /// <summary>
        /// Called only when AccountExpires is Yes. A DateTime is used as it is, and a string goes
        /// through DateTime.Parse with the current culture, which throws on text it can't read. A
        /// missing value or any other type throws a parameter exception.
        /// </summary>
        private DateTime GetExpirationDate()
        {
            if (AccountExpirationDate == null)
            {
                throw new ParameterEmptyException("AccountExpirationDate");
            }

            DateTime expirationDate;
            if (AccountExpirationDate is DateTime)
            {
                expirationDate = (DateTime)AccountExpirationDate;
            }
            else if (AccountExpirationDate is string)
            {
                expirationDate = DateTime.Parse((string)AccountExpirationDate);
            }
            else
            {
                throw new ParameterException("AccountExpirationDate must be a Date/Time or string value.");
            }
            return expirationDate;
        }

        protected void ValidateArguments()
        {
            if (!ADUtils.IsLocalMachineInDomain())
            {
                throw new HweException("The local machine is not on the domain.");
            }

            if (string.IsNullOrWhiteSpace(UserLogonName))
            {
                throw new ParameterEmptyException("UserLogonName");
            }
        }

        public ChangeActiveDirectoryAccountSettings(ChangeActiveDirectoryAccountSettingsInput input) : base(input)
        {
            UserLogonName = input.UserLogonName;
            AccountEnable = input.AccountEnable;
            PasswordNeverExpires = input.PasswordNeverExpires;
            ChangePasswordNextLogon = input.ChangePasswordNextLogon;
            AccountExpires = input.AccountExpires;
            AccountExpirationDate = input.AccountExpirationDate;
        }

        protected override async Task<ChangeActiveDirectoryAccountSettingsOutput> ActionBody()
        {
            ValidateArguments();
            using (var activeDirectory = new ActiveDirectory(LoginPassAD, ADOptions))
            using (var user = ADUtils.GetFoundEntry(activeDirectory, activeDirectory.PerformGcAccountSearch(UserLogonName, AdObjectClass.User), UserLogonName))
            {
                // The existing flags are read first so that only the two targeted bits change and
                // every other bit is written back as it was.
                int flags = Convert.ToInt32(user.Properties["userAccountControl"].Value);
                // setWhenYes is false here because the bit means "disabled". Choice 1 (enable)
                // clears it, so 0x202 becomes 0x200, and choice 2 sets it, so 0x200 becomes 0x202.
                flags = ChangeFlag(flags, AccountDisableFlag, AccountEnable, false);
                // Here the bit means the setting itself, so choice 1 sets 0x10000 and choice 2
                // clears it.
                flags = ChangeFlag(flags, DontExpirePasswordFlag, PasswordNeverExpires, true);
                user.Properties["userAccountControl"].Value = flags;
                if (ChangePasswordNextLogon != KeepExisting)
                {
                    // A pwdLastSet of 0 makes the user change the password at next logon. A value
                    // of -1 makes the directory record the current time, which removes that
                    // requirement.
                    user.Properties["pwdLastSet"].Value = ChangePasswordNextLogon == Yes ? 0 : -1;
                }

                if (AccountExpires != KeepExisting)
                {
                    // ToFileTimeUtc gives the Windows file time that accountExpires holds. A
                    // DateTime whose Kind is Unspecified is treated as UTC as it stands.
                    long expires = AccountExpires == Yes ? GetExpirationDate().ToFileTimeUtc() : NeverExpires;
                    user.Properties["accountExpires"].Value = expires.ToString();
                }

                user.CommitChanges();
            }

            WriteToLog(string.Format("Settings of the account \"{0}\" have been changed.", UserLogonName));
            return new ChangeActiveDirectoryAccountSettingsOutput { Succeded = true };
        }

        /// <summary>
        /// Returns flags with flag set or cleared according to choice. 0 leaves flags unchanged,
        /// and 1 sets the bit when setWhenYes is true and clears it otherwise. Any other value,
        /// including 2, does the opposite of 1.
        /// </summary>
        private static int ChangeFlag(int flags, int flag, int choice, bool setWhenYes)
        {
            if (choice == KeepExisting)
            {
                return flags;
            }

            return (choice == Yes) == setWhenYes ? flags | flag : flags & ~flag;
        }
    }
}
