using System;
using FenmeBex.Activities.Common;
using FenmeBex.Activities.Common.HWE2013;
using FenmeBex.Activities.DTO;
using Microsoft.SharePoint.Client;

namespace WelteNo
{
    /// <summary>
    /// The members the social actions (Follow, StopFollowing, PostToSocialMedia) use.
    /// </summary>
    public partial class SharePoint
    {
        private readonly bool hardFail;
        private Exception lastError;

        /// <summary>
        /// The site at a URL (null: the workflow's site) for an action; with hardFail, Execute throws at once.
        /// </summary>
        public SharePoint(IDirectActionWF action, string url, string tokenOrLoginPass, bool hardFail)
            : this(action, tokenOrLoginPass, url)
        {
            this.hardFail = hardFail;
        }

        /// <summary>
        /// The site at a URL through a context prepared for it (SetRelativeWebRequestContext).
        /// </summary>
        public SharePoint(string url, ClientContext context, string tokenSharePoint, string loginPassSharePoint, bool useClaims, string tokenOrLoginPass)
            : this(context)
        {
            Url = url;
        }

        public ClientContext ClientContext
        {
            get { return cnt; }
        }

        public ClientRuntimeContext Context
        {
            get { return cnt; }
        }

        /// <summary>
        /// Runs the operations; an error is thrown at once with hardFail, else kept for Throw().
        /// </summary>
        public void Execute(Action operations)
        {
            try
            {
                operations();
                cnt.ExecuteQuery();
            }
            catch (Exception ex)
            {
                if (hardFail)
                {
                    throw;
                }
                lastError = ex;
            }
        }

        /// <summary>
        /// Throws the error the last Execute kept, if any.
        /// </summary>
        public void Throw()
        {
            if (lastError != null)
            {
                throw new HweException(lastError.Message, lastError);
            }
        }

        /// <summary>
        /// Opens, for the running action, the site at a URL (or the workflow's site) with the action's login/password or
        /// token container, else its SharePoint token, else what SetAuthentication saved; ConsoleSharePoint gives it.
        /// </summary>
        public static void SetRelativeWebRequestContext(string url, string tokenSharePoint, string loginPassSharePoint, bool useToken, bool useWorkflowSite, string tokenOrLoginPass)
        {
            var siteUrl = useWorkflowSite && string.IsNullOrWhiteSpace(url) ? null : url;
            var credentials = !string.IsNullOrWhiteSpace(tokenOrLoginPass) ? tokenOrLoginPass
                : useToken && !string.IsNullOrWhiteSpace(tokenSharePoint) ? new HPContainer { Type = ContainerType.Token, Data = tokenSharePoint }.ToBase64()
                : null;
            ConsoleSharePoint.AvailableContext = ActionRequestContext.Action.GetClientContext(siteUrl, credentials);
        }
    }
}
