/*
 * Deletes one named term group from a named term store through SharePoint Online client calls. The
 * constructor copies the store and group names from the input, and ActionBody validates them,
 * connects with the stored admin URL and credentials, and looks the group up. It then awaits the
 * deletion, passed to PExec, before returning an empty output.
 */
using System;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client.Taxonomy;

namespace WelteNo
{
    [WFActionAttribute(ID = "{26E78477-0226-4187-B964-EEDDF05CFACA}")]
    public class DeleteTaxonomyGroup : DirectActionWF<DeleteTaxonomyGroupInput, DeleteTaxonomyGroupOutput>
    {
        public string TermStoreName { get; protected set; }
        public string GroupName { get; protected set; }
        /// <summary>
        /// This class never assigns it; ActionBody passes it as both URL arguments of
        /// GetSharePointOnline.
        /// </summary>
        [WFStoreProperty]
        public string SPAdminUrl { get; set; }
        [WFStoreProperty]
        public string LoginPassSharePointAdmin { get; protected set; }

        public DeleteTaxonomyGroup(DeleteTaxonomyGroupInput input)
            : base(input)
        {
            TermStoreName = input.TermStoreName;
            GroupName = input.GroupName;
        }

        /// <summary>
        /// Runs before any connection is opened, so a blank name fails fast. For example, a
        /// GroupName of "  " throws ParameterEmptyException naming GroupName, because
        /// IsNullOrWhiteSpace treats whitespace like null or empty.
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
        }
        protected override async Task<DeleteTaxonomyGroupOutput> ActionBody()
        {
            ValidateArguments();
            var wa = SharePoint.GetSharePointOnline(SPAdminUrl, SPAdminUrl, LoginPassSharePointAdmin, false);
            var tx = new Common.Taxonomy.Taxonomy(wa);
            TermGroup termGroup = (await tx.GetTermGroupAsync(TermStoreName, GroupName));
            await wa.PExec(() =>
            {
                termGroup.DeleteObject();
            });
            return new DeleteTaxonomyGroupOutput()
            {
            };
        }
    }
}
