/*
 * Workflow action that writes one single-valued attribute of an Active Directory user. The
 * constructor copies the account name, attribute name and value from its input. ActionBody
 * validates them, builds an LDAP path from the stored ADOptions, and passes everything to
 * ADUtils.SetUserAttributeValue together with the stored LoginPassAD, then sets Succeded on the
 * output.
 */
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using WelteNo.Common;
using WelteNo.Common.ActiveDirectory;

namespace WelteNo
{
    public class SetUserAttributeInActiveDirectoryInput : WFActionInput
    {
        public string UserAccountName { get; set; }
        public string AttributeName { get; set; }
        public string AttributeValue { get; set; }
    }

    public class SetUserAttributeInActiveDirectoryOutput : WFActionOutput
    {
        public SetUserAttributeInActiveDirectoryOutput()
        {
        }
    }

    [WFAction(ID = "{2034685F-9A8D-44D2-81FE-EB186586F147}")]
    public class SetUserAttributeInActiveDirectory : DirectActionWF<SetUserAttributeInActiveDirectoryInput,
        SetUserAttributeInActiveDirectoryOutput>
    {
        public string UserAccountName { get; set; }
        public string AttributeName { get; set; }
        public string AttributeValue { get; set; }

        [WFStoreProperty]
        public string LoginPassAD { get; set; }

        [WFStoreProperty]
        public ADOptions ADOptions { get; set; }

        public SetUserAttributeInActiveDirectory(SetUserAttributeInActiveDirectoryInput input)
            : base(input)
        {
            this.UserAccountName = input.UserAccountName;
            this.AttributeName = input.AttributeName;
            this.AttributeValue = input.AttributeValue;
        }

        /// <summary>
        /// Only the account and attribute names must be non-blank; AttributeValue is not checked,
        /// so an empty or null value goes to ADUtils unchanged.
        /// </summary>
        void ValidateArguments()
        {
            if (!ADUtils.IsLocalMachineInDomain())
            {
                throw new HweException("The local machine is not on the domain.");
            }

            if (string.IsNullOrWhiteSpace(UserAccountName))
            {
                throw new ParameterEmptyException(nameof(UserAccountName));
            }

            if (string.IsNullOrWhiteSpace(AttributeName))
            {
                throw new ParameterEmptyException(nameof(AttributeName));
            }
        }

        protected override async Task<SetUserAttributeInActiveDirectoryOutput> ActionBody()
        {
            ValidateArguments();

            // Forest and ForestName come from the stored options rather than from the input, so
            // this action targets whichever forest the stored ADOptions holds.
            var ldapPath = CommonUtils.GetLdapPath(ADOptions.Forest, ADOptions.ForestName);

            new ADUtils(LoginPassAD).SetUserAttributeValue(ldapPath,
                UserAccountName, AttributeName, AttributeValue);

            var output = new SetUserAttributeInActiveDirectoryOutput();
            output.Succeded = true;

            return output;
        }
    }
}
