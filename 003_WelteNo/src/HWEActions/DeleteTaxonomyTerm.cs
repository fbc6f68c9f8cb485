/*
 * Deletes one term, addressed by store, group, term set and term name, from a SharePoint Online
 * term store. The input and output contracts come first. The action copies every input field in
 * its constructor and validates the four names. ActionBody then sets the store's working language
 * to Language, looks the term up with that same language, and deletes it. The two PExec calls are
 * awaited in turn, so the lookup starts only after the working-language change has completed.
 */
using System;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client.Taxonomy;

namespace WelteNo
{
    public class DeleteTaxonomyTermInput : WFActionInput
    {
        public string TermStoreName { get; set; }
        public string GroupName { get; set; }
        public string TermSetName { get; set; }
        public string TermName { get; set; }
        /// <summary>
        /// Language code, used both as the store's working language and as the lookup language for
        /// the term. An input that never sets it carries the int default of 0.
        /// </summary>
        public int Language { get; set; }
    }

    /// <summary>
    /// Has no fields; the action returns an empty instance once the deletion has been awaited.
    /// </summary>
    public class DeleteTaxonomyTermOutput : WFActionOutput
    {
    }
}

namespace WelteNo
{
    [WFActionAttribute(ID = "{9C268A48-0BAF-4649-9266-9D9FE77513F1}")]
    public class DeleteTaxonomyTerm : DirectActionWF<DeleteTaxonomyTermInput, DeleteTaxonomyTermOutput>
    {
        public string TermStoreName { get; protected set; }
        public string GroupName { get; protected set; }
        public string TermSetName { get; protected set; }
        public string TermName { get; protected set; }
        public int Language { get; protected set; }
        [WFStoreProperty]
        public string SPAdminUrl { get; set; }
        [WFStoreProperty]
        public string LoginPassSharePointAdmin { get; protected set; }

        public DeleteTaxonomyTerm(DeleteTaxonomyTermInput input)
            : base(input)
        {
            TermStoreName = input.TermStoreName;
            GroupName = input.GroupName;
            TermSetName = input.TermSetName;
            TermName = input.TermName;
            Language = input.Language;
        }

        /// <summary>
        /// Checks run in declaration order and stop at the first failure. With both TermSetName and
        /// TermName blank, the exception names TermSetName. Language is not checked here.
        /// </summary>
        protected void ValidateArguments()
        {
            if (string.IsNullOrWhiteSpace(TermStoreName))
            {
                throw new ParameterEmptyException("TermStoreName");
            }
            if (string.IsNullOrWhiteSpace(GroupName))
            {
                throw new ParameterEmptyException("GroupName");
            }
            if (string.IsNullOrWhiteSpace(TermSetName))
            {
                throw new ParameterEmptyException("TermSetName");
            }
            if (string.IsNullOrWhiteSpace(TermName))
            {
                throw new ParameterEmptyException("TermName");
            }
        }
        protected override async Task<DeleteTaxonomyTermOutput> ActionBody()
        {
            ValidateArguments();
            var wa = SharePoint.GetSharePointOnline(SPAdminUrl, SPAdminUrl, LoginPassSharePointAdmin, false);
            var tx = new Common.Taxonomy.Taxonomy(wa);
            TermStore termStore = await tx.GetTermStoreAsync(TermStoreName);
            await wa.PExec(() =>
            {
                // This runs before GetTermAsync, so the store's working language already matches
                // the Language passed to the lookup.
                termStore.WorkingLanguage = Language;
            });
            Term term = (await tx.GetTermAsync(TermStoreName, GroupName, TermSetName, TermName, Language));
            await wa.PExec(() =>
            {
                term.DeleteObject();
            });
            return new DeleteTaxonomyTermOutput()
            {
            };
        }
    }
}
