/*
 * Publishes the SharePoint file found at a given URL, attaching a comment. It first checks that
 * the URL is not blank. It then builds a ClientContext from the URL, the input credential string
 * and three stored credential properties. Finally it resolves the file and runs Publish inside
 * ExecuteSharePointOperationAsync.
 */
using System;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using FenmeBex.Activities.Common.Extensions;
using FenmeBex.Activities.DTO;
using HWE2013Common.Extensions;
using Microsoft.SharePoint.Client;
using WelteNo.Common.SharePoint;
using WelteNo.Common.Utils;

namespace WelteNo
{
    [WFAction(ID = "{EC752AD1-509C-49FD-A24F-6D9B111743A1}")]
    public class PublishItem : DirectActionWF<PublishItemInput, PublishItemOutput>, ISPWF

    {
        public string ListItemUrl { get; protected set; }
        public string Comments { get; protected set; }
        public string TokenOrLoginPass { get; protected set; }

        [WFStoreProperty]
        public string TokenSharePoint { get; protected set; }

        [WFStoreProperty]
        public string TokenSPAutoLogon { get; protected set; }

        [WFStoreProperty]
        public string LoginPassSharePoint { get; protected set; }

        public PublishItem(PublishItemInput input) : base(input)
        {
            ListItemUrl = input.ListItemUrl;
            Comments = input.Comments;
            TokenOrLoginPass = input.TokenOrLoginPass;
        }

        /// <summary>
        /// Runs before any context is created, so a blank URL throws without contacting SharePoint.
        /// </summary>
        protected void ValidateArguments()
        {
            if (string.IsNullOrWhiteSpace(ListItemUrl))
                throw new ParameterEmptyException(nameof(ListItemUrl));
        }

        protected override async Task<PublishItemOutput> ActionBody()
        {
            ValidateArguments();
            // The factory receives the input credential string together with all three stored
            // properties, and it decides which of them to use.
            ClientContext ctx = SharePointContextFactory.Instance.CreateContext(ListItemUrl, TokenOrLoginPass, LoginPassSharePoint, TokenSharePoint, TokenSPAutoLogon, Logger);

            var file = ctx.Web.GetFile(ListItemUrl);

            await ctx.ExecuteSharePointOperationAsync(() =>
            {
                // Comments is not checked, so a null or empty value goes to Publish unchanged.
                file.Publish(Comments);
            });

            return await Task.FromResult(new PublishItemOutput { Succeded = true });
        }
    }
}
