// Stand-in for SharePoint itself (the server behind Microsoft.SharePoint.Client): a term store, group, term set or
// term of the in-memory managed metadata service.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Client.Farm
{
    internal partial class TermNode
    {
        /// <summary>
        /// The farm's one term store, with its system term set of hash tags.
        /// </summary>
        public static readonly TermNode Store = CreateStore();

        public TermNode(string name, Guid id, TermNode parent)
        {
            Name = name;
            Id = id;
            Parent = parent;
        }

        public Guid Id { get; }
        public string Name { get; set; }
        public TermNode Parent { get; }
        public List<TermNode> Children { get; } = new List<TermNode>();
        public List<int> Languages { get; } = new List<int> { DefaultLanguage };

        private static TermNode CreateStore()
        {
            var store = new TermNode("Managed Metadata Service", Guid.NewGuid(), null);
            var system = new TermNode("System", Guid.NewGuid(), store);
            store.Children.Add(system);
            system.Children.Add(new TermNode("Hashtags", Guid.NewGuid(), system));
            system.Children.Add(new TermNode("Keywords", Guid.NewGuid(), system));
            return store;
        }
    }
}
