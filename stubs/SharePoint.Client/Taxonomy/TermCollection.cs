// Stand-in for Microsoft.SharePoint.Client.Taxonomy (CSOM): terms of the in-memory term store.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public partial class TermCollection : ClientObjectCollection<Term>
    {
        internal TermCollection(ClientRuntimeContext context, Func<IEnumerable<Term>> terms) : base(context, terms)
        {
        }
    }
}
