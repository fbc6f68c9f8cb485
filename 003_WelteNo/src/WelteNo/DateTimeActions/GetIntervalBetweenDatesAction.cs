/*
 * Computes the calendar interval from DateFrom to DateTo in a chosen unit and truncates it to an
 * integer. It uses no SharePoint connection. Either date equal to DateTime.MinValue counts as
 * unset and gives 0, and each computed result is logged with the unit name.
 */
namespace WelteNo
{
	using System;
	using FenmeBex.Activities.Common;
	using Microsoft.SharePoint.Client;
    using Microsoft.SharePoint.Client.UserProfiles;
    using System.Threading.Tasks;
	using global::WelteNo.Common.CommonDateTime;

	public class GetIntervalBetweenDatesInput : WFActionInput
	{
		public DateTime DateFrom { get; set; }
		public DateTime DateTo { get; set; }
		public Int32 Unit { get; set; }
	}

	public class GetIntervalBetweenDatesOutput : WFActionOutput
	{
		public Int32 OutputInterval { get; set; }
	}

	[WFAction(ID = "{5BDA3113-7892-4B09-90CA-1DA48588CA66}")]
	public class GetIntervalBetweenDates : DirectActionWF<GetIntervalBetweenDatesInput, GetIntervalBetweenDatesOutput>
	{
		public DateTime DateFrom { get; protected set; }
		public DateTime DateTo { get; protected set; }
		public DateTimeIntervalUnit Unit { get; protected set; }

		public GetIntervalBetweenDates(GetIntervalBetweenDatesInput input)
			: base(input)
		{
			DateFrom = input.DateFrom;
			DateTo = input.DateTo;
			Unit = (DateTimeIntervalUnit)input.Unit;
		}

		protected override async Task<GetIntervalBetweenDatesOutput> ActionBody()
		{
			int value;
			// This returns 0 without the log line written for real results.
			if (DateFrom == DateTime.MinValue || DateTo == DateTime.MinValue)
			{
				value = 0;
			}
			else
			{
				// The result is negative when DateTo is earlier than DateFrom.
				TimeSpan interval = DateTo - DateFrom;
				double _value = 0.0;
				switch (Unit)
				{
					case DateTimeIntervalUnit.Minutes:
						_value = interval.TotalMinutes;
						break;
					case DateTimeIntervalUnit.Hours:
						_value = interval.TotalHours;
						break;
					case DateTimeIntervalUnit.Days:
						_value = interval.TotalDays;
						break;
					case DateTimeIntervalUnit.Weeks:
						_value = interval.TotalDays / 7.0;
						break;
					case DateTimeIntervalUnit.Months:
						// Months use an average of 30.44 days, so 45 days gives 1.478, truncated
						// to 1.
						_value = interval.TotalDays / 30.44;
						break;
					case DateTimeIntervalUnit.Years:
						// Years use 365.25 days per year.
						_value = interval.TotalDays / 365.25;
						break;
				}
				// The cast truncates toward zero, so -1.5 becomes -1. An undefined Unit leaves the
				// value at 0.
				value = (int)_value;
				this.WriteToLog(
				  "The interval in {0} between dates has been calculated.",
				  Unit.ToString().ToLower());
			}
			return new GetIntervalBetweenDatesOutput() { Succeded = true, OutputInterval = value };
		}
	}
}
