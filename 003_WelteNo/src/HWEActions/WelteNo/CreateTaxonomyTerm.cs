/*
 * Creates a term, or a chain of nested terms, in a term set located by GUID in the default site
 * collection term store, and returns the GUID of the last term created. All four names must be
 * non-blank. The term store's working language and each new term use the Language value. Every
 * create and load is queued on the client context and sent in one ExecuteQuery.
 */
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using System;
using System.Threading.Tasks;

namespace WelteNo
{
	public class CreateTaxonomyTermInput : WFActionInput
	{
		public string TermStoreName { get; set; }
		public string GroupName { get; set; }
		public string TermSetName { get; set; }
		public string TermName { get; set; }
		public int Language { get; set; }
	}

	public class CreateTaxonomyTermOutput : WFActionOutput
	{
		public string TermGuid { get; set; }
	}

	[WFAction(ID = "{434DC11E-C38D-4D45-94CA-ABB351D43A0D}")]
	public class CreateTaxonomyTerm : DirectActionWF<CreateTaxonomyTermInput, CreateTaxonomyTermOutput>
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

		public CreateTaxonomyTerm(CreateTaxonomyTermInput input)
			: base(input)
		{
			TermStoreName = input.TermStoreName;
			GroupName = input.GroupName;
			TermSetName = input.TermSetName;
			TermName = input.TermName;
			Language = input.Language;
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

			if (string.IsNullOrWhiteSpace(TermSetName))
			{
				throw new ParameterEmptyException("TermSetName");
			}

			if (string.IsNullOrWhiteSpace(TermName))
			{
				throw new ParameterEmptyException("TermName");
			}
		}

		protected override async Task<CreateTaxonomyTermOutput> ActionBody()
		{
			ValidateArguments();
			Term term = null;
			using (SharePoint SP = SharePoint.GetSharePointOnline(SPAdminUrl, SPAdminUrl, LoginPassSharePointAdmin, false))
			{
				TermStore termStore = SP.cnt.Site.GetTaxonomySession().GetDefaultSiteCollectionTermStore();

				termStore.WorkingLanguage = Language;

				// A leading % switches to path mode: the text is split on %, empty pieces are
				// dropped, and each piece becomes a child of the one before. For "%A%B%C", A goes
				// under the term set, B under A and C under B, and TermGuid is C's. "%%" leaves no
				// pieces and is rejected.
				if (TermName.StartsWith("%"))
				{
					string[] termsPerLine = TermName.Split(new[] { '%' }, StringSplitOptions.RemoveEmptyEntries);
					if (termsPerLine.Length == 0)
					{
						throw new ParameterEmptyException("TermName");
					}

					// TermSetName must be a GUID string here; new Guid throws FormatException for
					// anything else.
					TermSet termSet = termStore.GetTermSet(new Guid(TermSetName));

					term = termSet.CreateTerm(termsPerLine[0], Language, System.Guid.NewGuid());

					SP.cnt.Load(term);

					// The loop covers only the middle pieces; with a single piece neither it nor
					// the final branch runs, and the first term is returned.
					for (int i = 1; i < termsPerLine.Length - 1; i++)
					{
						term = term.CreateTerm(termsPerLine[i], Language, System.Guid.NewGuid());
						SP.cnt.Load(term);
					}

					if (termsPerLine.Length > 1)
					{
						Term parentTerm = term;

						term = parentTerm.CreateTerm(termsPerLine[termsPerLine.Length - 1], Language, System.Guid.NewGuid());
						SP.cnt.Load(term);
					}
				}
				else
				{
					TermSet termSet = termStore.GetTermSet(new Guid(TermSetName));

					term = termSet.CreateTerm(TermName, Language, System.Guid.NewGuid());

					SP.cnt.Load(term);
				}
				SP.cnt.ExecuteQuery();
			}

			return new CreateTaxonomyTermOutput
			{
				Succeded = true,
				TermGuid = term.Id.ToString(),
			};
		}
	}
}
