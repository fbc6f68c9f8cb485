/*
 * Workflow action that is the reverse of the local-to-UTC action: it takes a UTC date, a
 * credential string and a site URL, and returns the date converted to the site's local time by the
 * SharePoint wrapper. The constructor copies the input values, and ActionBody reads them and
 * awaits GetDateTimeInfo before converting.
 */
namespace WelteNo
{
	using System;
	using FenmeBex.Activities.Common;
    using Microsoft.SharePoint.Client;
    using System.Threading.Tasks;

	public class ConvertsDateFromUTCToLocalTimeInput : WFActionInput
	{
		public DateTime InputDate { get; set; }
		public String TokenOrLoginPass { get; set; }
		public String SiteUrl { get; set; }
	}

	public class ConvertsDateFromUTCToLocalTimeOutput : WFActionOutput
	{
		public DateTime OutputDate { get; set; }
	}

	[WFAction(ID = "{8E79C217-5070-4E86-B05C-8DDB2CFB6939}")]
	public class ConvertsDateFromUTCToLocalTime : DirectActionWF<ConvertsDateFromUTCToLocalTimeInput, ConvertsDateFromUTCToLocalTimeOutput>, ISPWF
	{
		public DateTime InputDate { get; protected set; }
		public String TokenOrLoginPass { get; protected set; }
		public String SiteUrl { get; protected set; }

        [WFStoreProperty]
		public string TokenSharePoint { get; protected set; }

		[WFStoreProperty]
		public string TokenSPAutoLogon { get; protected set; }

		[WFStoreProperty]
		public string LoginPassSharePoint { get; protected set; }

		/// <summary>
		/// Copies the three input values into properties that only this class and subclasses can
		/// set.
		/// </summary>
		public ConvertsDateFromUTCToLocalTime(ConvertsDateFromUTCToLocalTimeInput input)
			: base(input)
		{
			InputDate = input.InputDate;
			TokenOrLoginPass = input.TokenOrLoginPass;
			SiteUrl = input.SiteUrl;
		}

		protected override async Task<ConvertsDateFromUTCToLocalTimeOutput> ActionBody()
		{
			// The wrapper is disposed on leaving the block, whether the conversion returns or
			// throws.
			using (SharePoint SP = new SharePoint(this, TokenOrLoginPass, SiteUrl))
			{
				DateTimeInfo DateTimeInfo = await SP.GetDateTimeInfo();
				// Unlike the local-to-UTC action, this makes no SpecifyKind call, so the result
				// keeps whatever Kind FromUTCToLocal gives it.
				return new ConvertsDateFromUTCToLocalTimeOutput() { OutputDate = SP.FromUTCToLocal(InputDate), Succeded = true };
            }
		}
	}
}
