using System;
using System.Net;
using Microsoft.SharePoint.Client;

namespace FenmeBex.Activities.Common
{
    /// <summary>
    /// A sign-in to a SharePoint site: the context that acts with it, and the cookies it got.
    /// </summary>
    public class SPAuthenticationResult : IDisposable
    {
        public SPAuthenticationResult(ClientContext context, CookieContainer cookieContainer)
        {
            Context = context;
            CookieContainer = cookieContainer;
        }

        public ClientContext Context { get; private set; }

        public CookieContainer CookieContainer { get; private set; }

        public void Dispose()
        {
            Context.Dispose();
        }
    }
}
