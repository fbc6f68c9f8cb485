// Stand-in for Microsoft.SharePoint.Client (CSOM): an item of a CAML query's result by its id.
using System.Linq;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client
{
    public partial class ListItemCollection
    {
        /// <summary>
        /// The item with this id (its digits) among those the query finds.
        /// </summary>
        public ListItem GetById(string itemId)
        {
            return new ListItem(Context, () =>
            {
                int id;
                if (!int.TryParse(itemId, out id)) throw ServerErrors.Argument(string.Format("'{0}' is not a list item id.", itemId));
                var item = this.FirstOrDefault(i => i.Id == id);
                if (item == null) throw ServerErrors.Argument("Item does not exist. It may have been deleted by another user.");
                return item.Node;
            });
        }
    }
}
