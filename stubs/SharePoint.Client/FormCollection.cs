// Stand-in for Microsoft.SharePoint.Client (CSOM): the forms of an in-memory list.
using System.Collections.Generic;

namespace Microsoft.SharePoint.Client
{
    public class FormCollection : ClientObjectCollection<Form>
    {
        internal FormCollection(ClientRuntimeContext context, List list)
            : base(context, () => new List<Form>
            {
                new Form(context, PageType.DisplayForm, list.DefaultDisplayFormUrl),
                new Form(context, PageType.EditForm, list.DefaultEditFormUrl),
                new Form(context, PageType.NewForm, list.DefaultNewFormUrl),
            })
        {
        }
    }
}
