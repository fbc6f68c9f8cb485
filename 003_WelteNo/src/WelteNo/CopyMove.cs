/*
 * Runs the copy/move workflow action for one document. ValidateArguments requires Url and
 * FolderUrl to be absolute URIs. ActionBody then opens the target site and, inside it, the source
 * site, each with its own credential container. It loads the source item, lets DocumentValidator
 * check it against the target, maps OverwriteMode to the string SharePoint.CopyMove expects and
 * copies the single Url into FolderUrl. Every failure path throws, so the only output returned
 * reports success.
 */
using WelteNo.Common.DocumentLibrary;
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
namespace WelteNo {
    /// <summary>
    /// Fields the workflow hands to the action; the CopyMove constructor copies each of them onto
    /// the action's own properties.
    /// </summary>
    public class CopyMoveInput : WFActionInput {
        public string Url { get; set; }
        public string FolderUrl { get; set; }
        public string DocumentName { get; set; }
        public OverwriteMode OverwriteMode { get; set; }
        public CopyMode CopyMode { get; set; }
        public global::WelteNo.Common.Lists.CopyItemErrorMode CopyItemErrorMode { get; set; } // Specifies how to handle an error during the copy or move process
        /// <summary>
        /// Login/password or token containers for the folder's site and the document's site; a null
        /// or blank one makes SharePoint open the site with the credentials the workflow saved.
        /// </summary>
        public string TargetTokenOrLoginPass { get; set; }
        public string SourceTokenOrLoginPass { get; set; }
    }

    public class CopyMoveOutput : WFActionOutput {
    }

    [WFAction(ID = "{9AD3EEA0-CA08-4270-8AB9-58DDF224CD1C}")]
    public class CopyMove : DirectActionWF<CopyMoveInput, CopyMoveOutput>, ISPWF {
        public string Url { get; set; }
        public string FolderUrl { get; set; }
        public string DocumentName { get; set; }
        public OverwriteMode OverwriteMode { get; set; }
        public CopyMode CopyMode { get; set; }
        public global::WelteNo.Common.Lists.CopyItemErrorMode CopyItemErrorMode { get; set; }

        [WFStoreProperty]
        public string TokenSharePoint { get; protected set; }

        [WFStoreProperty]
        public string TokenSPAutoLogon { get; protected set; }

        [WFStoreProperty]
        public string LoginPassSharePoint { get; protected set; }

        public string TargetTokenOrLoginPass { get; set; }
        public string SourceTokenOrLoginPass { get; set; }

        /// <summary>
        /// Point at the SharePoint objects of the using blocks in ActionBody, so they are meant for
        /// use only while that call runs.
        /// </summary>
        private SharePoint Target { get; set; }
        private SharePoint Source { get; set; }

        public CopyMove(CopyMoveInput input)
            : base(input) {
            Url = input.Url;
            FolderUrl = input.FolderUrl;
            CopyMode = input.CopyMode;
            OverwriteMode = input.OverwriteMode;
            CopyItemErrorMode = input.CopyItemErrorMode;
            DocumentName = input.DocumentName;
            SourceTokenOrLoginPass = input.SourceTokenOrLoginPass;
            TargetTokenOrLoginPass = input.TargetTokenOrLoginPass;
        }

        /// <summary>
        /// Url is checked before FolderUrl, so when both are bad only the Url error is reported.
        /// new Uri accepts only absolute URIs, so a relative path such as "Archive" fails with the
        /// wrong-format message.
        /// </summary>
        private void ValidateArguments() {
            if (string.IsNullOrWhiteSpace(Url)) {
                throw new ParameterEmptyException("Url");
            }
            try {
                new Uri(Url);
            } catch {
                throw new ParameterException("Url has wrong format.");
            }
            if (string.IsNullOrWhiteSpace(FolderUrl)) {
                throw new ParameterEmptyException("FolderUrl");
            }
            try {
                new Uri(FolderUrl);
            } catch {
                throw new ParameterException("FolderUrl has wrong format.");
            }
        }

        protected override async Task<CopyMoveOutput> ActionBody() {
            ValidateArguments();
            Debug.WriteLine(DateTime.Now + $"Starting CopyItem activity " + Key.ToString());

            Debug.WriteLine(DateTime.Now + "Creating Target SharePoint context.");

            // Target is opened first and disposed last; with no container of its own,
            // AuthorizationType reads Workflow.
            using (var target = new SharePoint(TokenOrLoginPass: TargetTokenOrLoginPass)) {
                Target = target;
                Debug.WriteLine(DateTime.Now + "Target SharePoint context created.");
                Debug.WriteLine(DateTime.Now + "Creating Source SharePoint context.");

                using (var source = new SharePoint(TokenOrLoginPass: SourceTokenOrLoginPass)) {
                    Debug.WriteLine(DateTime.Now + "Loading source file.");
                    Source = source;
                    // The source item is loaded with the source credentials so DocumentValidator
                    // can compare it with the target site before anything is copied.
                    var fileItem =
                        await source.cnt.Web.GetListItem(Url).ExecuteQueryAsync();
                    Debug.WriteLine(DateTime.Now + "Source file loaded.");

                    var validationResult = DocumentValidator.Validate(source, fileItem, target);
                    if (validationResult.IsOK == false) {
                        throw new CopyException(validationResult.ErrorCode, validationResult.ErrorMessage);
                    }

                    // Overwrite gives "true" (replace), DoNotOverwrite gives "false" (fail on an
                    // existing name) and Rename leaves null, which makes CopyMove pick a free
                    // name, e.g. "a (1).txt" when "a.txt" is taken; any other enum value throws.
                    string targetOverwriteMode = null;
                    switch (OverwriteMode) {
                        case OverwriteMode.Overwrite:
                            targetOverwriteMode = "true";
                            break;
                        case OverwriteMode.DoNotOverwrite:
                            targetOverwriteMode = "false";
                            break;
                        case OverwriteMode.Rename:
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    Debug.WriteLine(DateTime.Now + $"Executing copy web service call: sourceUrl={Url}, targetFolderUrl={FolderUrl}, DocumentName={DocumentName}, OverwriteMode={OverwriteMode.ToString()} (webservice passing: {targetOverwriteMode})");
                    // Logs only the lengths of the containers (-1 for null), not their contents.
                    Debug.WriteLine(DateTime.Now + $"SourceTokenOrLoginPass is {SourceTokenOrLoginPass?.Length ?? -1} chars and should be for URL {Url}; TargetTokenOrLoginPass is {TargetTokenOrLoginPass?.Length ?? -1} chars and should be for URL {FolderUrl}, AuthorizationType={source.AuthorizationType}");
                    // The one Url goes in as a one-element array; CopyMove opens its own contexts
                    // from both containers and maps each source URL to its copy's absolute URL.
                    var result =
                        await
                            source.CopyMove(CopyMode, ServicePrincipalName, targetOverwriteMode,
                                new[] { Url }, FolderUrl, DocumentName, TargetTokenOrLoginPass, SourceTokenOrLoginPass);
                    Debug.WriteLine(DateTime.Now + "Named service call executed.");

                    foreach (var resultEntry in result) {
                        Debug.WriteLine(DateTime.Now + $"Copy result: {resultEntry.Key} = {resultEntry.Value}");
                    }
                    Debug.WriteLine(DateTime.Now + "End CopyItem activity " + Key.ToString());
                }
            }

            return new CopyMoveOutput() { Succeded = true };
        }
    }
}
