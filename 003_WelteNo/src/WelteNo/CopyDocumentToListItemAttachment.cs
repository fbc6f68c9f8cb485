using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace WelteNo {
    public class CopyDocumentToListItemAttachmentInput : WFActionInput {
        public string DocumentUrl { get; set; }
        public string ListItemUrl { get; set; }
        public int OverwriteType { get; set; }
        public string SourceTokenOrLoginPass { get; set; }
        public string TargetTokenOrLoginPass { get; set; }
    }

    public class CopyDocumentToListItemAttachmentOutput : WFActionOutput {
    }

    [WFAction(ID = "{912F00E5-8825-48A2-9194-C01D46E32F71}")]
    public class CopyDocumentToListItemAttachment : DirectActionWF<CopyDocumentToListItemAttachmentInput, CopyDocumentToListItemAttachmentOutput>, ISPWF {
        public string DocumentUrl { get; protected set; }
        public string ListItemUrl { get; protected set; }
        public OvewriteKind OverwriteType { get; protected set; }
        public string SourceTokenOrLoginPass { get; protected set; }
        public string TargetTokenOrLoginPass { get; protected set; }

        [WFStoreProperty]
        public string TokenSharePoint { get; protected set; }

        [WFStoreProperty]
        public string TokenSPAutoLogon { get; protected set; }

        [WFStoreProperty]
        public string LoginPassSharePoint { get; protected set; }

        public CopyDocumentToListItemAttachment(CopyDocumentToListItemAttachmentInput input)
            : base(input) {
            DocumentUrl = input.DocumentUrl;
            ListItemUrl = input.ListItemUrl;
            OverwriteType = (OvewriteKind)input.OverwriteType;
            SourceTokenOrLoginPass = input.SourceTokenOrLoginPass;
            TargetTokenOrLoginPass = input.TargetTokenOrLoginPass;
        }

        protected void ValidateArguments() {
            if (string.IsNullOrWhiteSpace(DocumentUrl)) {
                throw new ParameterEmptyException("DocumentUrl");
            }
            if (string.IsNullOrWhiteSpace(ListItemUrl)) {
                throw new ParameterEmptyException("ListItemUrl");
            }
        }

        protected override async Task<CopyDocumentToListItemAttachmentOutput> ActionBody() {
            ValidateArguments();
            var overwrite = OverwriteType == OvewriteKind.Overwrite;

            Debug.WriteLine(DateTime.Now + "Creating source SharePoint context.");
            using (var SP = new SharePoint(ServicePrincipalName, TokenOrLoginPass: SourceTokenOrLoginPass)) {
                Debug.WriteLine(DateTime.Now + "Loading source file.");
                var documentFile = await SP.cnt.Web.GetFileByServerRelativeUrl(DocumentUrl.Trim()).ExecuteQueryAsync().ConfigureAwait(false);
                Debug.WriteLine(DateTime.Now + "File loaded.");

                Debug.WriteLine(DateTime.Now + "Creating target SharePoint context.");
                using (var targetSP = new SharePoint(ServicePrincipalName, TokenOrLoginPass: TargetTokenOrLoginPass)) {
                    Debug.WriteLine(DateTime.Now + "Loading target list item.");
                    var toItem = targetSP.cnt.Web.GetListItem(ListItemUrl);

                    {
                        var toItemFiles = toItem.AttachmentFiles;
#if SP16
                        targetSP.cnt.Load(toItemFiles, _ => _.Include(x => x.FileName));
#else
                        targetSP.cnt.Load(toItemFiles);
#endif
                        Debug.WriteLine(DateTime.Now + "Executing query to load target item files.");
                        await targetSP.cnt.ExecuteQueryAsync().ConfigureAwait(false);
                        Debug.WriteLine(DateTime.Now + "Item files loaded.");
                        foreach (var toAtt in toItemFiles.ToList()) {
                            var toAttFN = toAtt.FileName;
                            if (toAttFN.Equals(documentFile.Name, StringComparison.OrdinalIgnoreCase)) {
                                if (!overwrite) {
                                    throw new Exception("File already exists.");
                                }
                                toAtt.DeleteObject();
                                await targetSP.cnt.ExecuteQueryAsync().ConfigureAwait(false);
                            }
                        }
                    }

                    Debug.WriteLine(DateTime.Now + "Executing query to download source file.");
                    var sourceFileInfo = await SP.cnt.Web.DownloadFile(documentFile).ConfigureAwait(false);
                    Debug.WriteLine(DateTime.Now + "File downloaded.");

                    toItem.AttachmentFiles.Add(new AttachmentCreationInformation() {
                        FileName = documentFile.Name,
                        ContentStream = sourceFileInfo.ToDownloadStream()
                    });
                    Debug.WriteLine(DateTime.Now + "Executing query to upload file to target list item.");
                    await targetSP.cnt.ExecuteQueryAsync().ConfigureAwait(false);
                    Debug.WriteLine(DateTime.Now + "Success.");
                }
            }

            return new CopyDocumentToListItemAttachmentOutput() {
                Succeded = true,
            };
        }

        public enum OvewriteKind {
            NotOverwrite,
            Overwrite
        }
    }
}
