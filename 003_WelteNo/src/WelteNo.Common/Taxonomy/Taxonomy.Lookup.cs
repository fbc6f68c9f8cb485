using System;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client.Taxonomy;

namespace WelteNo.Common.Taxonomy
{
    /// <summary>
    /// The term store, group, term set or term an action names, by name or id, found in one call.
    /// </summary>
    partial class Taxonomy
    {
        /// <summary>
        /// The lookup runs synchronously inside the call; Task.FromResult only wraps a term store
        /// that has already been fetched.
        /// </summary>
        public Task<TermStore> GetTermStoreAsync(string termStoreName)
        {
            return Task.FromResult(GetTermStoreByNameOrId(termStoreName));
        }

        /// <summary>
        /// The group of a term store.
        /// </summary>
        public Task<TermGroup> GetTermGroupAsync(string termStoreName, string groupName)
        {
            return Task.FromResult(GetTermGroupByNameOrId(GetTermStoreByNameOrId(termStoreName), groupName));
        }

        /// <summary>
        /// The term set of a group.
        /// </summary>
        public async Task<TermSet> GetTermSetAsync(string termStoreName, string groupName, string termSetName)
        {
            return GetTermSetByNameOrId(await GetTermGroupAsync(termStoreName, groupName), termSetName);
        }

        /// <summary>
        /// The term of a term set; a term under other terms is named by its path, "%Parent%Child". Names are the
        /// labels of the language given.
        /// </summary>
        public async Task<Term> GetTermAsync(string termStoreName, string groupName, string termSetName, string termName, int language)
        {
            var termStore = await GetTermStoreAsync(termStoreName);
            // The working language is sent in its own round trip before the term set and the path
            // below are looked up.
            SP.NewQuery().ExecuteQuery(() => termStore.WorkingLanguage = language);
            // Empty segments are dropped, so "%Parent%Child" and "Parent%%Child" both give
            // ["Parent", "Child"]. An empty or all-'%' name gives an empty path, and the lookup
            // then throws IndexOutOfRangeException.
            var path = termName.Split(new[] { '%' }, StringSplitOptions.RemoveEmptyEntries);
            return GetTermByNameOrId(await GetTermSetAsync(termStoreName, groupName, termSetName), path, path.Length);
        }
    }
}
