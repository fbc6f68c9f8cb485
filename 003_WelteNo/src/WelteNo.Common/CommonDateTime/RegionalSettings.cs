/*
 * Extends SharePoint client RegionalSettings with two helpers. The work-day test maps a date's
 * DayOfWeek to a WorkingDayFlag bit and checks it against the site's WorkDays bitmask. The time
 * conversion turns a UTC DateTime into site-local time with a server round trip through the SP
 * query wrapper, and leaves other values alone.
 */
using System;
using Microsoft.SharePoint.Client;
using FenmeBex.Activities.Common;

namespace WelteNo.Common.CommonDateTime
{
    using SharePoint = global::WelteNo.SharePoint;

    static class RegionalSettingsExtension
    {
        public static bool IsWorkDay(this RegionalSettings settings, DateTime day)
        {
            WorkingDayFlag weekDay;
            switch (day.DayOfWeek)
            {
                case DayOfWeek.Sunday:
                    weekDay = WorkingDayFlag.Sunday;
                    break;
                case DayOfWeek.Monday:
                    weekDay = WorkingDayFlag.Monday;
                    break;
                case DayOfWeek.Tuesday:
                    weekDay = WorkingDayFlag.Tuesday;
                    break;
                case DayOfWeek.Wednesday:
                    weekDay = WorkingDayFlag.Wednesday;
                    break;
                case DayOfWeek.Thursday:
                    weekDay = WorkingDayFlag.Thursday;
                    break;
                case DayOfWeek.Friday:
                    weekDay = WorkingDayFlag.Friday;
                    break;
                case DayOfWeek.Saturday:
                    weekDay = WorkingDayFlag.Saturday;
                    break;
                default:
                    weekDay = WorkingDayFlag.Friday;
                    break;
            }

            return TestWorkDay(settings, weekDay);
        }

        private static bool TestWorkDay(RegionalSettings regionalSettings, WorkingDayFlag day)
        {
            // The day counts as a work day only when its bit is set in the mask; e.g. a mask with
            // only Monday's bit set gives true for a Monday and false for a Sunday.
            return (regionalSettings.WorkDays & (short)day) == (short)day;
        }

        public static DateTime ToLocal(this RegionalSettings regionalSettings, SharePoint SP, DateTime dt)
        {
            // Local and Unspecified values are returned unchanged, with their Kind kept.
            if (dt.Kind == DateTimeKind.Utc)
            {
                var localTime = new ClientResult<DateTime>();
                // The UTCToLocalTime result is assigned inside the lambda passed to the query
                // wrapper, so localTime holds the server's answer only after that call returns.
                SP.NewQuery().ExecuteQuery(() => { localTime = regionalSettings.TimeZone.UTCToLocalTime(dt); });
                // The converted value is stamped Local, so a second ToLocal call on it returns it
                // unchanged instead of converting it again.
                return DateTime.SpecifyKind(localTime.Value, DateTimeKind.Local);
            }
            return dt;
        }
    }

}
