// Stand-in for SharePoint itself (the server behind Microsoft.SharePoint.Client): a content type of a web or list.
using System.Collections.Generic;

namespace Microsoft.SharePoint.Client.Farm
{
    internal class ContentTypeNode
    {
        public ContentTypeNode(string id, string name, string group, ContentTypeNode parent)
        {
            Id = id;
            Name = name;
            Group = group;
            Parent = parent;
            if (parent != null) FieldLinks.AddRange(parent.FieldLinks);
            else FieldLinks.Add("Title");
        }

        public string Id { get; }
        public string Name { get; set; }
        public string Group { get; set; }
        public string Description { get; set; }
        public ContentTypeNode Parent { get; }
        public List<string> FieldLinks { get; } = new List<string>();
    }
}
