// Stand-in for Microsoft.SharePoint.Client.Taxonomy (CSOM): a term set of the in-memory term store by its id.
using System;
using System.Linq;

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public partial class TermStore
    {
        /// <summary>
        /// The term set with this id, in any group; a missing one is a null server object.
        /// </summary>
        public TermSet GetTermSet(Guid termSetId)
        {
            return new TermSet(Context, () => Node.Children.SelectMany(g => g.Children).FirstOrDefault(s => s.Id == termSetId));
        }
    }
}
