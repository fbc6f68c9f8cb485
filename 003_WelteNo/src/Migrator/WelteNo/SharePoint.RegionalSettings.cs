using System;
using System.Globalization;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;

namespace WelteNo
{
    /// <summary>
    /// The site's regional settings for the date actions.
    /// </summary>
    public partial class SharePoint
    {
        /// <summary>
        /// The date and time patterns of the site's locale.
        /// </summary>
        public Task<DateTimeInfo> GetDateTimeInfo()
        {
            var format = GetCultureInfo().DateTimeFormat;
            return Task.FromResult(new DateTimeInfo { ShortDatePattern = format.ShortDatePattern, Format = format.ShortTimePattern });
        }

        /// <summary>
        /// Minutes to add to the site's local time to get UTC (the time zone bias).
        /// </summary>
        public async Task<int> GetCurrentUserTimeZoneShift()
        {
            var now = new DateTime(DateTime.UtcNow.Ticks, DateTimeKind.Unspecified);
            ClientResult<DateTime> local = null;
            await NewQuery().ExecuteQueryAsync(() => local = cnt.Web.RegionalSettings.TimeZone.UTCToLocalTime(now), "Could not read the site's time zone.");
            return (int)Math.Round((now - local.Value).TotalMinutes);
        }
    }
}
