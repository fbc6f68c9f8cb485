/*
 * Workflow action that deletes an Active Directory group by its logon name. ActionBody validates
 * the input, then calls DeleteGroup on a worker built from ADOptions, disposing the worker
 * afterwards. The output carries no data, and failures surface only as exceptions.
 */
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
    public class RemoveGroupFromActiveDirectoryInput : WFActionInput
    {
        public string LogonName { get; set; }
    }

    public class RemoveGroupFromActiveDirectoryOutput : WFActionOutput
    {
    }

    [WFAction(ID = "{E94F1729-71E8-46CD-A776-076C94DA368D}")]
    public class RemoveGroupFromActiveDirectory : DirectActionWF<RemoveGroupFromActiveDirectoryInput, RemoveGroupFromActiveDirectoryOutput>
    {
        public string LogonName { get; set; }

        [WFStoreProperty]
        public string LoginPassAD { get; set; }

        [WFStoreProperty]
        public ADOptions ADOptions { get; set; }

        public RemoveGroupFromActiveDirectory(RemoveGroupFromActiveDirectoryInput input)
            : base(input)
        {
            LogonName = input.LogonName;
        }

        /// <summary>
        /// Here the blank-name check runs before the domain check, so an empty LogonName is
        /// reported even on a machine outside a domain.
        /// </summary>
        protected void ValidateArguments()
        {
            if (string.IsNullOrWhiteSpace(LogonName))
            {
                throw new ParameterEmptyException(nameof(LogonName));
            }
            if (!ADUtils.IsLocalMachineInDomain())
            {
                throw new HweException("The local machine is not on the domain.");
            }
        }

        protected override async System.Threading.Tasks.Task<RemoveGroupFromActiveDirectoryOutput> ActionBody()
        {
            ValidateArguments();
            using (var ad = ADUtils.CreateADWorker(ADOptions))
            {
                // The group is named by logon name only; resolving it to an entry happens inside
                // the worker.
                ad.DeleteGroup(LogonName);
            }

            // Returns a new output object with no fields set.
            return new RemoveGroupFromActiveDirectoryOutput();
        }
    }
}
