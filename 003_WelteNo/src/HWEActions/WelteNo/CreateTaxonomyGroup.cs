/*
 * Creates a taxonomy group with a freshly generated GUID in the default site collection term store
 * and returns that GUID as a string. Both names must be non-blank. The connection comes from the
 * stored admin URL and credentials, and the create and load are sent together in a single
 * ExecuteQuery.
 */
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using System;
using System.Threading.Tasks;

namespace WelteNo
{
	public class CreateTaxonomyGroupInput : WFActionInput
	{
		public string TermStoreName { get; set; }
		public string GroupName { get; set; }
	}

	public class CreateTaxonomyGroupOutput : WFActionOutput
	{
		public string GroupGuid { get; set; }
	}

	[WFAction(ID = "{2D02F734-2A9A-43E5-AA8C-069A168926CE}")]
	public class CreateTaxonomyGroup : DirectActionWF<CreateTaxonomyGroupInput, CreateTaxonomyGroupOutput>
	{
		public string TermStoreName { get; protected set; }
		public string GroupName { get; protected set; }

		[WFStoreProperty]
		public string SPAdminUrl { get; set; }

		[WFStoreProperty]
		public string LoginPassSharePointAdmin { get; protected set; }

		public CreateTaxonomyGroup(CreateTaxonomyGroupInput input)
			: base(input)
		{
			TermStoreName = input.TermStoreName;
			GroupName = input.GroupName;
		}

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

		protected override async Task<CreateTaxonomyGroupOutput> ActionBody()
		{
			ValidateArguments();
			TermGroup termGroup = null;
			using (SharePoint SP = SharePoint.GetSharePointOnline(SPAdminUrl, SPAdminUrl, LoginPassSharePointAdmin, false))
			{

				TermStore termStore = SP.cnt.Site.GetTaxonomySession().GetDefaultSiteCollectionTermStore();

				// A new GUID is generated on every run; it becomes the group's ID and, once
				// loaded, the GroupGuid output.
				termGroup = termStore.CreateGroup(GroupName, System.Guid.NewGuid());

				// Load asks ExecuteQuery to bring back the group's properties, including the Id
				// read for the output.
				SP.cnt.Load(termGroup);
				SP.cnt.ExecuteQuery();
			}

			return new CreateTaxonomyGroupOutput
			{
				Succeded = true,
				GroupGuid = termGroup.Id.ToString(),
			};
		}
	}
}
