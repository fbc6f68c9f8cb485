/*
 * Workflow action that removes a user from an Active Directory group. The constructor copies the
 * user and group names from its input; ActionBody checks that the machine is domain-joined and
 * both names are non-blank, builds an LDAP path from the stored ADOptions, and awaits
 * ADUtils.RemoveUserFromGroup using the stored LoginPassAD. A failed check throws before any
 * directory call is made, and Succeded is set only after the awaited removal returns.
 */
using System.DirectoryServices;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using WelteNo.Common;
using WelteNo.Common.ActiveDirectory;

namespace WelteNo
{
    [WFAction(ID = "{5817433B-516C-415D-9B90-7044213A3BD6}")]
    public class RemoveMemberFromActiveDirectoryGroup : DirectActionWF<RemoveMemberFromActiveDirectoryGroupInput, RemoveMemberFromActiveDirectoryGroupOutput>
    {
        public string UserLogonName { get; set; }
        public string GroupLogonName { get; set; }

        [WFStoreProperty]
        public string LoginPassAD { get; set; }

        /// <summary>
        /// The constructor does not set this store property, yet ActionBody reads its Forest and
        /// ForestName directly, so it must already hold a value when the action runs.
        /// </summary>
        [WFStoreProperty]
        public ADOptions ADOptions { get; set; }

        public RemoveMemberFromActiveDirectoryGroup(RemoveMemberFromActiveDirectoryGroupInput input) : base(input)
        {
            this.UserLogonName = input.UserLogonName;
            this.GroupLogonName = input.GroupLogonName;
        }

        protected void ValidateArguments()
        {
            if (!ADUtils.IsLocalMachineInDomain())
            {
                throw new HweException("The local machine is not on the domain.");
            }

            if (string.IsNullOrWhiteSpace(UserLogonName))
            {
                throw new ParameterEmptyException(nameof(UserLogonName));
            }

            if (string.IsNullOrWhiteSpace(GroupLogonName))
            {
                throw new ParameterEmptyException(nameof(GroupLogonName));
            }
        }

        protected async override Task<RemoveMemberFromActiveDirectoryGroupOutput> ActionBody()
        {
            // Validation runs first so that an off-domain machine or a blank name fails with a
            // named exception rather than a directory error.
            ValidateArguments();

            var ldapPath = CommonUtils.GetLdapPath(ADOptions.Forest, ADOptions.ForestName);

            await new ADUtils(LoginPassAD).RemoveUserFromGroup(ldapPath, UserLogonName, GroupLogonName);

            var output = new RemoveMemberFromActiveDirectoryGroupOutput();
            output.Succeded = true;
            return output;
        }
    }
}
