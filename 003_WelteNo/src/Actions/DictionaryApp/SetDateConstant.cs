/*
 * Computes a chosen calendar date, such as the start of next month, from the current time.
 * ActionBody connects to the SharePoint site only to convert UTC now to site time and to read the
 * first weekday from the site's culture. It then derives the starts of the current week, month and
 * year and shifts them according to DateKind. All choices except Now and NowInUtc yield midnight
 * values.
 */
using System;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Client;

namespace WelteNo
{
	[WFAction(ID = "{68967258-85B2-4167-A724-08DA74580F1B}")]
	public class SetDateConstant : DirectActionWF<SetDateConstantInput, SetDateConstantOutput>, ISPWF
	{
		/// <summary>
		/// Values arrive from the input as integers; one outside 0 to 22 reaches the default branch
		/// and throws.
		/// </summary>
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

		/// <summary>
		/// The chosen date in the site's time zone; weeks start on the first day of the site's locale, and the end of a
		/// week, month or year is its last day.
		/// </summary>
		protected override async Task<SetDateConstantOutput> ActionBody()
		{
			DateTime now;
			DayOfWeek firstDay;
			using (SharePoint SP = new SharePoint(this, TokenOrLoginPass, SiteUrl))
			{
				now = SP.FromUTCToLocal(DateTime.UtcNow);
				firstDay = SP.GetCultureInfo().DateTimeFormat.FirstDayOfWeek;
			}
			DateTime today = now.Date;
			// Counts the days back to the week start. With Monday as the first day and Thursday as
			// today, (4-1+7)%7 = 3; with Sunday as today, it gives 6. The +7 keeps the operand of
			// % from going negative.
			DateTime week = today.AddDays(-(((int)today.DayOfWeek - (int)firstDay + 7) % 7));
			DateTime month = new DateTime(today.Year, today.Month, 1);
			DateTime year = new DateTime(today.Year, 1, 1);
			DateTime date;
			switch (DateChoose)
			{
				case DateKind.Now: date = now; break;
				// This value is read directly in UTC, unlike every other case, which uses site
				// time.
				case DateKind.NowInUtc: date = DateTime.UtcNow; break;
				case DateKind.Today: date = today; break;
				case DateKind.Yesterday: date = today.AddDays(-1); break;
				case DateKind.Tomorrow: date = today.AddDays(1); break;
				case DateKind.BeginningOfThisWeek: date = week; break;
				case DateKind.EndOfThisWeek: date = week.AddDays(6); break;
				case DateKind.BeginningOfNextWeek: date = week.AddDays(7); break;
				case DateKind.EndOfNextWeek: date = week.AddDays(13); break;
				case DateKind.BeginningOfThisMonth: date = month; break;
				// The first of next month minus one day accounts for month lengths; in February
				// this lands on the 28th or 29th.
				case DateKind.EndOfThisMonth: date = month.AddMonths(1).AddDays(-1); break;
				case DateKind.BeginningOfNextMonth: date = month.AddMonths(1); break;
				case DateKind.EndOfNextMonth: date = month.AddMonths(2).AddDays(-1); break;
				case DateKind.BeginningOfThisYear: date = year; break;
				case DateKind.EndOfThisYear: date = year.AddYears(1).AddDays(-1); break;
				case DateKind.BeginningOfNextYear: date = year.AddYears(1); break;
				case DateKind.EndOfNextYear: date = year.AddYears(2).AddDays(-1); break;
				case DateKind.BeginningOfLastWeek: date = week.AddDays(-7); break;
				case DateKind.EndOfLastWeek: date = week.AddDays(-1); break;
				case DateKind.BeginningOfLastMonth: date = month.AddMonths(-1); break;
				// The day before the first of this month is the last day of the previous month.
				case DateKind.EndOfLastMonth: date = month.AddDays(-1); break;
				case DateKind.BeginningOfLastYear: date = year.AddYears(-1); break;
				case DateKind.EndOfLastYear: date = year.AddDays(-1); break;
				default: throw new ParameterException("The specified date constant is not supported.");
			}
			WriteToLog("The date constant {0} is {1}.", DateChoose, date);
			return new SetDateConstantOutput { Succeded = true, OutputDate = date };
		}
	}
}
