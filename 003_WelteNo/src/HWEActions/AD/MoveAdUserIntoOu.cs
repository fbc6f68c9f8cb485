/*
 * Workflow action that moves an Active Directory user into a given organizational unit. ActionBody
 * validates that the machine is in a domain and that both inputs are non-blank, then passes the
 * logon name and target unit to ChangeUserOU on a worker built from ADOptions. The output carries
 * no data, and failures surface only as exceptions.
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
    /// <summary>
    /// Logon name of the user to move and the target organizational unit, both required.
    /// </summary>
    public class MoveAdUserIntoOuInput : WFActionInput
    {
        public string LogonName { get; set; }
        public string OU { get; set; }
    }

    public class MoveAdUserIntoOuOutput : WFActionOutput
    {
       
    }

    #region Move
    [WFAction(ID = "{48CF4393-79C1-4C0E-8621-AF531ADD4318}")]
    public class MoveAdUserIntoOu : DirectActionWF<MoveAdUserIntoOuInput, MoveAdUserIntoOuOutput>
    {
        public string LogonName { get; set; }
        public string OU { get; set; }

        [WFStoreProperty]
        public string LoginPassAD { get; set; }

        [WFStoreProperty]
        public ADOptions ADOptions { get; set; }

        public MoveAdUserIntoOu(MoveAdUserIntoOuInput input)
            : base(input)
        {
            LogonName = input.LogonName;
            OU = input.OU;
        }

        /// <summary>
        /// The domain check runs first, then LogonName, then OU; the first failure throws.
        /// </summary>
        protected void ValidateArguments()
        {
            if (!ADUtils.IsLocalMachineInDomain())
            {
                throw new HweException("The local machine is not on the domain.");
            }
            if (string.IsNullOrWhiteSpace(LogonName))
            {
                throw new ParameterEmptyException(nameof(LogonName));
            }
            if (string.IsNullOrWhiteSpace(OU))
            {
                throw new ParameterEmptyException(nameof(OU));
            }
        }

        protected override async System.Threading.Tasks.Task<MoveAdUserIntoOuOutput> ActionBody()
        {
            ValidateArguments();
            using (var ad = ADUtils.CreateADWorker(ADOptions))
            {
                // The values are passed exactly as given, without trimming or lookup here.
                ad.ChangeUserOU(LogonName, OU);
            }

            // Returns a new output object with no fields set.
            return new MoveAdUserIntoOuOutput();
        }
    }

    #endregion
}
