/*
 * Runs a document conversion for a SharePoint file through a conversion-job client and waits for
 * the job to finish. ActionBody restores stored properties and validates the input. It builds the
 * output URL from the resolved target folder and checks the source extension against an allow
 * list. In stage 1, or when stages are off, it confirms the source exists, starts the job and
 * keeps its id in RunningConversionJobId. Later stages skip straight to polling with that stored
 * id. WaitForConversionToComplete polls until the job ends or conversionTimeout passes, and
 * SaveStoreProperties persists the id between stages until the job completes.
 */
using FenmeBex.Activities.Common;
using WelteNo.Common;
using WelteNo.Common.Diagnostics;
using WelteNo.Common.DocumentConversion;
using WelteNo.Common.DocumentLibrary;
using WelteNo.Common.OnPremise;
using Microsoft.SharePoint.Client;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq.Expressions;
using System.Text;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Security;

namespace WelteNo
{
    /// <summary>
    /// Values supplied to the action; the constructor copies each one onto the matching action
    /// property.
    /// </summary>
    public class ConvertWordDocumentInput : WFActionInput
    {
        public string Url { get; set; }

        public string OutputFileFormat { get; set; }

        public string FolderUrl { get; set; }

        public string DocumentName { get; set; }

        public OverwriteMode OverwriteMode { get; set; }

        public string TargetTokenOrLoginPass { get; set; }

        public string SourceTokenOrLoginPass { get; set; }
    }

    public class ConvertWordDocumentOutput : WFActionOutput
    {
       
    }

