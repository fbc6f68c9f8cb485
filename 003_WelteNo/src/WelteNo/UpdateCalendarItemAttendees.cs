/*
 * Declares only the input and output contracts for updating an appointment's attendees: an item
 * id, required and optional attendees as JSON containers, an EWS URL and a culture.
 */
using FenmeBex.Activities.Common;
using WelteNo.Common.Exchange;
using Newtonsoft.Json.Linq;

namespace WelteNo
{
    public class UpdateCalendarItemAttendeesInput : WFActionInput
    {
        public string ItemId { get; set; }
        public JContainer Required { get; set; }
        public JContainer Optionals { get; set; }
        public string EwsUrl { get; set; }
        public string PreferredCulture { get; set; }
    }

    public class UpdateCalendarItemAttendeesOutput : WFActionOutput
    {
    }
}
