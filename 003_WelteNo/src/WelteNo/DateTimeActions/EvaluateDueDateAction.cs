/*
 * Computes a due date by adding Hours plus Minutes of working time to From, using the site's
 * regional settings. Those settings are a work-day bitmask plus the start and end of the working
 * day, both read as minutes since midnight. ActionBody loads the settings, then EvalDueDate spends
 * the interval across working windows using MoveToNearestWorkingTime, GetHolidaysTime and
 * GetWorkDays. For intervals of a day or more, or ones that are not whole hours, a second pass
 * measures how far the result sits outside working time and clamps it back into a working window.
 */
namespace WelteNo
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using FenmeBex.Activities.Common;
    using Microsoft.SharePoint.Client;
    using System.Threading.Tasks;

	public class EvaluateDueDateInput : WFActionInput
	{
		public double Minutes { get; set; }
		public double Hours { get; set; }
		public DateTime From { get; set; }
		public String TokenOrLoginPass { get; set; }
		public String SiteUrl { get; set; }
	}

	public class EvaluateDueDateOutput : WFActionOutput
	{
		public DateTime DueDate { get; set; }
	}

	[WFAction(ID = "{F5E4E564-1840-420D-8D89-78194A3A9E44}")]
	public class EvaluateDueDate : DirectActionWF<EvaluateDueDateInput, EvaluateDueDateOutput>, ISPWF
	{
		public double Minutes { get; protected set; }
		public double Hours { get; protected set; }
		public DateTime From { get; protected set; }
		public String TokenOrLoginPass { get; set; }
		public String SiteUrl { get; set; }

        [WFStoreProperty]
        public string TokenSharePoint { get; protected set; }

		[WFStoreProperty]
		public string TokenSPAutoLogon { get; protected set; }

		[WFStoreProperty]
		public string LoginPassSharePoint { get; protected set; }

		public EvaluateDueDate(EvaluateDueDateInput input)
			: base(input)
		{
			Minutes = input.Minutes;
			Hours = input.Hours;
			From = input.From;
			TokenOrLoginPass = input.TokenOrLoginPass;
			SiteUrl = input.SiteUrl;
		}

		protected override async Task<EvaluateDueDateOutput> ActionBody()
		{
			DateTime dueTime;
			using (SharePoint SP = new SharePoint(this, TokenOrLoginPass, SiteUrl))
			{
				// The CSOM properties cannot be read until Load and the executed query populate
				// them. Every later use of WorkDays, WorkDayStartHour and WorkDayEndHour depends
				// on this.
				RegionalSettings regionalSettings = SP.cnt.Web.RegionalSettings;
				SP.cnt.Load(regionalSettings);
				SP.cnt.ExecuteQueryWithIncrementalRetry();

				TimeSpan minutes = TimeSpan.FromMinutes(Minutes);
				TimeSpan hours = TimeSpan.FromHours(Hours);
				// For example, Minutes 30 and Hours 2 give an interval of 2:30.
				TimeSpan dueTimeInterval = minutes + hours;

				DateTime startDate = From;

				// EvalDueDate throws ApplicationException when the bitmask has no work days. This
				// happens before any other GetHolidaysTime call, whose loop would otherwise never
				// end.
				EvalDueDate(regionalSettings, startDate, dueTimeInterval, out startDate, out dueTime);
				TimeSpan delay = TimeSpan.Zero;
				// This is true for a day or more, or when TotalHours has a fraction. For 2:30,
				// Floor gives 2, which is not 2.5, so the pass runs; for exactly 3 hours it is
				// skipped and delay stays zero.
				if (dueTimeInterval >= TimeSpan.FromDays(1) || TimeSpan.FromHours(Math.Floor(dueTimeInterval.TotalHours)).TotalHours != dueTimeInterval.TotalHours)
				{
					DateTime test = dueTime;
					MoveToNearestWorkingTime(GetWorkDays(regionalSettings.WorkDays), TimeSpan.FromMinutes(regionalSettings.WorkDayStartHour), TimeSpan.FromMinutes(regionalSettings.WorkDayEndHour), ref test);
					// Only times of day are compared, so the date part of the move is dropped.
					// When dueTime already lies inside a working window on a work day, delay is
					// zero.
					delay = test.TimeOfDay - dueTime.TimeOfDay;
					this.WriteToLog("Task duration greater than workday time.");
					this.WriteToLog("Original due time delay: " + delay.ToString(@"dd\.hh\:mm\:ss"));
				}

				DateTime calendarStart = dueTime;
				float additionalMinutes = (float)delay.TotalMinutes;
				// Each pass adds the remaining minutes to calendarStart's whole-minute time of
				// day, since the cast drops seconds. It then clamps the result to that day's start
				// or end hour.
				while (additionalMinutes != 0f)
				{
					DateTime minuto = calendarStart.Date;
					minuto = minuto.AddMinutes((int)calendarStart.TimeOfDay.TotalMinutes).AddMinutes(additionalMinutes);
					TimeSpan time = minuto.TimeOfDay;
					TimeSpan workDayStartHour = TimeSpan.FromMinutes(regionalSettings.WorkDayStartHour);
					if (time < workDayStartHour)
					{
						minuto = minuto.Date.AddMinutes(regionalSettings.WorkDayStartHour);
					}
					else
					{
						TimeSpan workDayEndHour = TimeSpan.FromMinutes(regionalSettings.WorkDayEndHour);
						if (time > workDayEndHour)
						{
							minuto = minuto.Date.AddMinutes(regionalSettings.WorkDayEndHour);
						}
					}
					dueTime = minuto;
					this.WriteToLog("Due time: " + dueTime);

					// A non-negative value means the result sits at or past the end hour, so
					// leftover minutes must carry into the next working day.
					TimeSpan goToNext = dueTime.TimeOfDay - dueTime.Date.AddMinutes(regionalSettings.WorkDayEndHour).TimeOfDay;
					if (goToNext.TotalMinutes >= 0)
					{
						// Only the minutes between calendarStart and the end hour are subtracted.
						// calendarStart then jumps to the next day's start hour and, if needed, on
						// to the next work day.
						goToNext = TimeSpan.FromMinutes(regionalSettings.WorkDayEndHour) - calendarStart.TimeOfDay;
						calendarStart = calendarStart.AddDays(1).Date.AddMinutes(regionalSettings.WorkDayStartHour);
						MoveToNearestWorkingTime(GetWorkDays(regionalSettings.WorkDays), TimeSpan.FromMinutes(regionalSettings.WorkDayStartHour), TimeSpan.FromMinutes(regionalSettings.WorkDayEndHour), ref calendarStart);
						additionalMinutes = additionalMinutes - (float)goToNext.TotalMinutes;
					}
					else
					{
						additionalMinutes = 0f;
					}
				}
				this.WriteToLog("Final due time: " + dueTime.ToString(@"dd\.hh\:mm\:ss"));
				return new EvaluateDueDateOutput() { DueDate = dueTime, Succeded = true };
            }
		}

		/// <summary>
		/// Moves start into working time, then repeatedly spends the rest of the current day's
		/// window. For example, with 09:00–17:00 on Monday to Friday, Monday 16:00 plus 2 hours
		/// uses 1 hour to reach 17:00. That jumps to Tuesday 09:00, and the last hour gives Tuesday
		/// 10:00. newStart receives the adjusted start.
		/// </summary>
		private void EvalDueDate(RegionalSettings setting, DateTime start, TimeSpan lenght,
			out DateTime newStart, out DateTime dueTime)
		{
			dueTime = start;
			List<DayOfWeek> workDays = GetWorkDays(setting.WorkDays);
			if (workDays.Count <= 0)
				throw new ApplicationException("Zero working days count");

			TimeSpan workDayStartHour = TimeSpan.FromMinutes(setting.WorkDayStartHour);
			TimeSpan workDayEndHour = TimeSpan.FromMinutes(setting.WorkDayEndHour);

			MoveToNearestWorkingTime(workDays, workDayStartHour, workDayEndHour, ref start);
			dueTime = start;

			while (lenght > TimeSpan.Zero)
			{
				TimeSpan startTime = dueTime.TimeOfDay;
				if (startTime + lenght <= workDayEndHour)
				{
					dueTime += lenght;
					lenght = TimeSpan.Zero;
				}
				else
				{
					lenght -= (workDayEndHour - startTime);
					dueTime = dueTime.Date + workDayEndHour;
					MoveToNearestWorkingTime(workDays, workDayStartHour, workDayEndHour, ref dueTime);
				}
			}
			newStart = start;
		}

		/// <summary>
		/// Before the start hour on a work day, moves to that day's start. At or after the end
		/// hour, or on a non-work day, moves to the start hour of the next work day. For example,
		/// Friday 18:00 with a 09:00 start and weekends off gives 24h - 18h + 9h + 48h = 63h, which
		/// lands on Monday 09:00.
		/// </summary>
		private void MoveToNearestWorkingTime(List<DayOfWeek> workDays, TimeSpan workDayStartHour, TimeSpan workDayEndHour, ref DateTime start)
		{
			TimeSpan currentTime = start.TimeOfDay;
			TimeSpan delay = TimeSpan.Zero;

			if (workDays.Contains(start.DayOfWeek)) //current date is working day
			{
				if (currentTime < workDayStartHour)
					delay = workDayStartHour - currentTime;
				else
				{
					if (currentTime >= workDayEndHour)//current date is working day but after working time
					{
						TimeSpan holidaysTime = GetHolidaysTime(workDays, start);
						delay = TimeSpan.FromDays(1) - currentTime + workDayStartHour + holidaysTime;
					}
				}

			}
			else
			{
				TimeSpan holidaysTime = GetHolidaysTime(workDays, start);

				delay = TimeSpan.FromDays(1) - currentTime + workDayStartHour + holidaysTime;
			}
			start += delay;
		}

		/// <summary>
		/// Each DayOfWeek name is parsed into the matching MLWorkDay flag and kept if its bit is
		/// set. For example, a mask of 0x3E yields Monday to Friday in Sunday-first order.
		/// </summary>
		private List<DayOfWeek> GetWorkDays(short workDays)
		{
			List<DayOfWeek> list = new List<DayOfWeek>(7);
			foreach (DayOfWeek rgDayOfWeek in Enum.GetValues(typeof(DayOfWeek)))
			{
				if ((workDays & (short)Enum.Parse(typeof(MLWorkDay), rgDayOfWeek.ToString())) != 0)
					list.Add(rgDayOfWeek);
			}
			return list;
		}

		/// <summary>
		/// One bit per day, from Sunday at 0x40 down to Saturday at 0x01. The member names must
		/// equal the DayOfWeek names for Enum.Parse to succeed.
		/// </summary>
		enum MLWorkDay : short
		{
			Sunday = 0x0040,
			Monday = 0x0020,
			Tuesday = 0x0010,
			Wednesday = 0x0008,
			Thursday = 0x0004,
			Friday = 0x0002,
			Saturday = 0x0001
		}

		/// <summary>
		/// Counts whole non-work days that directly follow start's date. It stops at the first work
		/// day, so Friday under a Monday-to-Friday week gives 2 days.
		/// </summary>
		private TimeSpan GetHolidaysTime(List<DayOfWeek> workDays, DateTime start)
		{
			TimeSpan holidaysTime = TimeSpan.Zero;
			TimeSpan oneDay = TimeSpan.FromDays(1);

			DateTime nextDate = start.Date + oneDay;
			while (!workDays.Contains(nextDate.DayOfWeek))
			{
				holidaysTime += oneDay;
				nextDate += oneDay;
			}
			return holidaysTime;
		}
	}
}
