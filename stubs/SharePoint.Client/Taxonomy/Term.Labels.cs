// Stand-in for Microsoft.SharePoint.Client.Taxonomy (CSOM): the labels, descriptions and tagging of a term of the
// in-memory term store.
namespace Microsoft.SharePoint.Client.Taxonomy
{
    public partial class Term
    {
        public bool IsAvailableForTagging
        {
            get { return Node.IsAvailableForTagging; }
            set { Context.AddQuery(() => Node.IsAvailableForTagging = value); }
        }

        public void SetDescription(string description, int lcid)
        {
            Context.AddQuery(() =>
            {
                Node.StoreNode.EnsureLanguage(lcid);
                Node.Descriptions[lcid] = description;
            });
        }

        public void CreateLabel(string labelName, int lcid, bool isDefault)
        {
            Context.AddQuery(() => Node.AddLabel(labelName, lcid, isDefault));
        }
    }
}
