using FenmeBex.Activities.Common;
using WelteNo.Common.ActiveDirectory;
using System;
using System.DirectoryServices;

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
    }
}
