/*
 * Carries the data of a calendar item to create. The constructor fixes most values and stores them
 * as given, with no checks. Location and the all-day flag can be set afterwards.
 */
using System;
using System.Globalization;

namespace WelteNo.Common.Exchange
{
    /// <summary>
    /// A calendar item to create.
    /// </summary>
    public class ExchangeAppointment
    {
        public ExchangeAppointment(DateTime start, DateTime end, string subject, string body, string timeZoneId, byte[] content, CultureInfo culture)
        {
            Start = start;
            End = end;
            Subject = subject;
            Body = body;
            TimeZoneId = timeZoneId;
            Content = content;
            Culture = culture;
        }

        public DateTime Start { get; private set; }
        public DateTime End { get; private set; }
        public string Subject { get; private set; }
        public string Body { get; private set; }
        public string TimeZoneId { get; private set; }
        public byte[] Content { get; private set; }
        public CultureInfo Culture { get; private set; }
        /// <summary>
        /// These two stay null and false unless they are set after construction.
        /// </summary>
        public string Location { get; set; }
        public bool IsAllDayEvent { get; set; }
    }
}
