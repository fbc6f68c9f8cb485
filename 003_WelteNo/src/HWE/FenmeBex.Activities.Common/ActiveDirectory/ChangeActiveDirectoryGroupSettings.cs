/*
 * Workflow action that changes an Active Directory group's type, description and e-mail address.
 * The constructor casts the integer GroupType input to AdGroupType. ActionBody finds the group
 * through a session built from the stored LoginPassAD and ADOptions, sets only the attributes that
 * were supplied and writes them with one CommitChanges. GetGroupTypeValue maps each group type
 * choice to its groupType number.
 */
using FenmeBex.Activities.Common;
using WelteNo.Common.ActiveDirectory;
using System.DirectoryServices;
using System.Threading.Tasks;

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
            // The cast accepts any int. Values without a matching case throw later, in the default
            // branch of GetGroupTypeValue.
            GroupType = (AdGroupType)input.GroupType;
            GroupDescription = input.GroupDescription;
            GroupEmail = input.GroupEmail;
        }

        protected override async Task<ChangeActiveDirectoryGroupSettingsOutput> ActionBody()
        {
            ValidateArguments();
            using (var activeDirectory = new ActiveDirectory(LoginPassAD, ADOptions))
            using (var group = ADUtils.GetFoundEntry(activeDirectory, activeDirectory.PerformGcAccountSearch(LogonName, AdObjectClass.Group), LogonName))
            {
                // KeepExisting skips the attribute, so GetGroupTypeValue's default branch is
                // reached only by values outside its cases.
                if (GroupType != AdGroupType.KeepExisting)
                {
                    group.Properties["groupType"].Value = GetGroupTypeValue(GroupType);
                }

                // Blank text counts as not supplied, so description and mail can be set or
                // replaced here but never cleared.
                if (!string.IsNullOrWhiteSpace(GroupDescription))
                {
                    group.Properties["description"].Value = GroupDescription;
                }

                if (!string.IsNullOrWhiteSpace(GroupEmail))
                {
                    group.Properties["mail"].Value = GroupEmail;
                }

                // Nothing reaches the directory until this call. If no setting was supplied, it
                // commits an unchanged entry.
                group.CommitChanges();
            }

            WriteToLog(string.Format("Settings of the group \"{0}\" have been changed.", LogonName));
            return new ChangeActiveDirectoryGroupSettingsOutput { Succeded = true };
        }

        /// <summary>
        /// The groupType attribute: the scope (global 0x2, domain local 0x4, universal 0x8), with 0x80000000 for security.
        /// </summary>
        private static int GetGroupTypeValue(AdGroupType groupType)
        {
            switch (groupType)
            {
                case AdGroupType.UniversalSecurity:
                    // 0x80000008 is above int.MaxValue, so unchecked reinterprets it as
                    // -2147483640, the signed form that the attribute holds.
                    return unchecked((int)0x80000008);
                case AdGroupType.GlobalSecurity:
                    return unchecked((int)0x80000002);
                case AdGroupType.DomainLocalSecurity:
                    return unchecked((int)0x80000004);
                case AdGroupType.UniversalDistribution:
                    // Distribution groups leave out the 0x80000000 bit and keep only the scope.
                    return 0x8;
                case AdGroupType.GlobalDistribution:
                    return 0x2;
                case AdGroupType.DomainLocalDistribution:
                    return 0x4;
                default:
                    throw new ParameterException("GroupType is invalid.");
            }
        }
    }
}
