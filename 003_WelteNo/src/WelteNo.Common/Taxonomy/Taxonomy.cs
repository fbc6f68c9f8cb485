/*
 * Looks up managed metadata objects (term store, term group, term set and nested term) by name or
 * GUID through a taxonomy session opened in the constructor. Each lookup passes a lambda to
 * SP.NewQuery().ExecuteQuery that uses GetById when the text parses as a GUID and GetByName
 * otherwise, then hands the result to SP.cnt.Load. It returns whatever the lambda assigned to a
 * captured local. The lookups chain: a store feeds the group lookup, a group feeds the set lookup,
 * and a set feeds the term lookup.
 */
using System;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;

namespace WelteNo.Common.Taxonomy
{
    using SharePoint = global::WelteNo.SharePoint;

    /// <summary>
    /// Interacts with taxonomy services to expose taxonomy services such as MMS
    /// </summary>
    partial class Taxonomy
    {
        protected readonly SharePoint SP;
        
        protected readonly TaxonomySession session;

        /// <summary>
        /// The session is assigned to a local inside the query lambda and copied into the readonly
        /// field afterwards, because a readonly field cannot be assigned from within a lambda.
        /// </summary>
        public Taxonomy(SharePoint SP)
        {
            if (SP == null) {
                throw new ArgumentNullException(nameof(SP));
            }
            TaxonomySession session = default(TaxonomySession);
            SP.NewQuery().ExecuteQuery(() => {
                // Get Managed Metadata Service instance
                session = TaxonomySession.GetTaxonomySession(SP.cnt);
            });
            this.SP = SP;
            this.session = session;
        }

        public TaxonomySession Session {
            get {
                return session;
            }
        }

        /// <summary>
        /// Unlike the other lookups, this one translates no server error, so failures propagate
        /// unchanged.
        /// </summary>
        public TermStore GetTermStoreByNameOrId(string name) {
            TermStore termStore = default(TermStore);
            SP.NewQuery().ExecuteQuery(() => {
                // Only the exact, case-sensitive text "Default" selects the site collection's
                // default term store instead of a GUID or name lookup.
                if (name == "Default")
                {
                    termStore = session.GetDefaultSiteCollectionTermStore();
                } else
                {
                    Guid id;
                    if (Guid.TryParse(name, out id))
                    {
                        termStore = session.TermStores.GetById(id);
                    }
                    else
                    {
                        termStore = session.TermStores.GetByName(name);
                    }
                }
                SP.cnt.Load(termStore);
            });
            return termStore;
        }

        public TermGroup GetTermGroupByNameOrId(TermStore termStore, string name)
        {
            TermGroup termGroup = default(TermGroup);
            try
            {
                SP.NewQuery().ExecuteQuery(() => {
                    Guid id;
                    if (Guid.TryParse(name, out id))
                    {
                        termGroup = termStore.Groups.GetById(id);
                    } else
                    {
                        termGroup = termStore.Groups.GetByName(name);
                    }
                    SP.cnt.Load(termGroup);
                });
            }
            catch (ServerException ex) when (ex.ServerErrorCode == -2146233086)
            {
                // Only a ServerException with this one error code becomes
                // HweItemNotFoundException; any other failure propagates unchanged.
                throw new HweItemNotFoundException($"Taxonomy term group '{name}' not found.", ex);
            }
            return termGroup;
        }
        public TermSet GetTermSetByNameOrId(TermGroup termGroup, string name)
        {
            TermSet termSet = default(TermSet);
            try
            {
                SP.NewQuery().ExecuteQuery(() => {
                    Guid id;
                    if (Guid.TryParse(name, out id))
                    {
                        termSet = termGroup.TermSets.GetById(id);
                    }
                    else
                    {
                        termSet = termGroup.TermSets.GetByName(name);
                    }
                    SP.cnt.Load(termSet);
                });
            }
            catch (ServerException ex) when (ex.ServerErrorCode == -2147024894)
            {
                throw new HweItemNotFoundException($"Term set '{name}' not found.", ex);
            }
            return termSet;
        }

        /// <summary>
        /// Walks a path. termsperline[0] is found in the term set, and each later entry below
        /// termsLen is then looked up among the previous term's children. For {"A","B","C"} with
        /// termsLen 2 this yields B under A and ignores C. A termsLen of 1 or less returns the
        /// first entry's term. termsperline needs at least one entry, and termsLen must not exceed
        /// its length.
        /// </summary>
        public Term GetTermByNameOrId(TermSet termSet, string[] termsperline, int termsLen)
        {
            Term term = default(Term);
            try
            {
                SP.NewQuery().ExecuteQuery(() => {
                    Guid id;
                    if (Guid.TryParse(termsperline[0], out id))
                    {
                        term = termSet.Terms.GetById(id);
                    }
                    else
                    {
                        term = termSet.Terms.GetByName(termsperline[0]);
                    }
                    for (int i = 1; i < termsLen; i++){
                        if (Guid.TryParse(termsperline[i], out id))
                        {
                            term = term.Terms.GetById(id);
                        }
                        else
                        {
                            term = term.Terms.GetByName(termsperline[i]);
                        }
                    }
                    SP.cnt.Load(term);
                });
            }
            catch (ServerException ex) when (ex.ServerErrorCode == -2146233086)
            {
                // The message joins every entry of termsperline, including any beyond termsLen.
                throw new HweItemNotFoundException($"The parent term '{string.Join("/", termsperline)}' doesn't exist.", ex);
            }
            return term;
        }
    }
}
