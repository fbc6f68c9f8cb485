// Stand-in for Microsoft.SharePoint.Client.Taxonomy (CSOM): a managed metadata field of the in-memory SharePoint.
// The farm has one term store; a field keeps no term set binding of its own (its schema holds none), so TermSetId is
// empty.
using System;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public class TaxonomyField : Field
    {
        internal TaxonomyField(ClientRuntimeContext context, Func<object> resolver) : base(context, resolver)
        {
        }

        public Guid SspId { get { return TermNode.Store.Id; } }

        public Guid TermSetId { get { return Guid.Empty; } }
    }
}
