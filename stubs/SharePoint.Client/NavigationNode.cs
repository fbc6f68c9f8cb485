// Stand-in for Microsoft.SharePoint.Client (CSOM): a link of an in-memory web's navigation.
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client
{
    public class NavigationNode : ClientObject
    {
        private readonly List<NavigationNodeData> siblings;

        internal NavigationNode(ClientRuntimeContext context, NavigationNodeData node, List<NavigationNodeData> siblings) : base(context, () => node)
        {
            this.siblings = siblings;
        }

        private NavigationNodeData Node
        {
            get { return NodeAs<NavigationNodeData>(); }
        }

        /// <summary>
        /// These are read-only here, unlike CSOM, where Title and Url can be set and saved with
        /// Update.
        /// </summary>
        public string Title { get { return Node.Title; } }
        public string Url { get { return Node.Url; } }

        public NavigationNodeCollection Children
        {
            get { return new NavigationNodeCollection(Context, () => Node.Children); }
        }

        public void DeleteObject()
        {
            Context.AddQuery(() => siblings.Remove(Node));
        }
    }
}
