using FenmeBex.Activities.Common;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Client;

namespace WelteNo
{
	[WFAction(ID = "{68967258-85B2-4167-A724-08DA74580F1B}")]
	public class SetDateConstant : DirectActionWF<SetDateConstantInput, SetDateConstantOutput>, ISPWF
	{
		public enum DateKind
		{
			Now = 0,
			NowInUtc = 1,
			Today = 2,
			Yesterday = 3,
			Tomorrow = 4,
			BeginningOfThisWeek = 5,
			EndOfThisWeek = 6,
			BeginningOfNextWeek = 7,
			EndOfNextWeek = 8,
			BeginningOfThisMonth = 9,
			EndOfThisMonth = 10,
			BeginningOfNextMonth = 11,
			EndOfNextMonth = 12,
			BeginningOfThisYear = 13,
			EndOfThisYear = 14,
			BeginningOfNextYear = 15,
			EndOfNextYear = 16,
			BeginningOfLastWeek = 17,
			EndOfLastWeek = 18,
			BeginningOfLastMonth = 19,
			EndOfLastMonth = 20,
			BeginningOfLastYear = 21,
			EndOfLastYear = 22,
		}

		public DateKind DateChoose { get; protected set; }

		public string TokenOrLoginPass { get; set; }

		public string SiteUrl { get; set; }

		[WFStoreProperty]
		public string TokenSharePoint { get; protected set; }

		[WFStoreProperty]
		public string TokenSPAutoLogon { get; protected set; }

		[WFStoreProperty]
		public string LoginPassSharePoint { get; protected set; }

		public SetDateConstant(SetDateConstantInput input)
		  : base(input)
		{
			DateChoose = (DateKind)input.DateChoose;
			TokenOrLoginPass = input.TokenOrLoginPass;
			SiteUrl = input.SiteUrl;
		}

	}
}
