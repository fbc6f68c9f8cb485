/*
 * Wraps an Exchange Web Services connection for one mailbox and uses it to create, look up,
 * update, delete and cancel tasks and calendar appointments. The constructor builds a single
 * ExchangeService by locating the server through Autodiscover on the mailbox address, and every
 * later call goes through the public Service field. Each update, delete or cancel method first
 * resolves the item by its unique id through one of the two Find methods, changes fields on that
 * bound item, then commits with Update, Delete or CancelMeeting. For most fields, callers pass
 * DateTime.MinValue, an empty string or a null list to leave the field as it is, and they pass
 * enum values as plain integers.
 */
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace WelteNo.Common.Exchange
{
    public class ExchangeManager
    {
        /// <summary>
        /// Caches the connection that GetExchangeService builds; once the constructor has run,
        /// Service holds the same object.
        /// </summary>
        private ExchangeService _service;
        private string _taskCreatorEmailID;
        private string _password;
        public ExchangeService Service;

        /// <summary>
        /// Connects at once, because the Autodiscover lookup runs inside GetExchangeService, so a
        /// wrong address, a wrong password or a failed discovery surfaces here as the library's
        /// exception.
        /// </summary>
        public ExchangeManager(string taskCreatorEmailID, string password)
        {
            _taskCreatorEmailID = taskCreatorEmailID;
            _password = password;
            Service = GetExchangeService();
        }
        private ExchangeService GetExchangeService()
        {
            if (_service == null)
            {
                // ServerCertificateValidationCallback is a static, process-wide setting, so this
                // assignment governs every HTTPS request made through ServicePointManager in the
                // application, not only this service's requests.
                ServicePointManager.ServerCertificateValidationCallback =
                new System.Net.Security.RemoteCertificateValidationCallback(CertificateValidationCallBack);
                _service = new ExchangeService();
                _service.Credentials = new WebCredentials(_taskCreatorEmailID, _password);
                // Tracing is switched on with every trace flag, so the service writes its request
                // and response traffic to its trace output.
                _service.TraceEnabled = true;
                _service.TraceFlags = TraceFlags.All;
                // AutodiscoverUrl finds the EWS endpoint from the mailbox address and follows a
                // redirection only when RedirectionUrlValidationCallback returns true for it.
                _service.AutodiscoverUrl(_taskCreatorEmailID, RedirectionUrlValidationCallback);
            }

            return _service;
        }

        /// <summary>
        /// Accepts a server certificate only when the TLS stack reports no policy errors, so a name
        /// mismatch or an untrusted chain makes the connection fail.
        /// </summary>
        private static bool CertificateValidationCallBack(
   object sender,
   X509Certificate certificate,
   X509Chain chain,
   System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            // If the certificate is a valid, signed certificate, return true.
            if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
            {
                return true;
            }

            // In all other cases, return false.
            return false;
        }
        private static bool RedirectionUrlValidationCallback(string redirectionUrl)
        {
            // The default for the validation callback is to reject the URL.
            bool result = false;

            Uri redirectionUri = new Uri(redirectionUrl);

            // Validate the contents of the redirection URL. In this simple validation
            // callback, the redirection URL is considered valid if it is using HTTPS
            // to encrypt the authentication credentials. 
            if (redirectionUri.Scheme == "https")
            {
                result = true;
            }
            return result;
        }
        public Task FindTaskByTaskId(string TaskId)
        {
            // The folder's TotalCount becomes the view's page size, so a single FindItems page can
            // cover the whole folder. Because Id is the only property requested, a returned Task
            // carries just its id. Any exception yields null, and so does a result count other
            // than one, which means callers cannot tell a missing item from a failed lookup.
            try
            {
                //Bind to the Tasks folder
                ItemView iView = new ItemView(TasksFolder.Bind(Service, WellKnownFolderName.Tasks,
                    new PropertySet(FolderSchema.TotalCount)).TotalCount);
                iView.PropertySet = new PropertySet(ItemSchema.Id);
                SearchFilter.IsEqualTo findIfItemExists = new SearchFilter.IsEqualTo(ItemSchema.Id, TaskId);
                FindItemsResults<Item> itemResults = Service.FindItems(WellKnownFolderName.Tasks, findIfItemExists, iView);
                if (itemResults.Count() == 1)
                {
                    return (Task)itemResults.Items[0];
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// None of the exceptions raised here are caught, so a failed Save reaches the caller. The
        /// method returns the server-assigned UniqueId, which is the key that the Find and update
        /// methods take.
        /// </summary>
        public string CreateTask(string subject, string message, DateTime startDate, DateTime dueDate, int Priority)
        {
            Task task = new Task(Service);
            // new DateTime() equals DateTime.MinValue and serves as the "not supplied" marker, so
            // passing it for startDate or dueDate leaves that field unset.
            DateTime nullDate = new DateTime();
            if (!String.IsNullOrEmpty(subject))
                task.Subject = subject;
            if (!String.IsNullOrEmpty(message))
                task.Body = new MessageBody(BodyType.Text, message);

            if (startDate != nullDate)
                task.StartDate = startDate;
            if (dueDate != nullDate)
                task.DueDate = dueDate;
            // Priority is cast straight to Importance with no range check, so callers must pass
            // that enum's numeric values. Unlike the optional fields above, Importance is written
            // on every call.
            task.Importance = (Importance)Priority;
            task.Save(WellKnownFolderName.Tasks);

            return task.Id.UniqueId;
        }
        #region Update Existing Task & Properties

        /// <summary>
        /// There are two failure paths: a task that cannot be found raises an exception, while an
        /// error during the field changes or the save returns false.
        /// </summary>
        public bool UpdateTaskStatus(string TaskId, int Status, DateTime DateComplete, double PercentComplete)
        {
            Task task = FindTaskByTaskId(TaskId);
            DateTime nullDate = new DateTime();
            if (task == null)
            {
                throw new Exception("Task not found");
            }
            try
            {
                if (DateComplete != nullDate)
                    task.CompleteDate = DateComplete;
                // Status is cast directly to TaskStatus. PercentComplete is written on every call,
                // so a caller must pass the current value to keep it.
                task.Status = (TaskStatus)Status;
                task.PercentComplete = PercentComplete;
                // AutoResolve asks the server to settle any changes made since the item was bound,
                // rather than reject the update.
                task.Update(ConflictResolutionMode.AutoResolve);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool UpdateTaskReminder(string TaskId, int ReminderSet, int ReminderMin, DateTime ReminderDueBy)
        {
            Task task = FindTaskByTaskId(TaskId);
            DateTime nullDate = new DateTime();
            if (task == null)
            {
                throw new Exception("Task not found");
            }
            try
            {
                // Any nonzero ReminderSet, for example 2, turns the reminder on, and only 0 turns
                // it off. ReminderMinutesBeforeStart is written on every call.
                task.IsReminderSet = ReminderSet == 0 ? false : true;
                task.ReminderMinutesBeforeStart = (ReminderMin);
                if (ReminderDueBy != nullDate)
                    task.ReminderDueBy = (ReminderDueBy);
                task.Update(ConflictResolutionMode.AutoResolve);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool UpdateTaskAdvanced(string TaskId, int TotalWork, int ActualWork,
            string Mileage, string Billing, List<Object> Companies)
        {
            Task task = FindTaskByTaskId(TaskId);
            if (task == null)
            {
                throw new Exception("Task not found");
            }
            try
            {
                // TotalWork and ActualWork are overwritten on every call, while Mileage and
                // Billing skip empty input.
                task.TotalWork = TotalWork;
                task.ActualWork = ActualWork;
                if (!String.IsNullOrEmpty(Mileage))
                    task.Mileage = Mileage;
                if (!String.IsNullOrEmpty(Billing))
                    task.BillingInformation = Billing;
                // A null list leaves Companies untouched and an empty list clears them. The
                // foreach casts each element to string, so a non-string element throws before
                // Update runs, and the method returns false without sending anything.
                if (Companies != null)
                {
                    task.Companies.Clear();
                    foreach (string company in Companies)
                    {
                        task.Companies.Add(company);
                    }
                }
                task.Update(ConflictResolutionMode.AutoResolve);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Uses the same field rules as CreateTask but has no try/catch, so a failed Update reaches
        /// the caller instead of returning false.
        /// </summary>
        public bool UpdateTaskProperties(string TaskId, string subject, string message, DateTime startDate, DateTime dueDate, int Priority)
        {
            Task task = FindTaskByTaskId(TaskId);
            DateTime nullDate = new DateTime();
            if (task == null)
            {
                throw new Exception("Task not found");
            }
            if (task != null)
            {
                if (!String.IsNullOrEmpty(subject))
                    task.Subject = subject;
                if (!String.IsNullOrEmpty(message))
                    task.Body = new MessageBody(BodyType.Text, message);

                if (startDate != nullDate)
                    task.StartDate = startDate;
                if (dueDate != nullDate)
                    task.DueDate = dueDate;
                task.Importance = (Importance)Priority;
                task.Update(ConflictResolutionMode.AutoResolve);
                return true;
            }
            return false;
        }

        public bool DeleteTask(string TaskId, int Mode)
        {
            Task task = FindTaskByTaskId(TaskId);
            if (task == null)
            {
                throw new Exception("Task not found");
            }
            try
            {
                // Mode is cast to DeleteMode, so it must be one of that enum's numeric values.
                task.Delete((DeleteMode)Mode);
                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion
        /// <summary>
        /// Mirrors FindTaskByTaskId for the Calendar folder: the page size comes from the folder's
        /// TotalCount, the filter matches on the item id, and the result is null for zero or
        /// several matches or for any exception.
        /// </summary>
        public Appointment FindAppointmentById(string AppointmentId)
        {
            try
            {
                //Bind to the Calender folder
                ItemView iView = new ItemView(CalendarFolder.Bind(Service, WellKnownFolderName.Calendar,
                    new PropertySet(FolderSchema.TotalCount)).TotalCount);
                iView.PropertySet = new PropertySet(ItemSchema.Id);
                SearchFilter.IsEqualTo findIfItemExists = new SearchFilter.IsEqualTo(ItemSchema.Id, AppointmentId);
                FindItemsResults<Item> itemResults = Service.FindItems(WellKnownFolderName.Calendar, findIfItemExists, iView);
                if (itemResults.Count() == 1)
                {
                    return (Appointment)itemResults.Items[0];
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Exceptions from Save reach the caller. AllDayEvent follows the rule that 0 means false
        /// and any nonzero value means true, and it is written on every call.
        /// </summary>
        public string CreateCalendarItem(string subject, string location, string message, DateTime StartTime, DateTime EndTime, int AllDayEvent)
        {
            Appointment meeting = new Appointment(Service);
            DateTime nullDate = new DateTime();

            if (!String.IsNullOrEmpty(subject))
                meeting.Subject = subject;
            if (!String.IsNullOrEmpty(location))
                meeting.Location = location;
            if (!String.IsNullOrEmpty(message))
                meeting.Body = new MessageBody(BodyType.Text, message);
            if (StartTime != nullDate)
                meeting.Start = StartTime;
            if (EndTime != nullDate)
                meeting.End = EndTime;
            meeting.IsAllDayEvent = AllDayEvent == 0 ? false : true;
            meeting.Save(WellKnownFolderName.Calendar);

            return meeting.Id.UniqueId;
        }
        #region Update Calendar Item
        /// <summary>
        /// Unlike UpdateTaskProperties, this method catches update errors and reports them as
        /// false, while a missing item still throws.
        /// </summary>
        public bool UpdateCalendarItemProperties(string AppointmentId, string subject, string location, string message, DateTime StartTime, DateTime EndTime, int AllDayEvent)
        {
            Appointment meeting = FindAppointmentById(AppointmentId);
            if (meeting == null)
            {
                throw new Exception("Calendar Item not found");
            }
            DateTime nullDate = new DateTime();

            try
            {
                if (!String.IsNullOrEmpty(subject))
                    meeting.Subject = subject;
                if (!String.IsNullOrEmpty(location))
                    meeting.Location = location;
                if (!String.IsNullOrEmpty(message))
                    meeting.Body = new MessageBody(BodyType.Text, message);

                if (StartTime != nullDate)
                    meeting.Start = StartTime;
                if (EndTime != nullDate)
                    meeting.End = EndTime;
                meeting.IsAllDayEvent = AllDayEvent == 0 ? false : true;
                meeting.Update(ConflictResolutionMode.AutoResolve);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The reminder, importance, response and proposal flags are written on every call. A null
        /// Categories list keeps the existing categories, and an empty list removes them all.
        /// </summary>
        public bool UpdateCalendarItemAdvancedProperties(string AppointmentId, int Reminder, int ImportanceV, int ReqResponse, int AllowNewTimeProposal, List<Object> Categories)
        {
            Appointment meeting = FindAppointmentById(AppointmentId);
            if (meeting == null)
            {
                throw new Exception("Calendar Item not found");
            }
            try
            {
                meeting.ReminderMinutesBeforeStart = Reminder;
                meeting.Importance = (Importance)ImportanceV;
                meeting.IsResponseRequested = ReqResponse == 0 ? false : true;

                meeting.AllowNewTimeProposal = AllowNewTimeProposal == 0 ? false : true;

                if (Categories != null)
                {
                    meeting.Categories.Clear();
                    foreach (string category in Categories)
                    {
                        meeting.Categories.Add(category);
                    }
                }
                meeting.Update(ConflictResolutionMode.AutoResolve);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Each list is handled on its own: null keeps that attendee list, and any other list
        /// replaces it wholesale. For example, Required = [a, b] with Optional = null sets the
        /// required attendees to exactly a and b and keeps the optional ones. Each element must be
        /// a string holding an address.
        /// </summary>
        public bool UpdateCalendarItemAttendees(string AppointmentId, List<Object> Required, List<Object> Optional)
        {
            Appointment meeting = FindAppointmentById(AppointmentId);
            if (meeting == null)
            {
                throw new Exception("Calendar Item not found");
            }
            try
            {
                if (Required != null)
                {
                    meeting.RequiredAttendees.Clear();
                    foreach (string requiredAttendee in Required)
                    {
                        meeting.RequiredAttendees.Add(requiredAttendee);
                    }
                }
                if (Optional != null)
                {
                    meeting.OptionalAttendees.Clear();
                    foreach (string optional in Optional)
                    {
                        meeting.OptionalAttendees.Add(optional);
                    }
                }

                meeting.Update(ConflictResolutionMode.AutoResolve);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool DeleteCalendarItem(string AppointmentId, int DelMode)
        {
            Appointment meeting = FindAppointmentById(AppointmentId);
            if (meeting == null)
            {
                throw new Exception("Calendar Item not found");
            }
            try
            {
                // DelMode is cast to DeleteMode with no range check.
                meeting.Delete((DeleteMode)DelMode);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool CancelCalendarItem(string AppointmentId, string message)
        {
            Appointment meeting = FindAppointmentById(AppointmentId);
            if (meeting == null)
            {
                throw new Exception("Calendar Item not found");
            }
            try
            {
                // CancelMeeting cancels the meeting with message as the text of the cancellation.
                // A missing item throws, while a failed cancel returns false.
                meeting.CancelMeeting(message);
                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion
    }
}
