// Stand-in for Microsoft.SharePoint.Client.Taxonomy (CSOM): a term set of the in-memory term store.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public partial class TermSet : TermSetItem
    {
        internal TermSet(ClientRuntimeContext context, Func<object> resolver) : base(context, resolver)
        {
        }

        /// <summary>
        /// The terms of this set, at any depth, whose label is the one asked for.
        /// </summary>
        public TermCollection GetTerms(LabelMatchInformation labelMatchInformation)
        {
            return new TermCollection(Context, () => All(Node)
                .Where(t => string.Equals(t.Name, labelMatchInformation.TermLabel, StringComparison.OrdinalIgnoreCase))
                .Select(t => new Term(Context, () => t)));
        }

        private static IEnumerable<TermNode> All(TermNode node)
        {
            return node.Children.Concat(node.Children.SelectMany(All));
        }
    }
}
