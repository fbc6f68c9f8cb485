using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace WelteNo.Common.Exchange
{
    /// <summary>
    /// What the calendar actions do in a mailbox.
    /// </summary>
    public static class Operations
    {
        public static class Appointment
        {
            /// <summary>
            /// Creates the calendar item; its id.
            /// </summary>
            public static Task<string> Create(IClient destination, ExchangeAppointment appointment)
            {
                return destination.CreateCalendarItem(appointment.Subject, appointment.Location, appointment.Body, appointment.Start, appointment.End, appointment.IsAllDayEvent);
            }

            public static Task UpdateAppointment(IClient destination, string itemId, ExchangeAppointmentModel model)
            {
                var categories = (model.Categories ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Cast<object>();
                return destination.UpdateCalendarItemAdvancedProperties(itemId, model.Reminder, model.Importance, model.IsResponseRequested ? 1 : 0, model.AllowNewTimeProposal ? 1 : 0, categories);
            }

            /// <summary>
            /// Deletes the calendar item in the delete mode (EWS DeleteMode: 0 hard, 1 soft, 2 to Deleted Items), and
            /// sends its cancellations.
            /// </summary>
            public static Task Delete(IClient destination, string itemId, int deleteMode)
            {
                return destination.DeleteCalendarItem(itemId, deleteMode);
            }

            /// <summary>
            /// Cancels the meeting with the message (UTF-8 text) to its attendees.
            /// </summary>
            public static Task Cancel(IClient destination, string itemId, byte[] message)
            {
                return destination.CancelCalendarItem(itemId, Encoding.UTF8.GetString(message));
            }
        }
    }
}
