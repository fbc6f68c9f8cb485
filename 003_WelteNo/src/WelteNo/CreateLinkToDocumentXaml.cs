/*
 * Declares the input and output contracts of a document-link workflow action: a file URL, a folder
 * URL, and separate credentials for source and target, with an output that carries nothing.
 */
using FenmeBex.Activities.Common;
using FenmeBex.Activities.DTO;
using Microsoft.SharePoint.Client;

namespace WelteNo
{
    public class CreateLinkToDocumentInput : WFActionInput
    {
        public string FileUrl { get; set; }
        public string FolderUrl { get; set; }

        public string SourceTokenOrLoginPass { get; set; }
        public string TargetTokenOrLoginPass { get; set; }
    }

    public class CreateLinkToDocumentOutput : WFActionOutput
    {
    }
}
