// Stand-in for Microsoft.SharePoint.Client (CSOM): the navigation of an in-memory web.
using System;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client
{
    public class Navigation : ClientObject
    {
        private readonly Web web;

        internal Navigation(ClientRuntimeContext context, Web web) : base(context, () => web.Node)
        {
            this.web = web;
        }

        /// <summary>
        /// Whether the web shows its parent's top link bar; saved by the web's Update.
        /// </summary>
        public bool UseShared
        {
            get { return web.Node.UseSharedNavigation; }
            set { web.Change<WebNode>(n => n.UseSharedNavigation = value); }
        }

        public NavigationNodeCollection TopNavigationBar
        {
            get { return new NavigationNodeCollection(Context, () => web.Node.TopNavigation); }
        }

        public NavigationNodeCollection QuickLaunch
        {
            get { return new NavigationNodeCollection(Context, () => web.Node.QuickLaunch); }
        }
    }
}
