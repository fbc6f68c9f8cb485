/*
 * Workflow action that takes a date, a credential string and a site URL, and returns the date
 * converted from the site's local time to UTC. The constructor copies the input into properties
 * that only this class and subclasses can set. ActionBody opens a SharePoint wrapper with those
 * values, awaits GetDateTimeInfo, then converts the date and marks the result as UTC.
 */
namespace WelteNo
{
	using System;
	using FenmeBex.Activities.Common;
    using Microsoft.SharePoint.Client;
    using System.Threading.Tasks;

	public class ConvertsDateFromLocalTimeToUTCInput : WFActionInput
	{
		public DateTime InputDate { get; set; }
		public String TokenOrLoginPass { get; set; }
		public String SiteUrl { get; set; }
	}

	public class ConvertsDateFromLocalTimeToUTCOutput : WFActionOutput
	{
		public DateTime OutputDate { get; set; }
	}

	[WFAction(ID = "{C4D796F7-E1EC-457C-9D24-6EC02B6E7B24}")]
	public class ConvertsDateFromLocalTimeToUTC : DirectActionWF<ConvertsDateFromLocalTimeToUTCInput, ConvertsDateFromLocalTimeToUTCOutput>, ISPWF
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
        /// Copies each input value onto the action so that ActionBody reads them from the action
        /// itself, not from the input object.
        /// </summary>
        public ConvertsDateFromLocalTimeToUTC(ConvertsDateFromLocalTimeToUTCInput input)
			: base(input)
		{
			InputDate = input.InputDate;
			TokenOrLoginPass = input.TokenOrLoginPass;
			SiteUrl = input.SiteUrl;
		}


		protected override async Task<ConvertsDateFromLocalTimeToUTCOutput> ActionBody()
		{
            // The wrapper is given this action plus the credential string and URL, and it is
            // disposed when the block exits, including when a call inside it throws.
            using (SharePoint SP = new SharePoint(this, TokenOrLoginPass, SiteUrl))
            {
                DateTimeInfo DateTimeInfo = await SP.GetDateTimeInfo();
                // SpecifyKind only relabels the value and does not shift its ticks: a 09:00
                // returned by FromLocalToUTC stays 09:00 but now carries DateTimeKind.Utc.
                return new ConvertsDateFromLocalTimeToUTCOutput() { OutputDate = DateTime.SpecifyKind(SP.FromLocalToUTC(InputDate), DateTimeKind.Utc), Succeded = true };
            }
        }
    }
}
