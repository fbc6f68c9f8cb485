// Stand-in for Microsoft.SharePoint.Client (CSOM): a single line of text field, as a list's field collection gives it.
using System;

namespace Microsoft.SharePoint.Client
{
    public class FieldText : Field
    {
        internal FieldText(ClientRuntimeContext context, Func<object> resolver) : base(context, resolver)
        {
        }
    }
}
