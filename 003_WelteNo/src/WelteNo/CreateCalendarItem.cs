/*
 * Creates an Exchange appointment from workflow input and returns its id. The constructor copies
 * the input values. ActionBody checks the optional EWS URL and resolves the Exchange destination
 * from it and the stored credentials. It then picks a culture from PreferredCulture and builds an
 * ExchangeAppointment in the local time zone of the machine running the action. Finally it awaits
 * the create operation, whose returned id becomes CalendarId.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using WelteNo.Common.Culture;
using WelteNo.Common.Exchange;

namespace WelteNo
{
    public class CreateCalendarItemInput : WFActionInput
    {
        public string Subject { get; set; }
        public string Location { get; set; }
        public string Message { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        /// <summary>
        /// This is an integer flag. Only the value 1 makes the appointment all-day; any other
        /// value, such as 0 or 2, leaves it a timed event.
        /// </summary>
        public int AllDayEvent { get; set; }
        public string EwsUrl { get; set; }
        public string PreferredCulture { get; set; }
    }

    public class CreateCalendarItemOutput : WFActionOutput
    {
        public string CalendarId { get; set; }
    }

    [WFAction(ID = "{2FA9EEF9-18BB-497B-B2F8-A9C888D10687}")]
    public class CreateCalendarItem : DirectActionWF<CreateCalendarItemInput, CreateCalendarItemOutput>
    {
        public string Subject { get; set; }
        public string Location { get; set; }
        public string Message { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public int AllDayEvent { get; set; }
        public string EwsUrl { get; set; }
        public string PreferredCulture { get; set; }

        [WFStoreProperty]
        public string LoginPassExchange { get; set; }
        [WFStoreProperty]
        public string TokenExchange { get; set; }

        public CreateCalendarItem(CreateCalendarItemInput input)
            : base(input)
        {
            Subject = input.Subject;
            Location = input.Location;
            Message = input.Message;
            StartTime = input.StartTime;
            EndTime = input.EndTime;
            AllDayEvent = input.AllDayEvent;
            EwsUrl = input.EwsUrl;
            PreferredCulture = input.PreferredCulture;
        }

        #region Protected members

        /// <summary>
        /// Unlike the cancel and delete actions, no field is required here. Only a non-blank EwsUrl
        /// is checked, and it must parse as a Uri.
        /// </summary>
        public void ValidateArguments()
        {
            if (!string.IsNullOrWhiteSpace(EwsUrl))
            {
                try
                {
                    var ewsUri = new Uri(EwsUrl);
                }
                catch (FormatException ex)
                {
                    throw new ParameterException("The specified EwsUrl has invalid format. " + ex.Message);
                }
            }
        }

        protected override async Task<CreateCalendarItemOutput> ActionBody()
        {
            ValidateArguments();
            var exchangeDestination = ExchangeDestinationHelper.GetExchangeDestination(this, EwsUrl, LoginPassExchange, TokenExchange);
            var exchangeService = ExchangeServiceHelper.GetExchangeService(exchangeDestination);
            var culture = CultureHelper.GetCultureInfo(PreferredCulture);
            // A null Message becomes an empty string, so both the text body and the byte copy
            // below are built from a non-null value.
            var bodyOfAppointment = Message ?? "";
            // The body is passed twice: once as text and once as ASCII bytes. Encoding.ASCII
            // replaces each non-ASCII character in the byte copy with '?'. StartTime and EndTime
            // go in as given, interpreted with the local time zone id.
            ExchangeAppointment appointment = new ExchangeAppointment(StartTime, EndTime, Subject, bodyOfAppointment, TimeZoneInfo.Local.Id, Encoding.ASCII.GetBytes(bodyOfAppointment), culture)
            {
                Location = Location,
                IsAllDayEvent = AllDayEvent == 1
            };

            // The id returned by the create operation is the only output besides the success flag.
            string appointmentID = await Operations.Appointment.Create(exchangeDestination, appointment);
            return new CreateCalendarItemOutput() { Succeded = true, CalendarId = appointmentID };
        }

        #endregion
    }
}
