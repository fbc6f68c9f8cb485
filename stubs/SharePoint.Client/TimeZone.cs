// Stand-in for Microsoft.SharePoint.Client (CSOM): the time zone of an in-memory web (UTC).
using System;

namespace Microsoft.SharePoint.Client
{
    public class TimeZone : ClientObject
    {
        internal TimeZone(ClientRuntimeContext context, Func<object> resolver) : base(context, resolver)
        {
        }

        public ClientResult<DateTime> LocalTimeToUTC(DateTime date)
        {
            return SameClockTime(date);
        }

        public ClientResult<DateTime> UTCToLocalTime(DateTime date)
        {
            return SameClockTime(date);
        }

        /// <summary>
        /// Unlike CSOM, which converts by the web's time zone, this keeps the clock time and only
        /// sets Kind to Unspecified.
        /// </summary>
        private ClientResult<DateTime> SameClockTime(DateTime date)
        {
            var result = new ClientResult<DateTime>();
            Context.AddQuery(() => result.Value = DateTime.SpecifyKind(date, DateTimeKind.Unspecified));
            return result;
        }
    }
}
