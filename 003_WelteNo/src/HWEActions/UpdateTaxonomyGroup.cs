/*
 * Renames a term group, changes its description, or both, in a SharePoint Online term store. The
 * constructor copies the input, and ActionBody checks that the store and group names are present
 * before it connects with the stored admin URL and credentials. It then fetches the group by its
 * current name. Both optional changes are made inside one PExec call, and blank values are skipped
 * so those properties keep their existing content.
 */
using System;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client.Taxonomy;

namespace WelteNo
{
    public class UpdateTaxonomyGroupInput : WFActionInput
    {
        public string TermStoreName { get; set; }
        public string GroupName { get; set; }
        /// <summary>
        /// Optional new name for the group; a null or whitespace value leaves the name unchanged.
        /// </summary>
        public string NewGroupName { get; set; }
        public string Description { get; set; }
    }

    public class UpdateTaxonomyGroupOutput : WFActionOutput
    {
    }
}

namespace WelteNo
{
    [WFActionAttribute(ID = "{02A095F8-C9DF-44DA-931B-400755493B10}")]
    public class UpdateTaxonomyGroup : DirectActionWF<UpdateTaxonomyGroupInput, UpdateTaxonomyGroupOutput>
    {
        public string TermStoreName { get; protected set; }
        public string GroupName { get; protected set; }
        public string NewGroupName { get; protected set; }
        public string Description { get; protected set; }
        [WFStoreProperty]
        public string SPAdminUrl { get; set; }
        [WFStoreProperty]
        public string LoginPassSharePointAdmin { get; protected set; }

        public UpdateTaxonomyGroup(UpdateTaxonomyGroupInput input)
            : base(input)
        {
            TermStoreName = input.TermStoreName;
            GroupName = input.GroupName;
            NewGroupName = input.NewGroupName;
            Description = input.Description;
        }

        /// <summary>
        /// Only the lookup names are required. NewGroupName and Description may both be blank.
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
        protected override async Task<UpdateTaxonomyGroupOutput> ActionBody()
        {
            ValidateArguments();
            var wa = SharePoint.GetSharePointOnline(SPAdminUrl, SPAdminUrl, LoginPassSharePointAdmin, false);
            var tx = new Common.Taxonomy.Taxonomy(wa);
            TermGroup termGroup = (await tx.GetTermGroupAsync(TermStoreName, GroupName));
            await wa.PExec(() =>
            {
                // Each property is assigned only for a non-blank input. For example, NewGroupName
                // "Finance" with Description "" changes only Name. With both blank, the lambda
                // assigns nothing and the action still returns an empty output.
                if (!string.IsNullOrWhiteSpace(Description))
                {
                    termGroup.Description = Description;
                }
                if (!string.IsNullOrWhiteSpace(NewGroupName))
                {
                    termGroup.Name = NewGroupName;
                }
            });
            return new UpdateTaxonomyGroupOutput()
            {
            };
        }
    }
}
