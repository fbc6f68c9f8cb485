/*
 * Workflow action that reads every value of a possibly multi-valued Active Directory attribute for
 * one account. ActionBody validates the inputs, resolves the account through the worker built from
 * ADOptions, binds the entry and reads the attribute as an object array. Each value is stored in a
 * dictionary under the attribute name with a four-digit, one-based index, so values can be
 * addressed individually. A missing account sets OutputUserFound false and leaves the dictionary
 * empty; a missing attribute throws.
 */
using System;
using System.Collections.Generic;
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
    public class GetUserMVAttributeFromActiveDirectoryInput : WFActionInput
    {
        public string UserAccountName { get; set; }
        public string AttributeName { get; set; }
    }

    public class GetUserMVAttributeFromActiveDirectoryOutput : WFActionOutput
    {
        /// <summary>
        /// Maps "AttributeName.NNNN" keys to the raw attribute values.
        /// </summary>
        public Dictionary<string, object> OutputAttributeValue { get; set; }
        public bool OutputUserFound { get; set; }
    }

    #region GetMV Attribute
    [WFAction(ID = "{DDE5C540-EA3B-4F64-A171-F569147E9DCE}")]
    public class GetUserMVAttributeFromActiveDirectory : DirectActionWF<GetUserMVAttributeFromActiveDirectoryInput, GetUserMVAttributeFromActiveDirectoryOutput>
    {
        public string UserAccountName { get; set; }
        public string AttributeName { get; set; }
        public Dictionary<string, object> OutputAttributeValue { get; set; }
        public bool OutputUserFound { get; set; }

        [WFStoreProperty]
        public string LoginPassAD { get; set; }

        [WFStoreProperty]
        public ADOptions ADOptions { get; set; }
        
        public GetUserMVAttributeFromActiveDirectory(GetUserMVAttributeFromActiveDirectoryInput input)
            : base(input)
        {
            UserAccountName = input.UserAccountName;
            AttributeName = input.AttributeName;

            OutputUserFound = false;
            // Created here so the output holds an empty dictionary, not null, when the account is
            // not found.
            OutputAttributeValue = new Dictionary<string, object>();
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

        protected override async System.Threading.Tasks.Task<GetUserMVAttributeFromActiveDirectoryOutput> ActionBody()
        {
            ValidateArguments();
            using (var ad = ADUtils.CreateADWorker(ADOptions))
            {
                // Resolve target by using AD Server or GC(Global catalog Server)
                SearchResult account = await ADUtils.FindAccountFromActiveDirectoryOrGC(UserAccountName, ad);

                if (account != null)
                {
                    OutputUserFound = true;
                    using (var entry = ad.GetEntryBySearchResult(account))
                    {
                        object[] values;
                        // Both a failed read and a null array count as a missing attribute and
                        // fail the action.
                        if (!entry.TryGetProperty(AttributeName, out values) || values == null)
                        {
                            throw new HweException($"The attribute {AttributeName} could not be found.");
                        }

                        // Cleared before filling so only this entry's values are returned.
                        OutputAttributeValue.Clear();
                        for (int i = 0; i < values.Length; i++)
                        {
                            // Keys are one-based and zero-padded to four digits: three values of
                            // "proxyAddresses" become "proxyAddresses.0001", ".0002" and ".0003";
                            // from the ten-thousandth value on, the index has five digits.
                            OutputAttributeValue.Add($"{AttributeName}.{(i + 1).ToString("D4")}", values[i]);
                        }
                    }
                }
                else
                {
                    OutputUserFound = false;
                }
            }

            // Success is set whenever no exception was thrown, including the not-found case.
            return new GetUserMVAttributeFromActiveDirectoryOutput() { OutputAttributeValue = OutputAttributeValue, OutputUserFound = OutputUserFound, Succeded = true };
        }
    }
    #endregion
}
