// Stand-in for Microsoft.SharePoint.Client (CSOM): a lookup field of an in-memory list; a field collection gives
// its lookup fields as this type.
using System;

namespace Microsoft.SharePoint.Client
{
    public class FieldLookup : Field
    {
        internal FieldLookup(ClientRuntimeContext context, Func<object> resolver) : base(context, resolver)
        {
        }
    }
}
