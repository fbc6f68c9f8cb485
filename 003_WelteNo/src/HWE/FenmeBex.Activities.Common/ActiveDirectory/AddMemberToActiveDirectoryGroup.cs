/*
 * Workflow action that adds an account to an Active Directory group. ActionBody validates the
 * inputs, opens an ActiveDirectory session from the stored LoginPassAD and ADOptions, finds the
 * group through PerformGcAccountSearch and passes its entry to AddUser. AddUser looks up the
 * member, which may be a user or a group, and compares its distinguished name with the group's
 * member values. It writes the member only when it is absent, so a repeat run logs and changes
 * nothing. The session and the entries are disposed before the success line is logged.
 */
using FenmeBex.Activities.Common;
using WelteNo.Common.ActiveDirectory;
using System;
using System.DirectoryServices;
using System.Security.Principal;
using System.Threading.Tasks;

namespace WelteNo
{
    public class AddMemberToActiveDirectoryGroupInput : WFActionInput
    {
        public string UserLogonName { get; set; }
        public string GroupLogonName { get; set; }
    }

    public class AddMemberToActiveDirectoryGroupOutput : WFActionOutput
    {
    }
    
    [WFAction(ID = "{5AE0F1C8-BD55-4BB3-BE7A-D98946A405B2}")]
    public class AddMemberToActiveDirectoryGroup : DirectActionWF<AddMemberToActiveDirectoryGroupInput, AddMemberToActiveDirectoryGroupOutput>
    {
        public string UserLogonName { get; set; }

        public string GroupLogonName { get; set; }

        #region WorkFlow Stored properties

        /// <summary>
        /// The constructor doesn't set the two stored properties; ActionBody hands both to the
        /// ActiveDirectory session.
        /// </summary>
        [WFStoreProperty]
        public string LoginPassAD { get; set; }

        [WFStoreProperty]
        public ADOptions ADOptions { get; set; }

        #endregion

        public AddMemberToActiveDirectoryGroup(AddMemberToActiveDirectoryGroupInput input)
            : base(input)
        {
            UserLogonName = input.UserLogonName;
            GroupLogonName = input.GroupLogonName;
        }

        protected void ValidateArguments()
        {
            // The checks run in this order, so a machine outside the domain fails before any empty
            // name is reported.
            if (!ADUtils.IsLocalMachineInDomain())
            {
                throw new HweException("The local machine is not on the domain.");
            }

            if (string.IsNullOrWhiteSpace(UserLogonName))
            {
                throw new ParameterEmptyException("UserLogonName");
            }

            if (string.IsNullOrWhiteSpace(GroupLogonName))
            {
                throw new ParameterEmptyException("GroupLogonName");
            }
        }

        protected override async Task<AddMemberToActiveDirectoryGroupOutput> ActionBody()
        {
            ValidateArguments();
            using (var activeDirectory = new ActiveDirectory(LoginPassAD, ADOptions))
            {
                var groupAccount = activeDirectory.PerformGcAccountSearch(GroupLogonName, AdObjectClass.Group);
                // GetFoundEntry receives both the search result and the searched name. The
                // returned entry is disposed when AddUser returns.
                using (var group = ADUtils.GetFoundEntry(activeDirectory, groupAccount, GroupLogonName))
                {
                    AddUser(UserLogonName, group, activeDirectory);
                }
            }

            WriteToLog(string.Format("Account \"{0}\" is a member of \"{1}\".", UserLogonName, GroupLogonName));
            return new AddMemberToActiveDirectoryGroupOutput { Succeded = true };
        }

        private void AddUser(string username, DirectoryEntry group, ActiveDirectory activeDirectory)
        {
            // AdObjectClass.UserOrGroup lets a group be nested as a member, not only a user. If
            // nothing matches, an HweException is thrown before the group is touched.
            var userEntry = activeDirectory.PerformGcAccountSearch(username, AdObjectClass.UserOrGroup);
            if (userEntry == null)
            {
                throw new HweException(string.Format("Account \"{0}\" was not found in the Active Directory.", username));
            }

            using (var us = userEntry.GetDirectoryEntry())
            {
                // RefreshCache loads the attributes so that distinguishedName and objectSid can be
                // read from the property cache.
                us.RefreshCache();
                string userDN = us.Properties["distinguishedName"].Value.ToString();

                group.RefreshCache();
                // groupType arrives as a signed int, and the cast through uint keeps the bit
                // pattern: -2147483646 reads as 0x80000002, which is Global | Security. The value
                // is only logged.
                GroupTypeKind groupType = (GroupTypeKind)(uint)(int)group.Properties["groupType"].Value;
                WriteToServerLog("Group type: " + groupType);
                // Membership is decided by an exact comparison of the member's distinguished name
                // with the values in the group's member attribute.
                if (!group.Properties["member"].Contains(userDN))
                {
                    WriteToServerLog("Adding user: " + us.Path);
                    var sid = new SecurityIdentifier((byte[])us.Properties["objectSid"].Value, 0);
                    // The member is written as a <SID=...> string, which the directory resolves to
                    // the object with that SID, rather than as a DN.
                    string sidString = "<SID=" + sid.Value + ">";
                    group.Properties["member"].Add(sidString);
                    group.CommitChanges();
                    WriteToServerLog(string.Format("Member \"{0}\" was added to \"{1}\".", username, GroupLogonName));
                }
                else
                {
                    WriteToServerLog(string.Format("Account \"{0}\" is already a member of \"{1}\".", username, GroupLogonName));
                }
            }
        }

        /// <summary>
        /// Bits of the groupType attribute; here they only make the logged group type readable.
        /// </summary>
        [Flags]
        protected enum GroupTypeKind : uint
        {
            System = 0x00000001,
            Global = 0x00000002,
            DomainLocal = 0x00000004,
            Universal = 0x00000008,
            AppBasic = 0x00000010,
            AppQuery = 0x00000020,
            Security = 0x80000000
        }
    }
}
