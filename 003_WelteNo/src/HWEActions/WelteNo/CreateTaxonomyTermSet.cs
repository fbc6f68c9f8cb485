/*
 * Creates a term set with a new GUID under a group found by name in the default site collection
 * term store, and returns the term set's GUID. The group lookup, the creation and the load all
 * travel in the single ExecuteQuery, so a name that matches no group surfaces as an error from
 * that call.
 */
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using System;
using System.Threading.Tasks;

namespace WelteNo
{
	public class CreateTaxonomyTermSetInput : WFActionInput
	{
		public string TermStoreName { get; set; }
		public string GroupName { get; set; }
		public string TermSetName { get; set; }
		public int Language { get; set; }
	}

	public class CreateTaxonomyTermSetOutput : WFActionOutput
	{
		public string TermSetGuid { get; set; }
	}

	[WFAction(ID = "{290D6FC3-0FE7-4790-B7D7-94EDD64B0451}")]
	public class CreateTaxonomyTermSet : DirectActionWF<CreateTaxonomyTermSetInput, CreateTaxonomyTermSetOutput>
	{
		public string TermStoreName { get; protected set; }
		public string GroupName { get; protected set; }
		public string TermSetName { get; protected set; }
		public int Language { get; protected set; }

		[WFStoreProperty]
		public string SPAdminUrl { get; set; }

		[WFStoreProperty]
		public string LoginPassSharePointAdmin { get; protected set; }

		public CreateTaxonomyTermSet(CreateTaxonomyTermSetInput input)
			: base(input)
		{
			TermStoreName = input.TermStoreName;
			GroupName = input.GroupName;
			TermSetName = input.TermSetName;
			Language = input.Language;
		}

		/// <summary>
		/// Each name is checked in turn and the first blank one is reported; whitespace-only counts
		/// as blank.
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

		protected override async Task<CreateTaxonomyTermSetOutput> ActionBody()
		{
			ValidateArguments();
			TermSet termSet = null;
			using (SharePoint SP = SharePoint.GetSharePointOnline(SPAdminUrl, SPAdminUrl, LoginPassSharePointAdmin, false))
			{

				TermGroup termGroup = SP.cnt.Site.GetTaxonomySession().GetDefaultSiteCollectionTermStore().Groups.GetByName(GroupName);

				// Language is the locale ID for the new term set's name, for example 1033; the
				// term set ID is generated client side with Guid.NewGuid.
				termSet = termGroup.CreateTermSet(TermSetName, System.Guid.NewGuid(), Language);

				SP.cnt.Load(termSet);
				SP.cnt.ExecuteQuery();
			}

			return new CreateTaxonomyTermSetOutput
			{
				Succeded = true,
				TermSetGuid = termSet.Id.ToString(),
			};
		}
	}
}