    [WFAction(ID = "{FC6EF4E7-956F-4396-B22B-0078DE2FC87C}")]
    public class ConvertWordDocument
        : DirectActionWF<ConvertWordDocumentInput, ConvertWordDocumentOutput>, ISPWF
    {
        /// <summary>
        /// File extensions. Is a subgroup of supported Word formats: https://support.office.com/en-ca/article/file-formats-supported-for-opening-in-word-7df7b701-7274-4a47-a99d-7e2b97b7df34#ID0EAABAAA=Word_2016 
        /// </summary>
        private static readonly HashSet<string> AllowedInputFileFormats = new HashSet<string>
        {
            ".docx", ".doc", ".docm", ".mhtml", ".mht", ".htm", ".html", ".rtf", ".dotx", ".dot", ".dotm", ".xml"
        };

        /// <summary>
        /// Upper bound on how long one run keeps polling; set once in the constructor from
        /// StagedAction.UseStages.
        /// </summary>
        private readonly TimeSpan conversionTimeout;

        /// <summary>
        /// <para>File path</para>
        /// <para>Example - http://mysite/sites/hwe/Shared Documents/Document.docx</para>
        /// </summary>
        public string Url { get; set; }
        /// <summary>
        /// <para>Supported values are:</para>
        /// <para>docx</para>
        /// <para>doc</para>
        /// <para>pdf</para>
        /// <para>xps (.xps, a Microsoft XML Paper Specification file format)</para>
        /// <para>pptx</para>
        /// <para>jpg</para>
        /// <para>tiff</para>
        /// <para>png</para>
        /// <para>bmp</para>
        /// <para>pdfa (.pdf, a PDF/A formatted version of the .pdf file format that is more suitable for long-term archiving)h</para>
        /// </summary>
        public string OutputFileFormat { get; set; }
        /// <summary>
        /// <para>Absolute url of the folder the converted document is saved to.</para>
        /// </summary>
        public string FolderUrl { get; set; }
        /// <summary>
        /// Save under a different file name
        /// </summary>
        public string DocumentName { get; set; }
        /// <summary>
        /// Specifies whether an existing file at the target url is overwritten by the converted file.
        /// </summary>
        public OverwriteMode OverwriteMode { get; set; }

        [WFStoreProperty]
        public string TokenSharePoint { get; protected set; }

        [WFStoreProperty]
        public string TokenSPAutoLogon { get; protected set; }

        [WFStoreProperty]
        public string LoginPassSharePoint { get; protected set; }

        /// <summary>
        /// Braced job id ("B" format) persisted between stages; it is set when the job starts and
        /// cleared only once the job reports success.
        /// </summary>
        [WFStoreProperty]
        public string RunningConversionJobId { get; protected set; }

        public string TargetTokenOrLoginPass { get; set; }

        public string SourceTokenOrLoginPass { get; set; }

        private SharePoint Target { get; set; }
        private SharePoint Source { get; set; }

        /// <summary>
        /// Copies the input only; validation is deferred to ActionBody so that it runs after stored
        /// properties are restored.
        /// </summary>
        public ConvertWordDocument(ConvertWordDocumentInput input) : base(input)
        {
            Url = input.Url;
            OutputFileFormat = input.OutputFileFormat;
            FolderUrl = input.FolderUrl;
            OverwriteMode = input.OverwriteMode;
            DocumentName = input.DocumentName;
            SourceTokenOrLoginPass = input.SourceTokenOrLoginPass;
            TargetTokenOrLoginPass = input.TargetTokenOrLoginPass;
            // Staged runs get 4 minutes per stage and rely on later stages to resume polling;
            // unstaged runs wait up to 90 minutes in one go.
            conversionTimeout = StagedAction.UseStages ? TimeSpan.FromMinutes(4) : TimeSpan.FromMinutes(90);
        }

        private void ValidateArguments()
        {
            if (string.IsNullOrWhiteSpace(Url))
                throw new ParameterEmptyException(nameof(Url));

            if (string.IsNullOrWhiteSpace(OutputFileFormat))
                throw new ParameterEmptyException(nameof(OutputFileFormat));

            try
            {
                // The Uri(string) constructor throws on malformed or relative strings, and the
                // catch turns any such exception into a ParameterException.
                new Uri(Url);
            }
            catch
            {
                throw new ParameterException($"{nameof(Url)} has wrong format.");
            }

            if (string.IsNullOrWhiteSpace(FolderUrl))
                throw new ParameterEmptyException(nameof(FolderUrl));

            try
            {
                new Uri(FolderUrl);
            }
            catch
            {
                throw new ParameterException($"{nameof(FolderUrl)} has wrong format.");
            }

            // Lowercased after validation so GetOutputExtension and the conversion request see,
            // for example, "PDFA" as "pdfa", which then maps to ".pdf".
            OutputFileFormat = OutputFileFormat.ToLower();
        }

        protected override async Task<ConvertWordDocumentOutput> ActionBody()
        {
            // Must come first so a resumed stage has RunningConversionJobId and the stored tokens
            // before GetToken and the polling step use them.
            RestoreStoreProperties();

            ValidateArguments();
            var client = new Common.OnPremise.Client(TargetUri, GetToken(TargetUri, TokenSharePoint, TokenSPAutoLogon));

            string sourceFileName = Path.GetFileName(Url);
            // Resolves the target folder through SharePoint on every stage, including resumed
            // ones, because the names are needed for the log messages.
            string outputFileUrl = CreateOutputFileUrl();
            string outputFileName = Path.GetFileName(outputFileUrl);

            // Checked on every stage before any job is started, so an unsupported source never
            // reaches the conversion service.
            ThrowIfFormatIsNotSupported(sourceFileName);

            // Only the first stage, or an unstaged run, starts a job; any other stage depends on
            // the id restored from stored properties.
            if (Stage == 1 || !StagedAction.UseStages)
            {
                ThrowIfSourceFileNotExist();
                StartConversionSettings conversionSettings = new StartConversionSettings
                {
                    SourceDocumentUrl = Url,
                    TargetDocumentUrl = outputFileUrl,
                    TargetFormat = OutputFileFormat,
                    Overwrite = OverwriteMode == OverwriteMode.Overwrite
                };

                Guid jobId = await client.StartConversionJob(conversionSettings);

                // The "B" format yields a braced GUID, which Guid.TryParse in
                // WaitForConversionToComplete accepts.
                RunningConversionJobId = jobId.ToString("B");
                WriteToLog($"Conversion task {sourceFileName} to {outputFileName} has been started");
            }

            bool completed = await WaitForConversionToComplete(client, sourceFileName, outputFileName);

            // Without stages there is no later chance to resume, so a timeout is an error; with
            // stages it becomes an Error state for this stage instead.
            if (!StagedAction.UseStages && !completed)
                throw new HweException("The conversion job timeout exceeded");

            var state = completed ? State.Success : State.Error;

			// The id survives an unfinished stage so the next stage polls the same job rather than
			// starting a new one.
			if (completed)
				RunningConversionJobId = null;

			SaveStoreProperties();

            // Succeded is true whenever no exception was thrown; whether the job finished is
            // carried by State.
            return new ConvertWordDocumentOutput() { Succeded = true, State = state };
        }

        private void ThrowIfFormatIsNotSupported(string sourceFileName)
        {
            // Path.GetExtension keeps the leading dot, matching the set entries; a name without an
            // extension matches nothing and is rejected.
            string inputFileFormat = Path.GetExtension(sourceFileName).ToLower();
            if (!AllowedInputFileFormats.Contains(inputFileFormat))
                throw new HweException($"The file format '{inputFileFormat}' is not supported.");
        }

        /// <summary>
        /// Throw exception if the source file doesn't exist 
        /// </summary>
        protected void ThrowIfSourceFileNotExist()
        {
            // Source and spSourceContext refer to the same object, which is disposed when the
            // block ends.
            using (SharePoint spSourceContext = Source = new SharePoint(GetClientContextByTokenOrLoginPass(new Uri(Url), this, SourceTokenOrLoginPass)))
            {
                Source.WriteToLog += WriteToLog;
                Microsoft.SharePoint.Client.File file = Source.GetFileByUrl(Url);
                // ServerObjectIsNull is a nullable bool, so comparing with true treats an unknown
                // value as "not null" and leaves the decision to Exists.
                if (file.ServerObjectIsNull == true || !file.Exists)
                    throw new HweException($"The source file doesn't exist at {Url}");
            }
        }

        protected string GetOutputFolderUrl()
        {
            // Opens a context with the target credentials and disposes it before returning, so
            // this method is called for the URL only.
            using (SharePoint spTargetContext = Target = new SharePoint(GetClientContextByTokenOrLoginPass(new Uri(FolderUrl), this, TargetTokenOrLoginPass)))
            {
                Target.WriteToLog += WriteToLog;
                Folder folder = Target.GetFolderByAbsoluteUrl(FolderUrl);
                string serverRelativeUrl = folder.ServerRelativeUrl;
                // Going through the folder's server-relative URL gives a canonical absolute URL
                // whatever form FolderUrl was typed in.
                return Target.MakeAbsoluteUrlFromServerRelativeUrl(serverRelativeUrl);
            }
        }

        /// <summary>
        /// Wait for conversion to complete
        /// Conversion status is checked every 30 seconds
        /// </summary>
        /// <param name="client">Conversion client</param>
        /// <param name="sourceFileName">Conversion source file name. Only for writing to log.</param>
        /// <param name="outputFileName">Conversion destination file name. Only for writing to log.</param>
        protected async Task<bool> WaitForConversionToComplete(IWordAutomationClient client, string sourceFileName, string outputFileName)
        {
            // Precondition: a job id must already exist, either just started or restored; a
            // missing or unparsable id throws.
            if (string.IsNullOrEmpty(RunningConversionJobId) || !Guid.TryParse(RunningConversionJobId, out Guid jobId))
                throw new HweException($"'{nameof(RunningConversionJobId)}' can't be empty.");

            var sw = new Stopwatch();
            sw.Start();
            string status = "";
            // Queries first, then waits 30 seconds; with the 4-minute staged timeout, queries
            // happen near 0, 30, …, 210 seconds, so at most eight per stage.
            while (sw.Elapsed < conversionTimeout)
            {
                status = await client.ConversionJobStatus(Url, jobId);
                if (status != "InProgress")
                    break;
                await Task.Delay(TimeSpan.FromSeconds(30));
            }

            // Status is still "InProgress" only when the timeout ended the loop; this is the one
            // non-exception path that returns false.
            if (status == "InProgress")
            {
                WriteToLog($"Conversion task {sourceFileName} to {outputFileName} is in progress");
                return false;
            }

            if (status == "Failed")
            {
                WriteToLog($"Conversion task {sourceFileName} to {outputFileName} failed");
                // Errors are fetched and logged before throwing so the failure reasons reach the
                // workflow log.
                var errors = await client.ConversionJobErrors(Url, jobId);
                foreach (var error in errors)
                    WriteToLog(error);
                throw new HweException($"Conversion task {sourceFileName} to {outputFileName} failed");
            }

            if (status == "Succeeded")
            {
                WriteToLog($"Conversion task {sourceFileName} to {outputFileName} succeded");
                return true;
            }

            // Any status other than InProgress, Failed or Succeeded is logged and treated as an
            // error.
            WriteToLog($"Conversion task from {sourceFileName} to {outputFileName} returned unknown status '{status}'");
            throw new HweException($"Conversion task from {sourceFileName} to {outputFileName} returned unknown status '{status}'");
        }

        /// <summary>
        /// Output folder url combined with <see cref="DocumentName"/>,
        /// or with the source file name and the output extension if <see cref="DocumentName"/> is not defined
        /// </summary>
        protected string CreateOutputFileUrl()
        {
            StringBuilder sb = new StringBuilder();

            // Trimming and re-adding gives exactly one slash, e.g. ".../Shared Documents/" and
            // ".../Shared Documents" both become ".../Shared Documents/".
            sb.Append(GetOutputFolderUrl().TrimEnd('/'));
            sb.Append('/');

            string fileName = DocumentName;
            if (string.IsNullOrWhiteSpace(fileName))
                fileName = Path.GetFileNameWithoutExtension(Url) + GetOutputExtension();

            sb.Append(fileName);

            return sb.ToString();
        }

        protected string GetOutputExtension()
        {
            string ext = ".";
            // Only "pdfa" is renamed, to ".pdf"; any other value becomes its own extension, e.g.
            // "xps" gives ".xps".
            switch (OutputFileFormat)
            {
                case "pdfa":
                    ext += "pdf";
                    break;
                default:
                    ext += OutputFileFormat;
                    break;
            }
            return ext;
        }
    }
}
