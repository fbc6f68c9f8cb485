/*
 * Workflow action that sets a multi-valued attribute of an Active Directory user. The input value
 * arrives as an untyped object, and ValidateArguments turns it into a list of strings before it
 * checks the names. ActionBody then passes that list to ADUtils.SetUserMVAttributeValue along with
 * the LDAP path built from the stored ADOptions and the stored LoginPassAD. ValidateArguments must
 * run before the directory call, because AttributeValue stays null until it does.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using WelteNo.Common;
using WelteNo.Common.ActiveDirectory;

namespace WelteNo
{
    public class SetUserMVAttributeInActiveDirectoryInput : WFActionInput
    {
        public string UserAccountName { get; set; }
        public string AttributeName { get; set; }
        public object AttributeValue { get; set; }
    }

    public class SetUserMVAttributeInActiveDirectoryOutput : WFActionOutput
    {
        public SetUserMVAttributeInActiveDirectoryOutput()
        {
        }
    }

    [WFAction(ID = "{96AA1D70-E104-40D4-8F72-1D8C946E2433}")]
    public class SetUserMVAttributeInActiveDirectory : DirectActionWF<SetUserMVAttributeInActiveDirectoryInput,
        SetUserMVAttributeInActiveDirectoryOutput>
    {
        public string UserAccountName { get; set; }
        public string AttributeName { get; set; }
        /// <summary>
        /// Holds the raw input value, whose shape is only known at run time; AttributeValue holds
        /// the converted list.
        /// </summary>
        public object AttributeValueTmp { get; set; }
        public IList<string> AttributeValue { get; set; }

        [WFStoreProperty]
        public string LoginPassAD { get; set; }

        [WFStoreProperty]
        public ADOptions ADOptions { get; set; }

        public SetUserMVAttributeInActiveDirectory(SetUserMVAttributeInActiveDirectoryInput input)
            : base(input)
        {
            this.UserAccountName = input.UserAccountName;
            this.AttributeName = input.AttributeName;
            this.AttributeValueTmp = input.AttributeValue;
        }

        private void ValidateArguments()
        {
            if (!ADUtils.IsLocalMachineInDomain())
            {
                throw new HweException("The local machine is not on the domain.");
            }

            try
            {
                Dictionary<string, object> dictionary = new Dictionary<string, object>();
                // The dynamic cast makes TryGetDictionary bind at run time according to the
                // value's actual type. On success only the dictionary's values are kept, each
                // formatted as a string in enumeration order, and the keys are dropped; for
                // example, values "a" and 5 become ["a", "5"].
                if (TryGetDictionary((dynamic)AttributeValueTmp, out dictionary))
                {
                    AttributeValue = dictionary.Select(value => $"{value.Value}").ToList();
                }
                else
                {
                    throw new Exception("The attribute value has incorrect format.");
                }
            }
            catch (Exception e)
            {
                throw new Exception("Can't parse property values. " + e.Message);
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

        protected override async Task<SetUserMVAttributeInActiveDirectoryOutput> ActionBody()
        {
            ValidateArguments();

            var ldapPath = CommonUtils.GetLdapPath(ADOptions.Forest, ADOptions.ForestName);

            new ADUtils(LoginPassAD).SetUserMVAttributeValue(ldapPath,
                UserAccountName, AttributeName, AttributeValue);

            var output = new SetUserMVAttributeInActiveDirectoryOutput();

            output.Succeded = true;

            return output;
        }
    }
}
