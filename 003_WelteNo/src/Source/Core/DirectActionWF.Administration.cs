using System;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;

namespace WelteNo
{
    public abstract partial class DirectActionWF<T, V>
    {
        /// <summary>
        /// The administration site (SPAdminUrl, saved by SetSPAdminUrl) with the action's administrator login and
        /// password (LoginPassSharePointAdmin).
        /// </summary>
        protected Task<SharePoint> CreateAdminSPContext()
        {
            return Task.FromResult(SharePoint.GetSharePointOnline(InputText("SPAdminUrl"), null, InputText("LoginPassSharePointAdmin"), false));
        }

        /// <summary>
        /// A context for a site with the action's administrator login and password, else its saved credentials.
        /// </summary>
        protected ClientContext GetClientContextByTokenOrLoginPass(Uri url, IDirectActionWF action)
        {
            return action.GetClientContext(url.AbsoluteUri, SharePoint.AdminContainer(InputText("LoginPassSharePointAdmin")));
        }
    }
}
