/*
 * Deletes one named subfolder from a SharePoint folder through the client object model. The
 * constructor copies the input, and ActionBody validates FolderName and FolderUrl. It then opens a
 * context for FolderUrl with TokenOrLoginPass, resolves and loads the subfolder in one query,
 * deletes it in a second query, and returns an empty output.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;
using FenmeBex.Activities.Common;
using static FenmeBex.Activities.Common.HwActivityUtils;
using PathIO = System.IO.Path;
using static FenmeBex.Activities.Common.SpExtensions;

namespace WelteNo
{
    /// <summary>
    /// Workflow input where FolderUrl addresses the parent folder and FolderName the child to
    /// delete inside it.
    /// </summary>
    public class DeleteFolderByUrlInput : WFActionInput
    {
        public string FolderName { get; set; }
        public string FolderUrl { get; set; }
        public string TokenOrLoginPass { get; set; }

    }

    public class DeleteFolderByUrlOutput : WFActionOutput
    {
    }

    [WFAction(ID = "{8483c2fb-f8d1-4811-a00d-72918bb29f00}")]
    public class DeleteFolderByUrl: DirectActionWF<DeleteFolderByUrlInput, DeleteFolderByUrlOutput>, ISPWF
    {
        public string FolderName { get; protected set; }
        public string FolderUrl { get; protected set; }
        
        public string TokenOrLoginPass { get; protected set; }

        [WFStoreProperty] public string TokenSharePoint { get; protected set; }
        [WFStoreProperty] public string TokenSPAutoLogon { get; protected set; }
        [WFStoreProperty] public string LoginPassSharePoint { get; protected set; }

        public DeleteFolderByUrl(DeleteFolderByUrlInput input) : base(input)
        {
            FolderName = input.FolderName;
            FolderUrl = input.FolderUrl;
            TokenOrLoginPass = input.TokenOrLoginPass;
         
        }

        protected void ValidateArguments()
        {
            // Both names are required, while TokenOrLoginPass is not checked here and goes to
            // CreateContextAsyncEx as given.
            if (string.IsNullOrWhiteSpace(FolderName)) throw new ParameterEmptyException("FolderName");
            if (string.IsNullOrWhiteSpace(FolderUrl)) throw new ParameterEmptyException("FolderUrl");
         
        }

        protected override async Task<DeleteFolderByUrlOutput> ActionBody()
        {
            ValidateArguments();
            var SP = await CreateContextAsyncEx(FolderUrl, TokenOrLoginPass);
            Folder folderToDelete = null;

            SP.NewQuery().ExecuteQuery(() => {
                var currentWeb = SP.cnt.Web;
                Folder folder = currentWeb.GetFolderByServerRelativeUrl(GetRelativeUrl(FolderUrl));
                // FolderName is resolved against the subfolders of the folder at FolderUrl, not
                // against the site as a whole.
                folderToDelete = folder.Folders.GetByUrl(FolderName);
                SP.cnt.Load(folderToDelete);
            });

            // The deletion is queued only after the query that loads folderToDelete has completed,
            // so the lookup and the delete are separate round trips.
            SP.NewQuery().ExecuteQuery(() => {
                folderToDelete.DeleteObject();
            });

            return new DeleteFolderByUrlOutput();
        }
    }
}
