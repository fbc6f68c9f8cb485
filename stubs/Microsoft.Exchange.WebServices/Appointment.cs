// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data; Exchange is a server and no package is served):
// a calendar item (an appointment, or a meeting once it has attendees).
using System;

namespace Microsoft.Exchange.WebServices.Data
{
    public class Appointment : Item
    {
        public Appointment(ExchangeService service) : base(service, "IPM.Appointment")
        {
        }

        public string Location { get { return Get<string>("Location"); } set { Values["Location"] = value; } }
        public DateTime Start { get { return Get<DateTime>("Start"); } set { Values["Start"] = value; } }
        public DateTime End { get { return Get<DateTime>("End"); } set { Values["End"] = value; } }
        public bool IsAllDayEvent { get { return Get<bool>("IsAllDayEvent"); } set { Values["IsAllDayEvent"] = value; } }
        public bool IsResponseRequested { get { return Get<bool>("IsResponseRequested"); } set { Values["IsResponseRequested"] = value; } }
        public bool AllowNewTimeProposal { get { return Get<bool>("AllowNewTimeProposal"); } set { Values["AllowNewTimeProposal"] = value; } }
        public bool IsCancelled { get { return Get<bool>("IsCancelled"); } }
        public AttendeeCollection RequiredAttendees { get { return List<AttendeeCollection>("RequiredAttendees"); } }
        public AttendeeCollection OptionalAttendees { get { return List<AttendeeCollection>("OptionalAttendees"); } }

        public void Update(ConflictResolutionMode conflictResolutionMode, SendInvitationsOrCancellationsMode sendInvitationsOrCancellationsMode)
        {
            Update(conflictResolutionMode);
        }

        public void Delete(DeleteMode deleteMode, SendCancellationsMode sendCancellationsMode)
        {
            Delete(deleteMode);
        }

        /// <summary>
        /// Cancels the meeting: the organizer's item is marked cancelled and moved to Deleted Items.
        /// </summary>
        public void CancelMeeting(string cancellationMessageText)
        {
            Values["IsCancelled"] = true;
            Update(ConflictResolutionMode.AutoResolve);
            Delete(DeleteMode.MoveToDeletedItems);
        }
    }
}
