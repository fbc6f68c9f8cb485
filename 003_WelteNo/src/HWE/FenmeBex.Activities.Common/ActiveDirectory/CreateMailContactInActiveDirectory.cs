/*
 * Workflow action that creates a contact object for an external e-mail address in an Active
 * Directory container, optionally mail-enabled. ActionBody validates the inputs, resolves
 * Container on a session built from the stored LoginPassAD and ADOptions, adds the contact named
 * by LogonName and sets its display name and mail. When MailEnable is 1, it also adds the Exchange
 * alias and address attributes. One CommitChanges writes everything.
 */
using FenmeBex.Activities.Common;
using WelteNo.Common.ActiveDirectory;
using System.DirectoryServices;
using System.Threading.Tasks;

namespace WelteNo
{
    public class CreateMailContactInActiveDirectoryInput : WFActionInput
    {
        public string Container { get; set; }
        public string LogonName { get; set; }
        public string ContactDisplayName { get; set; }
        public string Alias { get; set; }
        public string ExternalEmail { get; set; }
        public int MailEnable { get; set; }
    }

    public class CreateMailContactInActiveDirectoryOutput : WFActionOutput
    {
    }
    
    [WFAction(ID = "{777F9463-BDD3-451E-BC94-82F10A5FA6FF}")]
    public class CreateMailContactInActiveDirectory : DirectActionWF<CreateMailContactInActiveDirectoryInput, CreateMailContactInActiveDirectoryOutput>
    {
        public string Container { get; set; }

        public string LogonName { get; set; }

        public string ContactDisplayName { get; set; }

        public string Alias { get; set; }

        public string ExternalEmail { get; set; }

        public int MailEnable { get; set; }

        #region WorkFlow Stored properties

        [WFStoreProperty]
        public string LoginPassAD { get; set; }

        [WFStoreProperty]
        public ADOptions ADOptions { get; set; }

        #endregion

        /// <summary>
        /// Only 1 counts as enabled; any other value leaves the contact without the Exchange
        /// attributes.
        /// </summary>
        protected bool IsMailEnable
        {
            get { return MailEnable == 1; }
        }

        public CreateMailContactInActiveDirectory(CreateMailContactInActiveDirectoryInput input)
            : base(input)
        {
            Container = input.Container;
            LogonName = input.LogonName;
            ContactDisplayName = input.ContactDisplayName;
            Alias = input.Alias;
            ExternalEmail = input.ExternalEmail;
            MailEnable = input.MailEnable;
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

            if (string.IsNullOrWhiteSpace(ContactDisplayName))
            {
                throw new ParameterEmptyException("ContactDisplayName");
            }

            // Alias is required only for a mail-enabled contact.
            if (IsMailEnable && string.IsNullOrWhiteSpace(Alias))
            {
                throw new ParameterEmptyException("Alias");
            }

            if (string.IsNullOrWhiteSpace(ExternalEmail))
            {
                throw new ParameterEmptyException("ExternalEmail");
            }
        }

        protected override async Task<CreateMailContactInActiveDirectoryOutput> ActionBody()
        {
            ValidateArguments();
            using (var activeDirectory = new ActiveDirectory(LoginPassAD, ADOptions))
            using (var container = activeDirectory.GetEntryByCnDn(Container))
            using (var contact = container.Children.Add("CN=" + LogonName.EscapeLdapPath(), "contact"))
            {
                contact.Properties["displayName"].Value = ContactDisplayName;
                contact.Properties["mail"].Value = ExternalEmail;
                if (IsMailEnable)
                {
                    // Exchange: mail to the alias goes on to the external address
                    contact.Properties["mailNickname"].Value = Alias;
                    // The upper-case "SMTP:" prefix marks the primary address in targetAddress and
                    // proxyAddresses.
                    contact.Properties["targetAddress"].Value = "SMTP:" + ExternalEmail;
                    contact.Properties["proxyAddresses"].Add("SMTP:" + ExternalEmail);
                    string smtpDomain = activeDirectory.GetDefaultSmtpDomain();
                    if (!string.IsNullOrWhiteSpace(smtpDomain))
                    {
                        contact.Properties["proxyAddresses"].Add("smtp:" + Alias + "@" + smtpDomain);
                    }
                }

                contact.CommitChanges();
            }

            WriteToLog(string.Format("Mail contact \"{0}\" has been created in \"{1}\".", LogonName, Container));
            return new CreateMailContactInActiveDirectoryOutput { Succeded = true };
        }
    }
}
