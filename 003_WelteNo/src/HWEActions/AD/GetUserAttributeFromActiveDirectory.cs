/*
 * Workflow action that reads one attribute of an Active Directory account and returns it as a
 * string. ActionBody validates the inputs, resolves the account through the worker built from
 * ADOptions, binds the found entry and converts the attribute value with ToString. A missing
 * account yields OutputUserFound false with an empty value, while a missing attribute on a found
 * account throws.
 */
using System;
using System.Web;
using System.IO.Compression;
using System.Security.Cryptography.X509Certificates;

using System.DirectoryServices;

using FenmeBex.Activities.Common;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Color = DocumentFormat.OpenXml.Spreadsheet.Color;
using WelteNo.Common.ActiveDirectory;

namespace WelteNo
{
    /// <summary>
    /// Input values copied into the action by its constructor.
    /// </summary>
    public class GetUserAttributeFromActiveDirectoryInput : WFActionInput
    {
        public string UserAccountName { get; set; }
        public string AttributeName { get; set; }
    }

    /// <summary>
    /// Output returned by ActionBody; OutputAttributeValue is empty when the account is not found.
    /// </summary>
    public class GetUserAttributeFromActiveDirectoryOutput : WFActionOutput
    {
        public string OutputAttributeValue { get; set; }
        public bool OutputUserFound { get; set; }
    }

    #region Get Attribute

    [WFAction(ID = "{BCE9E02E-229A-443F-9405-E09B3EDBE6D9}")]
    public class GetUserAttributeFromActiveDirectory : DirectActionWF<GetUserAttributeFromActiveDirectoryInput, GetUserAttributeFromActiveDirectoryOutput>
    {
        public string UserAccountName { get; set; }
        public string AttributeName { get; set; }
        /// <summary>
        /// Initialized to an empty string so the output never carries null.
        /// </summary>
        public string OutputAttributeValue { get; set; }
        public bool OutputUserFound { get; set; }

        [WFStoreProperty]
        public string LoginPassAD { get; set; }

        [WFStoreProperty]
        public ADOptions ADOptions { get; set; }
        
        public GetUserAttributeFromActiveDirectory(GetUserAttributeFromActiveDirectoryInput input)
            : base(input)
        {
            UserAccountName = input.UserAccountName;
            AttributeName = input.AttributeName;

            OutputUserFound = false;
            OutputAttributeValue = string.Empty;
        }

        /// <summary>
        /// Throws on a machine outside a domain or when either name is null, empty or whitespace.
        /// </summary>
        private void ValidateArguments()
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

        protected override async System.Threading.Tasks.Task<GetUserAttributeFromActiveDirectoryOutput> ActionBody()
        {
            ValidateArguments();
            using (var ad = ADUtils.CreateADWorker(ADOptions))
            {
                // Resolve target by using AD Server or GC(Global catalog Server)
                SearchResult account = await ADUtils.FindAccountFromActiveDirectoryOrGC(UserAccountName, ad);

                if (account != null)
                {
                    OutputUserFound = true;
                    // The search result is bound to a full entry so the named attribute can be
                    // read from it.
                    using (var entry = ad.GetEntryBySearchResult(account))
                    {
                        object attributeValue;
                        // A found account without the attribute fails the action instead of
                        // returning an empty value.
                        if (!entry.TryGetProperty<object>(AttributeName, out attributeValue))
                        {
                            throw new HweException($"The attribute {AttributeName} could not be found.");
                        }
                        // A null attribute value becomes an empty string; a multi-valued attribute
                        // gives whatever ToString returns for the stored object.
                        OutputAttributeValue = attributeValue?.ToString() ?? string.Empty;
                    }
                }
                else
                {
                    // Not found is reported through this flag, not as an error.
                    OutputUserFound = false;
                }
            }

            // Success is set whenever no exception was thrown.
            return new GetUserAttributeFromActiveDirectoryOutput() { OutputAttributeValue = OutputAttributeValue, OutputUserFound = OutputUserFound, Succeded = true };
        }
    }

    #endregion
}
