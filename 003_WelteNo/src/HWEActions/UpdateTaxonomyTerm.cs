/*
 * Updates one term in a SharePoint Online term store: its name, tagging availability, description
 * and default label. The constructor copies all input fields, and ActionBody validates the four
 * lookup names. It sets the store's working language to Language and fetches the term with that
 * same language. All changes are then made in one PExec call. The text fields are applied only
 * when non-blank, while tagging availability is always written.
 */
using System;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client.Taxonomy;

namespace WelteNo
{
    public class UpdateTaxonomyTermInput : WFActionInput
    {
        public string TermStoreName { get; set; }
        public string GroupName { get; set; }
        public string TermSetName { get; set; }
        public string TermName { get; set; }
        /// <summary>
        /// Optional replacement name; a blank value keeps the current name.
        /// </summary>
        public string NewTermName { get; set; }
        public string Description { get; set; }
        public string DefaultLabel { get; set; }
        /// <summary>
        /// Language code used for the working language, the term lookup, the description and the
        /// label.
        /// </summary>
        public int Language { get; set; }
        /// <summary>
        /// Always written to the term, so leaving it false clears tagging availability.
        /// </summary>
        public bool IsTagging { get; set; }
    }

    public class UpdateTaxonomyTermOutput : WFActionOutput
    {
    }
}

namespace WelteNo
{
    [WFActionAttribute(ID = "{F7CC9505-D09D-4FD3-94FB-29E4CE5E013E}")]
    public class UpdateTaxonomyTerm : DirectActionWF<UpdateTaxonomyTermInput, UpdateTaxonomyTermOutput>
    {
        public string TermStoreName { get; protected set; }
        public string GroupName { get; protected set; }
        public string TermSetName { get; protected set; }
        public string TermName { get; protected set; }
        public string NewTermName { get; protected set; }
        public string Description { get; protected set; }
        public string DefaultLabel { get; protected set; }
        public int Language { get; protected set; }
        public bool IsTagging { get; protected set; }
        [WFStoreProperty]
        public string SPAdminUrl { get; set; }
        [WFStoreProperty]
        public string LoginPassSharePointAdmin { get; protected set; }

        public UpdateTaxonomyTerm(UpdateTaxonomyTermInput input)
            : base(input)
        {
            TermStoreName = input.TermStoreName;
            GroupName = input.GroupName;
            TermSetName = input.TermSetName;
            TermName = input.TermName;
            NewTermName = input.NewTermName;
            Description = input.Description;
            DefaultLabel = input.DefaultLabel;
            Language = input.Language;
            IsTagging = input.IsTagging;
        }

        /// <summary>
        /// Requires non-blank values for all four lookup names, checked in order. The optional
        /// update fields and Language are not checked.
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
        protected override async Task<UpdateTaxonomyTermOutput> ActionBody()
        {
            ValidateArguments();
            var wa = SharePoint.GetSharePointOnline(SPAdminUrl, SPAdminUrl, LoginPassSharePointAdmin, false);
            var tx = new Common.Taxonomy.Taxonomy(wa);
            TermStore termStore = await tx.GetTermStoreAsync(TermStoreName);
            await wa.PExec(() =>
            {
                // Set before GetTermAsync so the lookup runs under the same language it is given.
                termStore.WorkingLanguage = Language;
            });
            Term term = (await tx.GetTermAsync(TermStoreName, GroupName, TermSetName, TermName, Language));
            await wa.PExec(() =>
            {
                if (!string.IsNullOrWhiteSpace(NewTermName))
                {
                    term.Name = NewTermName;
                }
                // This is assigned unconditionally. An update meant only to rename a term, with
                // IsTagging left false, also makes the term unavailable for tagging.
                term.IsAvailableForTagging = IsTagging;
                if (!string.IsNullOrWhiteSpace(Description))
                {
                    // The description is set for Language only, not for other languages.
                    term.SetDescription(Description, Language);
                }
                if (!string.IsNullOrWhiteSpace(DefaultLabel))
                {
                    // The third argument true makes DefaultLabel the default label for Language; a
                    // blank value skips label creation.
                    term.CreateLabel(DefaultLabel, Language, true);
                }
            });
            return new UpdateTaxonomyTermOutput()
            {
            };
        }
    }
}
