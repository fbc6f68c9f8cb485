// Stand-in for Microsoft.SharePoint.Client.Taxonomy (CSOM): a term of the in-memory term store.
using System;

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public partial class Term : TermSetItem
    {
        internal Term(ClientRuntimeContext context, Func<object> resolver) : base(context, resolver)
        {
        }
    }
}
