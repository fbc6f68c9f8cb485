/*
 * Returns one integer component of a date, picked by an index that the constructor casts onto
 * DatePropertyKind. The credential and site URL are copied in, but ActionBody reads only the date
 * and the selected kind. It then returns the component with Succeded set.
 */
namespace WelteNo
{
    using System;
    using FenmeBex.Activities.Common;
    using Microsoft.SharePoint.Client;
    using System.Threading.Tasks;
	using Microsoft.SharePoint.Client.UserProfiles;

	public class GetDatePropertyInput : WFActionInput
	{
		public DateTime InputDate { get; set; }
		public int SelectedDateProperty { get; set; }
		public String TokenOrLoginPass { get; set; }
		public String SiteUrl { get; set; }
	}

	public class GetDatePropertyOutput : WFActionOutput
	{
		public int OutputProperty { get; set; }
	}

	[WFAction(ID = "{9E192D0C-8460-412A-B0CA-2898CD935BA5}")]
	public class GetDateProperty : DirectActionWF<GetDatePropertyInput, GetDatePropertyOutput>, ISPWF
	{
		/// <summary>
		/// Member order fixes the index mapping: 0 is Day, 1 is DayOfWeek and so on up to 8 for
		/// Year. Reordering members changes what existing integer inputs select.
		/// </summary>
		public enum DatePropertyKind
		{
			Day, DayOfWeek, DayOfYear, Hour, Millisecond, Minute, Month, Second, Year
		}

		public DateTime InputDate { get; protected set; }
		public DatePropertyKind SelectedDateProperty { get; protected set; }
		public String TokenOrLoginPass { get; set; }
		public String SiteUrl { get; set; }

        [WFStoreProperty]
        public string TokenSharePoint { get; protected set; }

		[WFStoreProperty]
		public string TokenSPAutoLogon { get; protected set; }

		[WFStoreProperty]
		public string LoginPassSharePoint { get; protected set; }

		public GetDateProperty(GetDatePropertyInput input)
			: base(input)
		{
			InputDate = input.InputDate;
			// The cast is not range-checked. An index such as 9 matches no case below, so the
			// output stays 0.
			SelectedDateProperty = (DatePropertyKind)input.SelectedDateProperty;
			TokenOrLoginPass = input.TokenOrLoginPass;
			SiteUrl = input.SiteUrl;
		}

		protected override async Task<GetDatePropertyOutput> ActionBody()
		{
			int value = 0;
			switch (SelectedDateProperty)
			{
				case DatePropertyKind.Day: value = InputDate.Day; break;
				// DayOfWeek maps to 0 for Sunday through 6 for Saturday.
				case DatePropertyKind.DayOfWeek: value = (int)InputDate.DayOfWeek; break;
				case DatePropertyKind.DayOfYear: value = InputDate.DayOfYear; break;
				case DatePropertyKind.Hour: value = InputDate.Hour; break;
				case DatePropertyKind.Millisecond: value = InputDate.Millisecond; break;
				case DatePropertyKind.Minute: value = InputDate.Minute; break;
				case DatePropertyKind.Month: value = InputDate.Month; break;
				case DatePropertyKind.Second: value = InputDate.Second; break;
				case DatePropertyKind.Year: value = InputDate.Year; break;
			}
            return new GetDatePropertyOutput() { OutputProperty = value, Succeded = true };
        }
	}
}
