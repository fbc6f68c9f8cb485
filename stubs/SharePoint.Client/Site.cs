// Stand-in for Microsoft.SharePoint.Client (CSOM): the site collection of an in-memory web (its top web).
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client
{
    public partial class Site : ClientObject
    {
        private readonly WebNode web;

        internal Site(ClientRuntimeContext context, WebNode web) : base(context, () => web)
        {
            this.web = web;
        }

        public string Url { get { return web.Url; } }
        public string ServerRelativeUrl { get { return web.ServerRelativeUrl; } }

        public Web RootWeb
        {
            get { return new Web(Context, () => web); }
        }

        /// <summary>
        /// The in-memory farm has no custom list templates.
        /// </summary>
        public ListTemplateCollection GetCustomListTemplates(Web web)
        {
            return new ListTemplateCollection(Context, new ListTemplate[0]);
        }
    }
}
