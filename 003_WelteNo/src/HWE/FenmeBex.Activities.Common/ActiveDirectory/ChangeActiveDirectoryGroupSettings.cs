using FenmeBex.Activities.Common;
using WelteNo.Common.ActiveDirectory;
using System.DirectoryServices;

namespace WelteNo
{
    public class ChangeActiveDirectoryGroupSettingsInput : WFActionInput
    {
        public string LogonName { get; set; }
        public int GroupType { get; set; }
        public string GroupDescription { get; set; }
        public string GroupEmail { get; set; }
    }

    public class ChangeActiveDirectoryGroupSettingsOutput : WFActionOutput
    {
    }
    
    [WFAction(ID = "{7D1AAEB3-3BAA-4929-AE28-03113DC47997}")]
    public class ChangeActiveDirectoryGroupSettings : DirectActionWF<ChangeActiveDirectoryGroupSettingsInput, ChangeActiveDirectoryGroupSettingsOutput>
    {
        private string adUsername;
        private string adPassword;

        public string LogonName { get; set; }

        public AdGroupType GroupType { get; set; }

        public string GroupDescription { get; set; }

        public string GroupEmail { get; set; }

        #region WorkFlow Stored properties

        [WFStoreProperty]
        public string LoginPassAD { get; set; }

        [WFStoreProperty]
        public ADOptions ADOptions { get; set; }

        #endregion

        protected void ValidateArguments()
        {
            if (!ADUtils.IsLocalMachineInDomain())
            {
                throw new HweException("The local machine is not on the domain.");
            }

            if (string.IsNullOrWhiteSpace(LogonName))
            {
                throw new ParameterEmptyException("LogonName");
            }
        }

        public ChangeActiveDirectoryGroupSettings(ChangeActiveDirectoryGroupSettingsInput input) : base(input)
        {
            LogonName = input.LogonName;
            GroupType = (AdGroupType)input.GroupType;
            GroupDescription = input.GroupDescription;
            GroupEmail = input.GroupEmail;
        }
    }
}
