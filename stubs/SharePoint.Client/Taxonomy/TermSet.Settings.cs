// Stand-in for Microsoft.SharePoint.Client.Taxonomy (CSOM): the settings of a term set of the in-memory term store.
namespace Microsoft.SharePoint.Client.Taxonomy
{
    public partial class TermSet
    {
        public string Description
        {
            get { return Node.Description; }
            set { Context.AddQuery(() => Node.Description = value); }
        }

        public string Contact
        {
            get { return Node.Contact; }
            set { Context.AddQuery(() => Node.Contact = value); }
        }

        public bool IsOpenForTermCreation
        {
            get { return Node.IsOpenForTermCreation; }
            set { Context.AddQuery(() => Node.IsOpenForTermCreation = value); }
        }
    }
}
