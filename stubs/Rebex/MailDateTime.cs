// Stand-in for Rebex.Mime.Headers.MailDateTime (Rebex is paid and not to be used): the Date header of a message.
using System;

namespace Rebex.Mime.Headers
{
    public class MailDateTime
    {
        private readonly DateTimeOffset value;

        internal MailDateTime(DateTimeOffset value)
        {
            this.value = value;
        }

        public DateTime LocalTime
        {
            get { return value.LocalDateTime; }
        }

        public override string ToString()
        {
            return value.ToString();
        }
    }
}
