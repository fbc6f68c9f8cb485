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

        /// <summary>
        /// The in-memory term store keeps no descriptions of terms; the language must be a working one.
        /// </summary>
        public void SetDescription(string description, int lcid)
        {
            Context.AddQuery(() => Node.StoreNode.EnsureLanguage(lcid));
        }

        public void CreateLabel(string labelName, int lcid, bool isDefault)
        {
            Context.AddQuery(() => Node.AddLabel(labelName, lcid, isDefault));
        }
    }
}
