/*
 * Renames a SharePoint document by writing a new value to its FileLeafRef field. Both the item URL
 * and the new name must be non-blank. It then builds a ClientContext from the URL, the input
 * credential string and three stored credential properties. Finally it resolves the list item and
 * runs the update inside ExecuteSharePointOperationAsync.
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
    [WFAction(ID = "{A0E6EDA8-8178-4645-BB76-E320BB77A0DD}")]
    public class RenameDocument : DirectActionWF<RenameDocumentInput, RenameDocumentOutput>, ISPWF
    {
        public string ListItemUrl { get; protected set; }
        public string NewFileName { get; protected set; }
        public string TokenOrLoginPass { get; protected set; }

        [WFStoreProperty]
        public string TokenSharePoint { get; protected set; }

        [WFStoreProperty]
        public string TokenSPAutoLogon { get; protected set; }

        [WFStoreProperty]
        public string LoginPassSharePoint { get; protected set; }

        public RenameDocument(RenameDocumentInput input) : base(input)
        {
            ListItemUrl = input.ListItemUrl;
            NewFileName = input.NewFileName;
            TokenOrLoginPass = input.TokenOrLoginPass;
        }

        /// <summary>
        /// Both checks run before the context is built, so blank input fails without contacting
        /// SharePoint.
        /// </summary>
        protected void ValidateArguments()
        {
            if (string.IsNullOrWhiteSpace(ListItemUrl))
                throw new ParameterEmptyException(nameof(ListItemUrl));

            if (string.IsNullOrWhiteSpace(NewFileName))
                throw new ParameterEmptyException(nameof(NewFileName));
        }

        protected override async Task<RenameDocumentOutput> ActionBody()
        {
            ValidateArguments();
            // The factory receives the input credential string together with all three stored
            // properties, and it decides which of them to use.
            ClientContext ctx = SharePointContextFactory.Instance.CreateContext(ListItemUrl, TokenOrLoginPass, LoginPassSharePoint, TokenSharePoint, TokenSPAutoLogon, Logger);

            var item = ctx.Web.GetListItem(ListItemUrl);

            await ctx.ExecuteSharePointOperationAsync(() =>
            {
                // FileLeafRef is the SharePoint field for a file's leaf name, so NewFileName must
                // be the full name, for example "report.docx", with the extension included if one
                // is wanted.
                item["FileLeafRef"] = NewFileName;
                item.Update();
            });

            return await Task.FromResult(new RenameDocumentOutput { Succeded = true });

        }
    }
}
