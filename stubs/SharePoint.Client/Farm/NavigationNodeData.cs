// Stand-in for SharePoint itself (the server behind Microsoft.SharePoint.Client): a navigation link of a web.
using System.Collections.Generic;

namespace Microsoft.SharePoint.Client.Farm
{
    internal class NavigationNodeData
    {
        public string Title { get; set; }
        public string Url { get; set; }
        public List<NavigationNodeData> Children { get; } = new List<NavigationNodeData>();
    }
}
