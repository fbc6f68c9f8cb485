using FenmeBex.Activities.Common;
using FenmeBex.Activities.Common.HWE2013;
using Microsoft.SharePoint.Client;

namespace WelteNo.Common.SharePoint
{
    /// <summary>
    /// Opens SharePoint for the running action.
    /// </summary>
    public class SharePointContextFactory
    {
        private static readonly SharePointContextFactory instance = new SharePointContextFactory();

        public static SharePointContextFactory Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// A context for the site that holds a URL, with the action's login/password or token container, else with
        /// the credentials the workflow saved (the running action's loginPassSharePoint, tokenSharePoint and
        /// tokenSPAutoLogon, which it passes here), by the rules of the action's base.
        /// </summary>
        public ClientContext CreateContext(string url, string tokenOrLoginPass, string loginPassSharePoint, string tokenSharePoint, string tokenSPAutoLogon, ActionLogger logger)
        {
            logger.WriteToServerLog(string.Format("Opening SharePoint at '{0}' with {1}.", url, !string.IsNullOrWhiteSpace(tokenOrLoginPass) ? "the action's credentials" : "the workflow's credentials"));
            return ActionRequestContext.Action.GetClientContext(url, tokenOrLoginPass);
        }
    }
}
