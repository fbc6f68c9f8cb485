// Stand-in for Microsoft.SharePoint.Client (CSOM): links of an in-memory web's navigation.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client
{
    public class NavigationNodeCollection : ClientObjectCollection<NavigationNode>
    {
        private readonly Func<List<NavigationNodeData>> nodes;

        internal NavigationNodeCollection(ClientRuntimeContext context, Func<List<NavigationNodeData>> nodes)
            : base(context, () => nodes().Select(n => new NavigationNode(context, n, nodes())).ToList())
        {
            this.nodes = nodes;
        }

        /// <summary>
        /// Adds a link last, or first unless AsLastNode.
        /// </summary>
        public NavigationNode Add(NavigationNodeCreationInformation parameters)
        {
            var node = new NavigationNodeData { Title = parameters.Title, Url = parameters.Url };
            // PreviousNode is ignored here, unlike CSOM, which places the link after it when
            // AsLastNode is false.
            Context.AddQuery(() => nodes().Insert(parameters.AsLastNode ? nodes().Count : 0, node));
            return new NavigationNode(Context, node, nodes());
        }
    }
}
