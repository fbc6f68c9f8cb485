/*
 * Unpublishes the published major version of a SharePoint file and attaches a comment to the
 * change. ActionBody validates ListItemUrl, opens a context for it with TokenOrLoginPass and
 * resolves the file by its server-relative path. It then sends UnPublish with Comments in one
 * query and returns an empty output.
 */
using System;
using System.Threading.Tasks;
using PathIO = System.IO.Path;
using Microsoft.SharePoint.Client;
using FenmeBex.Activities.Common;
using static FenmeBex.Activities.Common.HwActivityUtils;
using static FenmeBex.Activities.Common.SpExtensions;


namespace WelteNo
{
    public class DiscardPublishItemInput : WFActionInput
    {
        public string ListItemUrl { get; set; }
        /// <summary>
        /// Sent as the UnPublish comment, and it is not validated, so an empty value is passed
        /// through as it is.
        /// </summary>
        public string Comments { get; set; }
        public string TokenOrLoginPass { get; set; }

    }

    public class DiscardPublishItemOutput : WFActionOutput
    {
    }

    [WFAction(ID = "{8a3cf174-7fbe-4023-835d-9b700f14095e}")]
    public class DiscardPublishItem: DirectActionWF<DiscardPublishItemInput, DiscardPublishItemOutput>, ISPWF
    {
        public string ListItemUrl { get; protected set; }
        public string Comments { get; protected set; }

        public string TokenOrLoginPass { get; protected set; }


        [WFStoreProperty] public string TokenSharePoint { get; protected set; }
        [WFStoreProperty] public string TokenSPAutoLogon { get; protected set; }
        [WFStoreProperty] public string LoginPassSharePoint { get; protected set; }

        public DiscardPublishItem(DiscardPublishItemInput input) : base(input)
        {
            ListItemUrl = input.ListItemUrl;
            Comments = input.Comments;
            TokenOrLoginPass = input.TokenOrLoginPass;
        }

        protected void ValidateArguments()
        {
            // Comments and TokenOrLoginPass are not checked, and only the item URL must be
            // non-blank.
            if (string.IsNullOrWhiteSpace(ListItemUrl)) throw new ParameterEmptyException("ListItemUrl");
        
        }

        protected override async Task<DiscardPublishItemOutput> ActionBody()
        {
            ValidateArguments();
            var SP = await CreateContextAsyncEx(ListItemUrl, TokenOrLoginPass);
            var currentWeb = SP.cnt.Web;
            // The path given to GetFileByServerRelativeUrl is what GetRelativeUrl returns for the
            // full URL, and no server call happens until the query below.
            File file = currentWeb.GetFileByServerRelativeUrl(GetRelativeUrl(ListItemUrl));
            SP.NewQuery().ExecuteQuery(() => {
                file.UnPublish(Comments);
            });
            return new DiscardPublishItemOutput();

        }
    }
}
