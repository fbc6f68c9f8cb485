/*
 * Sets the moderation status and moderation comment of one SharePoint list item found by its URL.
 * Only the URL is checked; the comment is written as given, and the change is sent in a single
 * round trip after Update.
 */
using System;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;

namespace WelteNo
{
    public class RejectItemInput : WFActionInput
    {
        public string ListItemUrl { get; set; }
        public string SpecifiedComment { get; set; }

        public string TokenOrLoginPass { get; set; }
        public RejectItemInput()
            : base()
        { }
    }

    public class RejectItemOutput : WFActionOutput
    {
        public RejectItemOutput()
            : base()
        { }
    }

    [WFAction(ID = "{DFDB40B7-CBF8-4DF2-BA3B-694B369DB5C1}")]
    public class RejectItem : DirectActionWF<RejectItemInput, RejectItemOutput>, ISPWF
    {
        public string ListItemUrl { get; protected set; }
        public string SpecifiedComment { get; set; }

        public string TokenOrLoginPass { get; protected set; }

        [WFStoreProperty]
        public string TokenSharePoint { get; protected set; }
        [WFStoreProperty]
        public string TokenSPAutoLogon { get; protected set; }
        [WFStoreProperty]
        public string LoginPassSharePoint { get; protected set; }

        public RejectItem(RejectItemInput input)
            : base(input)
        {
            ListItemUrl = input.ListItemUrl;
            SpecifiedComment = input.SpecifiedComment;
            TokenOrLoginPass = input.TokenOrLoginPass;
        }

        protected void ValidateArguments()
        {
            // A blank or whitespace URL throws before any connection is opened.
            if (string.IsNullOrWhiteSpace(ListItemUrl))
                throw new ParameterEmptyException("ListItemUrl");
        }

        protected override async Task<RejectItemOutput> ActionBody()
        {
           ValidateArguments();

           // The item URL also serves to open the connection, with the credential string taken
           // from the input.
           SharePoint SP = SharePoint.Create(ListItemUrl, TokenOrLoginPass);

           ListItem item = SP.web.GetListItemByUrl(ListItemUrl);

           // Status value 1 and the comment are set on the same item before Update, so the one
           // ExecuteQueryAsync below commits both.
           item["_ModerationStatus"] = 1;
           item["_ModerationComments"] = SpecifiedComment;
           item.Update();

           await SP.ExecuteQueryAsync();

           return new RejectItemOutput();
        }
    }
}
