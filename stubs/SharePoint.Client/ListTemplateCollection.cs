// Stand-in for Microsoft.SharePoint.Client (CSOM): list templates of the in-memory SharePoint.
using System.Collections.Generic;

namespace Microsoft.SharePoint.Client
{
    public class ListTemplateCollection : ClientObjectCollection<ListTemplate>
    {
        internal ListTemplateCollection(ClientRuntimeContext context, IEnumerable<ListTemplate> templates) : base(context, () => templates)
        {
        }
    }
}
