// Stand-in for Microsoft.SharePoint.Client (CSOM): the items a CAML query finds in an in-memory list.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client
{
    public partial class ListItemCollection : ClientObjectCollection<ListItem>
    {
        private ListItemCollection(ClientRuntimeContext context, Func<IEnumerable<ListItem>> source)
            : base(context, source)
        {
        }

        internal static ListItemCollection Create(ClientRuntimeContext context, List list, CamlQuery query)
        {
            ListItemCollection collection = null;
            collection = new ListItemCollection(context, () =>
            {
                var page = CamlEvaluator.Run(list.Node, query, context.UserLogin);
                collection.ListItemCollectionPosition = page.Next;
                return page.Items.Select(i => new ListItem(context, () => i)).ToList();
            });
            return collection;
        }

        public ListItemCollectionPosition ListItemCollectionPosition { get; private set; }
    }
}
