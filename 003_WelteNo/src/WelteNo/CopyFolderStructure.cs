/*
 * Recreates the folders found under a source folder inside a target folder, possibly on another
 * site, copying folder items only and skipping files. Both folder URLs must be absolute, and the
 * optional content type name is checked by MoveHelper and resolved on the target. ActionBody opens
 * a source context, plus a separate target context when a target credential is given. It builds a
 * CopyListItemService between the two and enumerates the source items through the service's folder
 * CAML query. Each folder is copied with overwrite, and the first error throws.
 */
using FenmeBex.Activities.Common;
using WelteNo.Common;
using WelteNo.Common.DocumentLibrary;
using WelteNo.Common.Lists;
using Microsoft.SharePoint.Client;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace WelteNo
{
    public class CopyFolderStructureInput : WFActionInput
    {
        public string ContentTypeName { get; set; }
        public string SourceFolderUrl { get; set; }
        public string TargetFolderUrl { get; set; }
        public string TargetTokenOrLoginPass { get; set; }
        public string SourceTokenOrLoginPass { get; set; }
        
    }

    public class CopyFolderStructureOutput : WFActionOutput
    {
    }

    [WFAction(ID = "{E98CEA98-96E9-4E29-819C-E4419F90F2E8}")]
    public class CopyFolderStructure : DirectActionWF<CopyFolderStructureInput, CopyFolderStructureOutput>, ISPWF
    {
        /// <summary>
        /// Optional name of a target content type; when it resolves to the document set type, each
        /// source folder is checked before copying.
        /// </summary>
        public string ContentTypeName { get; set; }
        public string SourceFolderUrl { get; set; }
        public string TargetFolderUrl { get; set; }

        [WFStoreProperty]
        public string TokenSharePoint { get; protected set; }

        [WFStoreProperty]
        public string TokenSPAutoLogon { get; protected set; }

        [WFStoreProperty]
        public string LoginPassSharePoint { get; protected set; }

        [WFStoreProperty]
        public string GetFoldersQueryPageInfo { get; set; }

        
        public string TargetTokenOrLoginPass { get; set; }
        public string SourceTokenOrLoginPass { get; set; }

        public CopyFolderStructure(CopyFolderStructureInput input)
            : base(input)
        {
            ContentTypeName = input.ContentTypeName;
            SourceFolderUrl = input.SourceFolderUrl;
            TargetFolderUrl = input.TargetFolderUrl;
            SourceTokenOrLoginPass = input.SourceTokenOrLoginPass;
            TargetTokenOrLoginPass = input.TargetTokenOrLoginPass;
        }


        /// <summary>
        /// Both URLs must be non-blank and parse as absolute URIs; text such as "lib/folder" makes
        /// new Uri throw, which is rethrown as ParameterException.
        /// </summary>
        public void ValidateArguments()
        {
            if (string.IsNullOrWhiteSpace(SourceFolderUrl))
            {
                throw new ParameterEmptyException("SourceFolderUrl");
            }
            try
            {
                new Uri(SourceFolderUrl);
            }
            catch
            {
                throw new ParameterException("SourceFolderUrl has wrong format.");
            }

            if (string.IsNullOrWhiteSpace(TargetFolderUrl))
            {
                throw new ParameterEmptyException("TargetFolderUrl");
            }
            try
            {
                new Uri(TargetFolderUrl);
            }
            catch
            {
                throw new ParameterException("TargetFolderUrl has wrong format.");
            }
        }


        protected override async Task<CopyFolderStructureOutput> ActionBody() {
            ValidateArguments();
            var sw = Stopwatch.StartNew();

            var input = this.Input;

            var contentTypeID = input.ContentTypeName;

            // The content type name is checked by MoveHelper before any SharePoint context is
            // opened.
            MoveHelper.ValidateLibraryFlag(contentTypeID);

            Debug.WriteLine(DateTime.Now + $"Creating SP Source context with provided external token length={(SourceTokenOrLoginPass==null ? -1 : SourceTokenOrLoginPass.Length )} and TokenSPAutoLogon length={(TokenSPAutoLogon==null?-1:TokenSPAutoLogon.Length )}.");
            using (var SP = new SharePoint(TokenOrLoginPass: SourceTokenOrLoginPass)) {
                Debug.WriteLine(DateTime.Now + "Source SharePoint context created.");
                var sourceFolderUrl = new Uri(SourceFolderUrl);
                var targetFolderServerRelativeUrl = TargetFolderUrl != null ? new Uri(TargetFolderUrl).PathAndQuery : null;

                Debug.WriteLine(DateTime.Now + $"Creating TargetSP with provide external token length={(TargetTokenOrLoginPass == null ? -1 : TargetTokenOrLoginPass.Length)} and same TokenSPAutoLogon length={(TokenSPAutoLogon == null ? -1 : TokenSPAutoLogon.Length)}");
                // Without a target credential the source context also serves as the target, so
                // reads and writes go through one context.
                using (var targetSP = TargetTokenOrLoginPass != null ?
                    new SharePoint(TokenOrLoginPass: TargetTokenOrLoginPass) :
                    SP) {
                    Debug.WriteLine(DateTime.Now + $"Target SharePoint context created. Executing CopyMoveItemService querying source and target contexts.");

                    // The content type resolved here becomes
                    // service.MetadataResolver.TargetContentType, which the next statement reads.
                    var service = new CopyListItemService(SP, targetSP, null, targetFolderServerRelativeUrl, MoveHelper.GetContentType(targetSP, contentTypeID, true));

                    // Document set mode applies only when a content type name was given and its
                    // resolved name equals MoveHelper.DocumentSetTypeName, ignoring case.
                    var isDocumentSet = string.IsNullOrWhiteSpace(contentTypeID) == false &&
                        service.MetadataResolver.TargetContentType.Name
                            .Equals(MoveHelper.DocumentSetTypeName, StringComparison.OrdinalIgnoreCase);

                    var folderCaml = service.FolderCAML;

                    Debug.WriteLine(DateTime.Now + "Source files - Start.");
                    // folders
                    foreach (var sourceFile in folderCaml.Get<ListItem>(SP.cnt.Web, sourceFolderUrl.PathAndQuery)) {
                        if (sourceFile.FileSystemObjectType == FileSystemObjectType.File) {
                            continue;
                        }

                        if (isDocumentSet) {
                            // In document set mode each source folder must pass
                            // MoveHelper.ValidateNotDocumentsetOrSubFolder before it is copied.
                            MoveHelper.ValidateNotDocumentsetOrSubFolder(sourceFile);
                        }

                        // create folder on the target
                        await service.CopyItem(sourceFile,
                                folderCaml.ToString(), MoveRecurseMode.File,
                                OverwriteMode.Overwrite, CopyMode.Copy,
                                null,
                                null,
                                null,
                                CopyItemErrorMode.ThrowException
                            );
                    }

                    Debug.WriteLine(DateTime.Now + "Source files - End.");
                }
            }
            return new CopyFolderStructureOutput() {
                Succeded = true
            };
        }
    }
}
