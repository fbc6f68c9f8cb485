using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace WelteNo.Common.Exchange
{
    /// <summary>
    /// The calendar of an Exchange mailbox: through EWS with a login and password (EWSClient), or through Office 365
    /// with a token (O365Client).
    /// </summary>
    public interface IClient
    {
        Task<string> CreateCalendarItem(string subject, string location, string message, DateTime StartTime, DateTime EndTime, bool AllDayEvent);

        Task UpdateCalendarItemAdvancedProperties(string ItemId, int Reminder, int _Importance, int ReqResponse, int AllowNewTimeProposal, IEnumerable<object> Categories);

        Task DeleteCalendarItem(string ItemId, int DeleteMode);

        Task CancelCalendarItem(string ItemId, string message);
    }
}
