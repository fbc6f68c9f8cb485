/*
 * Creates a SharePoint folder named FolderName under the location given by FolderUrl. Both inputs
 * are required. ActionBody connects using FolderUrl, turns that URL into a relative path with
 * MakeRelative and appends the name. It then adds the resulting path to the folders of the web's
 * root folder within one query execution.
 */
using System;
using FenmeBex.Activities.Common;
using FenmeBex.Activities.DTO;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;

namespace WelteNo
{
    public class CreateFolderByUrlInput : WFActionInput
    {
        public string FolderName { get; set; }
        public string FolderUrl { get; set; }
        public string TokenOrLoginPass { get; set; }
    }

    public class CreateFolderByUrlOutput : WFActionOutput
    {
    }

    [WFAction(ID = "{5F0C6BBB-BFD6-47D9-B2B6-110109255B91}")]
    public class CreateFolderByUrl : DirectActionWF<CreateFolderByUrlInput, CreateFolderByUrlOutput>, ISPWF
    {
        public string FolderName { get; protected set; }
        public string FolderUrl { get; protected set; }
        public string TokenOrLoginPass { get; protected set; }

        [WFStoreProperty]
        public string TokenSharePoint { get; protected set; }
        [WFStoreProperty]
        public string TokenSPAutoLogon { get; protected set; }
        [WFStoreProperty]
        public string LoginPassSharePoint { get; protected set; }

        public CreateFolderByUrl(CreateFolderByUrlInput input) : base(input)
        {
            FolderName = input.FolderName;
            FolderUrl = input.FolderUrl;
            TokenOrLoginPass = input.TokenOrLoginPass;

        }

        protected void ValidateArguments()
        {
            if (string.IsNullOrWhiteSpace(FolderName))
            {
                throw new ParameterEmptyException(nameof(FolderName));
            }

            if (string.IsNullOrWhiteSpace(FolderUrl))
            {
                throw new ParameterEmptyException(nameof(FolderUrl));
            }
        }

        protected override async Task<CreateFolderByUrlOutput> ActionBody()
        {
            ValidateArguments();
            var SP = new SharePoint(this);
            SP.Connect(FolderUrl, AuthFromWF);

            SP.TokenOrLoginPass = TokenOrLoginPass;

            var url = new Url(FolderUrl);

            // No separator is inserted, so the slash between path and name must come from
            // MakeRelative's result or from FolderName: /sites/a/Docs/ plus New gives
            // /sites/a/Docs/New, while /sites/a/Docs gives /sites/a/DocsNew.
            var addFolder = string.Format("{0}{1}", url.MakeRelative(), this.FolderName);

            await SP.NewQuery().ExecuteQueryAsync(() =>
            {
                // The combined path is added through the root folder's collection rather than
                // through a folder resolved from FolderUrl.
                SP.cnt.Web.RootFolder.Folders.Add(addFolder);
            });

            return new CreateFolderByUrlOutput();
        }
    }
}
