using System;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public abstract partial class DirectActionWF<T, V>
    {
        /// <summary>
        /// The site that holds a URL, for an action, with its login/password or token container (else its saved
        /// credentials).
        /// </summary>
        protected Task<SharePoint> GetContextCreateFactory(Uri url, IDirectActionWF action, string tokenOrLoginPass)
        {
            return Task.FromResult(new SharePoint(action, tokenOrLoginPass, url.AbsoluteUri));
        }
    }
}
