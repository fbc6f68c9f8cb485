/*
 * Updates one term set in a SharePoint Online term store: its name, description, contact and
 * whether it is open for term creation. The constructor copies every input field, and ActionBody
 * validates the store, group and term-set names. It sets the store's working language to Language
 * and fetches the term set. All changes are then made in one PExec call. The three text fields
 * apply only when non-blank, but the openness flag is always written.
 */
using System;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client.Taxonomy;

namespace WelteNo
{
    public class UpdateTaxonomyTermSetInput : WFActionInput
    {
        public string TermStoreName { get; set; }
        public string GroupName { get; set; }
        public string TermSetName { get; set; }
        /// <summary>
        /// Optional new name; null or whitespace keeps the existing name.
        /// </summary>
        public string NewTermSetName { get; set; }
        public string Description { get; set; }
        public string Contact { get; set; }
        /// <summary>
        /// Copied to IsOpenForTermCreation on every run, so an unset value of false closes the set
        /// to new terms.
        /// </summary>
        public bool IsOpen { get; set; }
        /// <summary>
        /// Used only for the store's WorkingLanguage; GetTermSetAsync is not given it.
        /// </summary>
        public int Language { get; set; }
    }

    public class UpdateTaxonomyTermSetOutput : WFActionOutput
    {
    }
}

namespace WelteNo
{
    [WFActionAttribute(ID = "{EB2B0280-786B-414E-B714-0E3340A56522}")]
    public class UpdateTaxonomyTermSet : DirectActionWF<UpdateTaxonomyTermSetInput, UpdateTaxonomyTermSetOutput>
    {
        public string TermStoreName { get; protected set; }
        public string GroupName { get; protected set; }
        public string TermSetName { get; protected set; }
        public string NewTermSetName { get; protected set; }
        public string Description { get; protected set; }
        public string Contact { get; protected set; }
        public bool IsOpen { get; protected set; }
        public int Language { get; protected set; }
        [WFStoreProperty]
        public string SPAdminUrl { get; set; }
        [WFStoreProperty]
        public string LoginPassSharePointAdmin { get; protected set; }

        public UpdateTaxonomyTermSet(UpdateTaxonomyTermSetInput input)
            : base(input)
        {
            TermStoreName = input.TermStoreName;
            GroupName = input.GroupName;
            TermSetName = input.TermSetName;
            NewTermSetName = input.NewTermSetName;
            Description = input.Description;
            Contact = input.Contact;
            IsOpen = input.IsOpen;
            Language = input.Language;
        }

        /// <summary>
        /// The three lookup names are required and reported in order. NewTermSetName, Description,
        /// Contact and Language are optional or unchecked.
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
        protected override async Task<UpdateTaxonomyTermSetOutput> ActionBody()
        {
            ValidateArguments();
            var wa = SharePoint.GetSharePointOnline(SPAdminUrl, SPAdminUrl, LoginPassSharePointAdmin, false);
            var tx = new Common.Taxonomy.Taxonomy(wa);
            TermStore termStore = await tx.GetTermStoreAsync(TermStoreName);
            await wa.PExec(() =>
            {
                // Awaited before the term set is fetched, so the working language is changed
                // first.
                termStore.WorkingLanguage = Language;
            });
            Microsoft.SharePoint.Client.Taxonomy.TermSet termSet = (await tx.GetTermSetAsync(TermStoreName, GroupName, TermSetName));
            await wa.PExec(() =>
            {
                // Each text property is replaced only by a non-blank value. For example, Contact
                // "" with Description "Budget codes" changes only Description.
                if (!string.IsNullOrWhiteSpace(Description))
                {
                    termSet.Description = Description;
                }
                if (!string.IsNullOrWhiteSpace(NewTermSetName))
                {
                    termSet.Name = NewTermSetName;
                }
                if (!string.IsNullOrWhiteSpace(Contact))
                {
                    termSet.Contact = Contact;
                }
                // This is written unconditionally, unlike the text fields above.
                termSet.IsOpenForTermCreation = IsOpen;
            });
            return new UpdateTaxonomyTermSetOutput()
            {
            };
        }
    }
}
