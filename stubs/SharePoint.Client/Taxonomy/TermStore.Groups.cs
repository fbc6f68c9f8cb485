// Stand-in for Microsoft.SharePoint.Client.Taxonomy (CSOM): the groups, term sets and languages of the in-memory term
// store. Changes are kept at ExecuteQuery, so CommitAll finds nothing left to commit.
using System;
using System.Linq;

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public partial class TermStore
    {
        public TermGroupCollection Groups
        {
            get { return new TermGroupCollection(Context, () => Node); }
        }

        public int WorkingLanguage
        {
            get { return Node.WorkingLanguage; }
            set
            {
                Context.AddQuery(() =>
                {
                    Node.EnsureLanguage(value);
                    Node.WorkingLanguage = value;
                });
            }
        }

        public TermGroup CreateGroup(string name, Guid id)
        {
            Farm.TermNode created = null;
            Context.AddQuery(() => created = Node.Add(name, id, Farm.TermNode.DefaultLanguage));
            return new TermGroup(Context, () => created);
        }

        /// <summary>
        /// The term set with this id in any group; a missing one is a null object.
        /// </summary>
        public TermSet GetTermSet(Guid termSetId)
        {
            return new TermSet(Context, () => Node.Children.SelectMany(g => g.Children).FirstOrDefault(s => s.Id == termSetId));
        }

        public void AddLanguage(int lcid)
        {
            Context.AddQuery(() =>
            {
                if (!Node.Languages.Contains(lcid)) Node.Languages.Add(lcid);
            });
        }

        public void CommitAll()
        {
            Context.AddQuery(() => { });
        }
    }
}
