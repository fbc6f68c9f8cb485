/*
 * Discards a pending checkout of a SharePoint file, dropping the edits made while it was checked
 * out. ActionBody validates ListItemUrl and opens a context for that URL with TokenOrLoginPass. It
 * then resolves the file by its server-relative path and sends UndoCheckOut in a single query, and
 * the output carries no data.
 */
using System;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;
using FenmeBex.Activities.Common;
using static FenmeBex.Activities.Common.HwActivityUtils;
using PathIO = System.IO.Path;
using static FenmeBex.Activities.Common.SpExtensions;

namespace WelteNo
{
    public class DiscardCheckOutInput : WFActionInput
    {
        public string ListItemUrl { get; set; }
        public string TokenOrLoginPass { get; set; }

    }

    public class DiscardCheckOutOutput : WFActionOutput
    {
    }

    [WFAction(ID = "{50da8619-8283-4dfd-a6ca-6257e9389626}")]
    public class DiscardCheckOut: DirectActionWF<DiscardCheckOutInput, DiscardCheckOutOutput>, ISPWF
    {
        public string ListItemUrl { get; protected set; }
        
        public string TokenOrLoginPass { get; protected set; }
                
        [WFStoreProperty] public string TokenSharePoint { get; protected set; }
        [WFStoreProperty] public string TokenSPAutoLogon { get; protected set; }
        [WFStoreProperty] public string LoginPassSharePoint { get; protected set; }

        public DiscardCheckOut(DiscardCheckOutInput input) : base(input)
        {
            ListItemUrl = input.ListItemUrl;            
            TokenOrLoginPass = input.TokenOrLoginPass;
        }

        protected void ValidateArguments()
        {
            // Only the URL is required, and the credential string is passed on unchecked.
            if (string.IsNullOrWhiteSpace(ListItemUrl)) throw new ParameterEmptyException("ListItemUrl");
        
        }

        protected override async Task<DiscardCheckOutOutput> ActionBody()
        {
            ValidateArguments();
            var SP = await CreateContextAsyncEx(ListItemUrl, TokenOrLoginPass);
            var currentWeb = SP.cnt.Web;
            // In CSOM this only builds a client-side proxy for the file, so no round trip happens
            // until the query below runs.
            File file = currentWeb.GetFileByServerRelativeUrl(GetRelativeUrl(ListItemUrl));
            SP.NewQuery().ExecuteQuery(() => {
                file.UndoCheckOut();
            });
            return new DiscardCheckOutOutput();
        }
    }
}
