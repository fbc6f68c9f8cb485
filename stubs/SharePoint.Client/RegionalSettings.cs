// Stand-in for Microsoft.SharePoint.Client (CSOM): the regional settings of an in-memory web (en-US, UTC, Monday
// to Friday 8:00-17:00 unless changed).
using System;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client
{
    public class RegionalSettings : ClientObject
    {
        internal RegionalSettings(ClientRuntimeContext context, Func<object> resolver) : base(context, resolver)
        {
        }

        private WebNode Node
        {
            get { return NodeAs<WebNode>(); }
        }

        public short WorkDays { get { return Node.WorkDays; } }
        public short WorkDayStartHour { get { return Node.WorkDayStartHour; } }
        public short WorkDayEndHour { get { return Node.WorkDayEndHour; } }
        public uint LocaleId { get { return Node.LocaleId; } }

        public TimeZone TimeZone
        {
            get { return new TimeZone(Context, () => Node); }
        }
    }
}
