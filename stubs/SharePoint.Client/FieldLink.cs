// Stand-in for Microsoft.SharePoint.Client (CSOM): a field used by a content type.
using System;

namespace Microsoft.SharePoint.Client
{
    public class FieldLink : ClientObject
    {
        internal FieldLink(ClientRuntimeContext context, Func<object> name) : base(context, name)
        {
        }

        public string Name { get { return NodeAs<string>(); } }
    }
}
