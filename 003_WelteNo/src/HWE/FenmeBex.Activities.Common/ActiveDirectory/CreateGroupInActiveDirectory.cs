/*
 * Workflow action that creates a group in a given Active Directory container. ActionBody validates
 * the inputs and resolves Container through GetEntryByCnDn on a session built from the stored
 * LoginPassAD and ADOptions. It then adds a child group object named by LogonName and commits it.
 * Only sAMAccountName is set, so the group gets whatever type the directory gives a new group by
 * default.
 */
using FenmeBex.Activities.Common;
using WelteNo.Common.ActiveDirectory;
using System.DirectoryServices;
using System.Threading.Tasks;

namespace WelteNo
{
    public class CreateGroupInActiveDirectoryInput : WFActionInput
    {
        public string Container { get; set; }
        public string LogonName { get; set; }
    }

    public class CreateGroupInActiveDirectoryOutput : WFActionOutput
    {
    }
    
    [WFAction(ID = "{A234C83C-C4BA-4C14-8078-BAD78B89B396}")]
    public class CreateGroupInActiveDirectory : DirectActionWF<CreateGroupInActiveDirectoryInput, CreateGroupInActiveDirectoryOutput>
    {
        public string Container { get; set; }

        public string LogonName { get; set; }

        #region WorkFlow Stored properties

        [WFStoreProperty]
        public string LoginPassAD { get; set; }

        [WFStoreProperty]
        public ADOptions ADOptions { get; set; }

        #endregion

        public CreateGroupInActiveDirectory(CreateGroupInActiveDirectoryInput input)
            : base(input)
        {
            Container = input.Container;
            LogonName = input.LogonName;
        }

        protected void ValidateArguments()
        {
            if (!ADUtils.IsLocalMachineInDomain())
            {
                throw new HweException("The local machine is not on the domain.");
            }

            if (string.IsNullOrWhiteSpace(Container))
            {
                throw new ParameterEmptyException("Container");
            }

            if (string.IsNullOrWhiteSpace(LogonName))
            {
                throw new ParameterEmptyException("LogonName");
            }
        }

        protected override async Task<CreateGroupInActiveDirectoryOutput> ActionBody()
        {
            ValidateArguments();
            using (var activeDirectory = new ActiveDirectory(LoginPassAD, ADOptions))
            using (var container = activeDirectory.GetEntryByCnDn(Container))
            using (var group = container.Children.Add("CN=" + LogonName.EscapeLdapPath(), AdObjectClass.Group))
            {
                group.Properties["sAMAccountName"].Value = LogonName;
                // The object is created in the directory only at this call, so a name that already
                // exists in the container fails here.
                group.CommitChanges();
            }

            WriteToLog(string.Format("Group \"{0}\" has been created in \"{1}\".", LogonName, Container));
            return new CreateGroupInActiveDirectoryOutput { Succeded = true };
        }
    }
}
