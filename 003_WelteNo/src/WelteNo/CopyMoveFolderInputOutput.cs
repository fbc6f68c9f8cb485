/*
 * Input and output types for the folder copy or move action. The input carries the absolute source
 * folder URL and the target parent folder URL. It also holds the copy, overwrite, recursion, root
 * folder and error modes, an optional content type filter and one credential per side. The output
 * adds nothing to WFActionOutput.
 */
using WelteNo.Common.DocumentLibrary;
using FenmeBex.Activities.Common;

using Microsoft.SharePoint.Client;
using WelteNo.Common;

namespace WelteNo
{
    public class CopyMoveFolderInput : WFActionInput
    {
        public string Url { get; set; }
        public string FolderUrl { get; set; }
        public OverwriteMode OverwriteMode { get; set; }
        public CopyMode CopyMode { get; set; }
        public RecurseMode RecurseMode { get; set; }
        public RootFolderCopyMode RootFolderCopyMode { get; set; }
        public global::WelteNo.Common.Lists.CopyItemErrorMode OnErrorMode { get; set; }  // Specifies how to handle an error during the copy or move process
        public string ContentTypeName { get; set; }
        public string TargetTokenOrLoginPass { get; set; }
        public string SourceTokenOrLoginPass { get; set; }
    }

    public class CopyMoveFolderOutput : WFActionOutput
    {
    }
}
