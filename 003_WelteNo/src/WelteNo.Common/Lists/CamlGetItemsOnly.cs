using Microsoft.SharePoint.Client;

namespace WelteNo.Common.Lists
{
    /// <summary>
    /// Reads the documents (or items) below a folder, at any depth, without the folders.
    /// </summary>
    internal class CamlGetItemsOnly : CamlGetAllItems
    {
        protected static readonly string ItemsOnlyViewXml = AllItemsViewXml.Replace("Scope='RecursiveAll'", "Scope='Recursive'");

        public CamlGetItemsOnly(List list)
            : base(list)
        {
        }

        protected override string GetViewXml(List list)
        {
            return string.Format(IsListViewThresholdExceeded ? AllItemsViewXml : ItemsOnlyViewXml, PageSize);
        }

        protected override bool DoesItemSatisfyFilter(ListItem listItem)
        {
            return base.DoesItemSatisfyFilter(listItem) && (string)listItem["FSObjType"] == FSObjectType.File;
        }
    }
}
