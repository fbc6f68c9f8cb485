// Stand-in for Microsoft.SharePoint.Client.Taxonomy (CSOM): removing an item of the in-memory term store.
namespace Microsoft.SharePoint.Client.Taxonomy
{
    public partial class TaxonomyItem
    {
        /// <summary>
        /// Removes the group, term set or term with everything under it.
        /// </summary>
        public void DeleteObject()
        {
            Context.AddQuery(() => Node.Parent.Children.Remove(Node));
        }
    }
}
