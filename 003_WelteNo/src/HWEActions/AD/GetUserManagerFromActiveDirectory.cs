/*
 * Workflow action that returns the common name of an Active Directory account's manager.
 * ActionBody validates the input, resolves the account through the worker built from ADOptions and
 * calls ReadManager. ReadManager picks managedBy for groups and manager for other objects, then
 * binds the referenced entry on the same host the account was found on and reads its cn. An
 * account without that attribute yields an empty string.
 */
using System;
using System.Linq;
using System.Web;
using System.IO;
using System.IO.Compression;
using System.Text;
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
    public class GetUserManagerFromActiveDirectoryInput : WFActionInput
    {
        public string UserAccountName { get; set; }
    }

    public class GetUserManagerFromActiveDirectoryOutput : WFActionOutput
    {
        public string OutputManager { get; set; }
        public bool OutputUserFound { get; set; }
    }

    [WFAction(ID = "{64308494-22A1-4C01-95E1-391188D81EF6}")]
    public class GetUserManagerFromActiveDirectory : DirectActionWF<GetUserManagerFromActiveDirectoryInput, GetUserManagerFromActiveDirectoryOutput>
    {
        public string UserAccountName { get; set; }
        /// <summary>
        /// Starts empty and stays empty when the account or its manager reference is missing.
        /// </summary>
        public string OutputManager { get; set; }
        public bool OutputUserFound { get; set; }

        [WFStoreProperty]
        public string LoginPassAD { get; set; }

        [WFStoreProperty]
        public ADOptions ADOptions { get; set; }

        public GetUserManagerFromActiveDirectory(GetUserManagerFromActiveDirectoryInput input)
            : base(input)
        {
            UserAccountName = input.UserAccountName;
            OutputUserFound = false;
            OutputManager = string.Empty;
        }

        /// <summary>
        /// Throws on a machine outside a domain or when UserAccountName is null, empty or
        /// whitespace.
        /// </summary>
        protected void ValidateArguments()
        {
            if (!ADUtils.IsLocalMachineInDomain())
            {
                throw new HweException("The local machine is not on the domain.");
            }
            if (string.IsNullOrWhiteSpace(UserAccountName))
            {
                throw new ParameterEmptyException(nameof(UserAccountName));
            }
        }

        private string ReadManager(SearchResult account, ActiveDirectory activeDirectory)
        {
            string result = string.Empty;
            // Groups store their owner in managedBy and other objects in manager, so the attribute
            // depends on whether objectClass includes "group".
            string attributeName = account.GetAttributeValue("objectClass", activeDirectory).Cast<string>().Contains("group")
                ? "managedBy"
                : "manager";
            // A null result means the attribute is absent, and the method returns an empty string.
            var key = account.GetAttributeValue(attributeName, activeDirectory);
            if (key != null)
            {
                // The first value is a distinguished name, which becomes the tail of the LDAP path
                // bound below.
                string managerCN = key.Cast<string>().First();
                StringBuilder path = new StringBuilder();
                path.Append("LDAP://");

                // use same LDAP server hostname to bind manager in case we search manager name using GC
                Uri uri = new Uri(account.Path);
                if (!string.IsNullOrWhiteSpace(uri.Host))
                {
                    path.Append(uri.Host);
                    path.Append("/");
                }
                path.Append(managerCN);
                
                using (DirectoryEntry managerEntry = activeDirectory.GetEntryByPath(path.ToString()))
                {
                    // Only the manager's cn is returned, not its full distinguished name.
                    managerEntry.TryGetProperty("cn", out result);
                }
            }

            return result;
        }

        protected override async System.Threading.Tasks.Task<GetUserManagerFromActiveDirectoryOutput> ActionBody()
        {
            ValidateArguments();
            using (var ad = ADUtils.CreateADWorker(ADOptions))
            {
                SearchResult account = await ADUtils.FindAccountFromActiveDirectoryOrGC(UserAccountName, ad);
                // Set before the null check so a missing account reports false with an empty
                // manager.
                OutputUserFound = account != null;

                // Resolve target by using AD Server or GC(Global catalog Server)
                if (account != null)
                {
                    OutputManager = ReadManager(account, ad);
                }
            }

            // Success is set whenever no exception was thrown.
            return new GetUserManagerFromActiveDirectoryOutput() { OutputManager = OutputManager, OutputUserFound = OutputUserFound, Succeded = true };
        }
    }
}
