/*
 * Counts working time between two dates using the site's regional settings. ActionBody loads those
 * settings and the current user's time-zone offset, then shifts both dates by that offset.
 * GetWorkingTime counts work days and minutes inside the daily window, and ActionBody returns the
 * figure for the chosen unit. Units other than minutes, hours and days throw, and an unset date
 * gives 0.
 */
namespace WelteNo
{
	using System;
	using System.Linq;
	using FenmeBex.Activities.Common;
	using Microsoft.SharePoint.Client;
    using Microsoft.SharePoint.Client.UserProfiles;
    using System.Threading.Tasks;
	using global::WelteNo.Common.CommonDateTime;
	using WorkingTime = global::WelteNo.Common.CommonDateTime.GetWorkingTimeBetweenDates.WorkingTime;

	public class GetWorkingTimeBetweenDatesInput : WFActionInput
	{
		public DateTime DateFrom { get; set; }
		public DateTime DateTo { get; set; }
		public Int32 Unit { get; set; }
		public String TokenOrLoginPass { get; set; }
		public String SiteUrl { get; set; }
	}

	public class GetWorkingTimeBetweenDatesOutput : WFActionOutput
	{
		public Int32 OutputInterval { get; set; }
	}

	[WFAction(ID = "{650E4A62-D373-4D7E-817E-2C2BFC12CBEF}")]
	public class GetWorkingTimeBetweenDates : DirectActionWF<GetWorkingTimeBetweenDatesInput, GetWorkingTimeBetweenDatesOutput>, ISPWF
	{
		public DateTime DateFrom { get; protected set; }
		public DateTime DateTo { get; protected set; }
		public DateTimeIntervalUnit Unit { get; protected set; }
		public String TokenOrLoginPass { get; protected set; }
		public String SiteUrl { get; protected set; }

        [WFStoreProperty]
        public string TokenSharePoint { get; protected set; }

		[WFStoreProperty]
		public string TokenSPAutoLogon { get; protected set; }

		[WFStoreProperty]
		public string LoginPassSharePoint { get; protected set; }

		public GetWorkingTimeBetweenDates(GetWorkingTimeBetweenDatesInput input)
			: base(input)
		{
			DateFrom = input.DateFrom;
			DateTo = input.DateTo;
			Unit = (DateTimeIntervalUnit)input.Unit;
			TokenOrLoginPass = input.TokenOrLoginPass;
			SiteUrl = input.SiteUrl;
		}

		protected override async Task<GetWorkingTimeBetweenDatesOutput> ActionBody()
		{
			using (SharePoint SP = new SharePoint(this, TokenOrLoginPass, SiteUrl))
			{
				RegionalSettings regionalSettings = SP.cnt.Web.RegionalSettings;
				SP.cnt.Load(regionalSettings);
                SP.cnt.ExecuteQueryWithIncrementalRetry();
				// The lookups run before the empty-date check, so a connection failure surfaces
				// even when a date is DateTime.MinValue.
				int Bias = await SP.GetCurrentUserTimeZoneShift();

				int value;

				if (DateFrom == DateTime.MinValue || DateTo == DateTime.MinValue)
				{
					return new GetWorkingTimeBetweenDatesOutput() { Succeded = true, OutputInterval = 0 };
				}

				// Adds the offset in minutes, so with a Bias of 60, 10:00 becomes 11:00.
				var workingTimeFrom = DateFrom.AddMinutes(Bias);
				var workingTimeTo = DateTo.AddMinutes(Bias);

				WorkingTime wt = this.GetWorkingTime(regionalSettings, workingTimeFrom, workingTimeTo);

				switch (Unit)
				{
					case DateTimeIntervalUnit.Minutes:
						value = wt.Minutes;
						break;
					case DateTimeIntervalUnit.Hours:
						value = wt.Hours;
						break;
					case DateTimeIntervalUnit.Days:
						value = wt.Days;
						break;
					// Weeks, months and years raise a plain Exception instead of returning a
					// result.
					default:
						throw new Exception("Cannot calculate working time difference for other than days, hours and minutes");
				}

				this.WriteToLog("The working time interval in {0} between dates has been calculated.",
					Unit.ToString().ToLower());

				return new GetWorkingTimeBetweenDatesOutput() { Succeded = true, OutputInterval = value };

			}
		}

		/// <summary>
		/// Start and end are minutes since midnight. Days counts each work day touched, and Minutes
		/// sums the overlap with the window on each of them.
		/// </summary>
		private WorkingTime GetWorkingTime(RegionalSettings settings, DateTime from, DateTime to)
		{
			int start = settings.WorkDayStartHour;
			int end = settings.WorkDayEndHour;
			int deltaHour = 0;

			// Handles a window that crosses midnight. For example, a start of 1320 (22:00) and an
			// end of 360 (06:00) become 960 and 1440, and both times are then reduced by 360.
			if (start > end)
			{
				deltaHour = end;
				start -= deltaHour;
				end = (int)TimeSpan.FromDays(1).TotalMinutes;
			}

			int timeFrom = from.Hour * 60 + from.Minute - deltaHour;
			int timeTo = to.Hour * 60 + to.Minute - deltaHour;

			WorkingTime wTime = new WorkingTime();

			if (from.Date == to.Date)
			{
				// Same-day case: the result is the overlap of the from–to span with the window.
				// With 540 and 1020 as the window, 08:00 to 12:00 gives 720 - 540 = 180 minutes.
				int _startToCalc = Math.Max(timeFrom, start);
				int _endToCalc = Math.Min(timeTo, end);

				if (settings.IsWorkDay(from) && _endToCalc > _startToCalc)
					wTime.Minutes = _endToCalc - _startToCalc;
			}
			else
			{
				// The loop starts from `from` itself and keeps its clock time on every step. The
				// first and last days are counted in Days whenever they are work days. For
				// example, Monday 16:00 to Wednesday 10:00 with 09:00–17:00 gives 60 + 480 + 60 =
				// 600 minutes over 3 days.
				for (var day = from; day.Date <= to.Date; day = day.AddDays(1))
				{
					if (!settings.IsWorkDay(day))
						continue;

					// This clock time is not reduced by deltaHour, unlike timeFrom and timeTo.
					int _time = day.Hour * 60 + day.Minute;

					wTime.Days++;

					if (day.Date == from.Date)
					{
						int _startToCalc = Math.Max(_time, start);
						// The first day counts from the later of its clock time and the start hour
						// up to the end hour. A time past the end hour adds nothing.
						int _minuteToEndDay = end - _startToCalc;
						if (_minuteToEndDay > 0)
							wTime.Minutes += _minuteToEndDay;
					}
					else if (day.Date == to.Date)
					{
						int _endToCalc = Math.Min(timeTo, end);
						// The last day counts from the start hour up to the earlier of timeTo and
						// the end hour.
						int _startOfDayToTime = _endToCalc - start;
						if (_startOfDayToTime > 0)
							wTime.Minutes += _startOfDayToTime;
					}
					else
					{
						wTime.Minutes += end - start; // Minutes from start to end of day		
					}

				}
			}

			return wTime;
		}
	}
}
