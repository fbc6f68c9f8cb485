/*
 * Reports whether a SharePoint file is currently locked by a user. ActionBody validates
 * ListItemUrl and opens a context with TokenOrLoginPass. Inside one query it loads only the file's
 * LockedByUser property and sets IsLocked from it.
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
    public class GetDocumentLockStatusInput : WFActionInput
    {
        public string ListItemUrl { get; set; }
        public string TokenOrLoginPass { get; set; } 
    }

    public class GetDocumentLockStatusOutput : WFActionOutput
    {
        /// <summary>
        /// True only when LockedByUser resolves to an actual user.
        /// </summary>
        public bool IsLocked { get; set; }
    }

    [WFAction(ID = "{151045fe-90c0-4681-b0fa-f991691b1941}")]
    public class GetDocumentLockStatus: DirectActionWF<GetDocumentLockStatusInput, GetDocumentLockStatusOutput>, ISPWF
    {
        public string ListItemUrl { get; protected set; }

        public string TokenOrLoginPass { get; protected set; }

        [WFStoreProperty] public string TokenSharePoint { get; protected set; }
        [WFStoreProperty] public string TokenSPAutoLogon { get; protected set; }
        [WFStoreProperty] public string LoginPassSharePoint { get; protected set; }

        public GetDocumentLockStatus(GetDocumentLockStatusInput input) : base(input)
        {
            ListItemUrl = input.ListItemUrl;            
            TokenOrLoginPass = input.TokenOrLoginPass;
        }

        protected void ValidateArguments()
        {
            if (string.IsNullOrWhiteSpace(ListItemUrl)) throw new ParameterEmptyException("ListItemUrl");
        
        }        
        
        protected override async Task<GetDocumentLockStatusOutput> ActionBody()
        {
            ValidateArguments();
            var SP = await CreateContextAsyncEx(ListItemUrl, TokenOrLoginPass);
            
            var output = new GetDocumentLockStatusOutput();
            SP.NewQuery().ExecuteQuery(() => {
                var currentWeb = SP.cnt.Web;
                File file = currentWeb.GetFileByServerRelativeUrl(GetRelativeUrl(ListItemUrl));
                SP.cnt.Load(file, f => f.LockedByUser);
                // This inner ExecuteQuery fetches LockedByUser so that it can be tested on the
                // next line, because reading an unloaded CSOM property throws.
                SP.cnt.ExecuteQuery();
                // Three cases count as unlocked: no user object at all, a server-side null, or a
                // user whose Id is -1. Any other Id, for example 12, yields IsLocked = true.
                if (file.LockedByUser==null || file.LockedByUser.ServerObjectIsNull == true || file.LockedByUser.Id == -1)
                {
                    output.IsLocked=false;
                }
                else
                {
                    output.IsLocked = true;
                }
            });
            return output;
        }
    }
}
