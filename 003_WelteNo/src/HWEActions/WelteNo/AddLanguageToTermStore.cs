/*
 * Adds a language to the default site collection term store of the SharePoint Online admin site.
 * ActionBody validates the input and opens a connection from the stored admin URL and credentials.
 * It then queues AddLanguage and CommitAll on the client context and sends both in one
 * ExecuteQuery before the using block disposes the connection.
 */
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using System.Threading.Tasks;

namespace WelteNo
{
	public class AddLanguageToTermStoreInput : WFActionInput
	{
		public string TermStoreName { get; set; }
		public int Language { get; set; }
	}

	public class AddLanguageToTermStoreOutput : WFActionOutput
	{
	}

	[WFAction(ID = "{F429FF68-720D-4D8A-B907-E9A8158EE922}")]
	public class AddLanguageToTermStore : DirectActionWF<AddLanguageToTermStoreInput, AddLanguageToTermStoreOutput>
	{
		public string TermStoreName { get; protected set; }
		public int Language { get; protected set; }

		[WFStoreProperty]
		public string SPAdminUrl { get; set; }

		[WFStoreProperty]
		public string LoginPassSharePointAdmin { get; protected set; }

		public AddLanguageToTermStore(AddLanguageToTermStoreInput input)
			: base(input)
		{
			TermStoreName = input.TermStoreName;
			Language = input.Language;
		}

		protected void ValidateArguments()
		{
			if (string.IsNullOrWhiteSpace(TermStoreName))
			{
				throw new ParameterEmptyException("TermStoreName");
			}
		}

		protected override async Task<AddLanguageToTermStoreOutput> ActionBody()
		{
			ValidateArguments();
			using (SharePoint SP = SharePoint.GetSharePointOnline(SPAdminUrl, SPAdminUrl, LoginPassSharePointAdmin, false))
			{
				TermStore termStore = SP.cnt.Site.GetTaxonomySession().GetDefaultSiteCollectionTermStore();

				// Language is passed straight through as the locale ID, so an unset input sends 0
				// to the server unchanged.
				termStore.AddLanguage(Language);

				// CommitAll is what persists term store changes; ExecuteQuery then sends the
				// queued AddLanguage and CommitAll in that order.
				termStore.CommitAll();
				SP.cnt.ExecuteQuery();
			}

			return new AddLanguageToTermStoreOutput
			{
				Succeded = true,
			};
		}
	}
}
