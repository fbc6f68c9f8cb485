using Microsoft.SharePoint.Client;

namespace WelteNo
{
    public abstract partial class DirectActionWF<T, V>
    {
        private Web currentWeb;

        /// <summary>
        /// The workflow's site, opened with the credentials the action restored (TokenSharePoint, LoginPassSharePoint,
        /// TokenSPAutoLogon), else for the user the workflow runs for.
        /// </summary>
        protected Web CurrentWeb
        {
            get
            {
                if (currentWeb == null)
                {
                    currentWeb = SharePointSession.Web;
                }

                return currentWeb;
            }
        }
    }
}
