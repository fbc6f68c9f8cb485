/*
 * Deletes one term set, addressed by store, group and term-set name, from a SharePoint Online term
 * store. The constructor copies the input, and ActionBody validates the three names and connects
 * with the stored admin URL and credentials. It sets the store's working language, fetches the
 * term set, and awaits its deletion through PExec. Unlike term deletion, Language goes only to the
 * store's working language and is not passed to GetTermSetAsync.
 */
using System;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client.Taxonomy;

namespace WelteNo
{
    public class DeleteTaxonomyTermSetInput : WFActionInput
    {
        public string TermStoreName { get; set; }
        public string GroupName { get; set; }
        public string TermSetName { get; set; }
        /// <summary>
        /// Language code applied to the store's WorkingLanguage. It is 0 when the caller leaves it
        /// unset.
        /// </summary>
        public int Language { get; set; }
    }

    public class DeleteTaxonomyTermSetOutput : WFActionOutput
    {
    }
}

namespace WelteNo
{
    [WFActionAttribute(ID = "{2D7380E8-3749-4031-AA18-7DB6C728E862}")]
    public class DeleteTaxonomyTermSet : DirectActionWF<DeleteTaxonomyTermSetInput, DeleteTaxonomyTermSetOutput>
    {
        public string TermStoreName { get; protected set; }
        public string GroupName { get; protected set; }
        public string TermSetName { get; protected set; }
        public int Language { get; protected set; }
        [WFStoreProperty]
        public string SPAdminUrl { get; set; }
        [WFStoreProperty]
        public string LoginPassSharePointAdmin { get; protected set; }

        public DeleteTaxonomyTermSet(DeleteTaxonomyTermSetInput input)
            : base(input)
        {
            TermStoreName = input.TermStoreName;
            GroupName = input.GroupName;
            TermSetName = input.TermSetName;
            Language = input.Language;
        }

        /// <summary>
        /// Each of the three names must be non-blank, and the first blank one in order is reported.
        /// Language is not validated.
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
        }
        protected override async Task<DeleteTaxonomyTermSetOutput> ActionBody()
        {
            ValidateArguments();
            var wa = SharePoint.GetSharePointOnline(SPAdminUrl, SPAdminUrl, LoginPassSharePointAdmin, false);
            var tx = new Common.Taxonomy.Taxonomy(wa);
            TermStore termStore = await tx.GetTermStoreAsync(TermStoreName);
            await wa.PExec(() =>
            {
                // This is awaited to completion before GetTermSetAsync runs, so the
                // working-language change comes first.
                termStore.WorkingLanguage = Language;
            });
            Microsoft.SharePoint.Client.Taxonomy.TermSet termSet = (await tx.GetTermSetAsync(TermStoreName, GroupName, TermSetName));
            await wa.PExec(() =>
            {
                // Deletion is queued on the fetched term set object, and the surrounding PExec
                // call is awaited before the empty output is returned.
                termSet.DeleteObject();
            });
            return new DeleteTaxonomyTermSetOutput()
            {
            };
        }
    }
}
