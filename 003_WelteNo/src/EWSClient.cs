/*
 * Wraps an Exchange Web Services connection for one mailbox and maps flat activity arguments onto
 * task and calendar operations in the mailbox's default Tasks and Calendar folders. The
 * constructor builds the ExchangeService from a given EWS URL or through autodiscover, and adds
 * the mailbox's hosts to a static set that the process-wide certificate callback reads. Each
 * update, delete and cancel first resolves the item by unique id through FindTaskByTaskId or
 * FindAppointmentById and then acts on that item. Updates leave a property alone when its string
 * is empty or its date is the default DateTime, and save with automatic conflict resolution. The
 * Retrieve methods filter by subject and dates and return numbered DynamicValue entries.
 */
namespace WelteNo.Common.Exchange
{
    using FenmeBex.Activities.Common;
    using Microsoft.Exchange.WebServices.Autodiscover;
    using Microsoft.Exchange.WebServices.Data;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading.Tasks;
    using Task = System.Threading.Tasks.Task;

    /// <summary>
    /// One instance holds one authenticated ExchangeService. The instance methods all go through
    /// Service, while ExchangeHosts and the certificate callback are shared by all instances.
    /// </summary>
    public class EWSClient : IClient, ICanWriteToLog
    {
        /// <summary>
        /// Set once by the constructor. Every folder bind, search, save, update and delete below
        /// runs against it, so its credentials, URL and culture apply to all of them.
        /// </summary>
        public ExchangeService Service { get; private set; }

        /// <summary>
        /// The mail domains and EWS hosts of the clients made; only their connections may take a self-signed certificate.
        /// </summary>
        private static readonly ConcurrentDictionary<string, bool> ExchangeHosts = new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        public EWSClient(string mail, string password, string ewsUrl, string preferredCulture)
        {
            // Registers the text after the first '@' as a host. With no '@', IndexOf returns -1
            // and the whole string is registered, and a null mail throws here before anything else
            // is set up. Entries are never removed, so the set grows with every client made in the
            // process.
            ExchangeHosts[mail.Substring(mail.IndexOf('@') + 1)] = true;
            if (!string.IsNullOrWhiteSpace(ewsUrl))
            {
                // The host of an explicit EWS URL is registered too, so a server reached under a
                // name outside the mail domain can still pass the self-signed check. new Uri
                // throws on a malformed URL.
                ExchangeHosts[new Uri(ewsUrl).Host] = true;
            }
            // This static property is process-wide, so the callback applies to every
            // HttpWebRequest-based HTTPS connection in the process, not only this client's. It is
            // assigned before AutodiscoverUrl because autodiscover already opens HTTPS
            // connections.
            ServicePointManager.ServerCertificateValidationCallback = CertificateValidationCallBack;
            var esvc = new ExchangeService();
            esvc.Credentials = new WebCredentials(mail, password);
            if (!string.IsNullOrWhiteSpace(preferredCulture))
            {
                // CultureInfo throws on an unknown culture name, and a blank value leaves the
                // service's default culture.
                esvc.PreferredCulture = new CultureInfo(preferredCulture);
            }
            // With TraceFlags.All, the library traces every kind of request and response message
            // the service exchanges.
            esvc.TraceEnabled = true;
            esvc.TraceFlags = TraceFlags.All;

            // A blank URL selects autodiscover, which uses the credentials already assigned above
            // to find the EWS endpoint for the mail address. Every redirection it meets is passed
            // to RedirectionUrlValidationCallback.
            if (string.IsNullOrWhiteSpace(ewsUrl))
            {
                OnWriteToServerLog("Using autodiscover to get ews url.");
                esvc.AutodiscoverUrl(mail, RedirectionUrlValidationCallback);
            }
            else
            {
                OnWriteToServerLog("Ews url was specified by user.");
                esvc.Url = new Uri(ewsUrl);
            }
            // Service is assigned only after the URL is resolved, so an autodiscover failure
            // throws out of the constructor and no client is created.
            Service = esvc;
        }

        /// <summary>
        /// Decides the certificate check for HTTPS connections. A certificate with no policy errors
        /// is accepted for any host. Otherwise the request's host must match a registered Exchange
        /// host, and the only chain fault allowed is an untrusted root on a self-signed
        /// certificate. When chain errors are not among the reported errors, the certificate is
        /// refused.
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

            // Any other host (an Exchange server is the mail domain, one of its subdomains or the EWS URL's host) is refused.
            var request = sender as HttpWebRequest;
            // A host matches when it equals a registered entry or ends with '.' plus that entry,
            // ignoring case. With "d.x" registered, "ews.d.x" and "D.X" match, while "xd.x" does
            // not, because the suffix check needs the leading dot. Senders that are not an
            // HttpWebRequest are refused.
            if (request == null || !ExchangeHosts.Keys.Any(host => request.RequestUri.Host.Equals(host, StringComparison.OrdinalIgnoreCase) || request.RequestUri.Host.EndsWith("." + host, StringComparison.OrdinalIgnoreCase)))
            {
                return false;
            }

            // If there are errors in the certificate chain, look at each error to determine the cause.
            if ((sslPolicyErrors & System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors) != 0)
            {
                if (chain != null && chain.ChainStatus != null)
                {
                    foreach (var status in chain.ChainStatus)
                    {
                        // A self-signed certificate is recognised by equal Subject and Issuer
                        // strings, and for it an UntrustedRoot status is skipped. Every other
                        // status must be NoError, or the method refuses at once.
                        if ((certificate.Subject == certificate.Issuer) && (status.Status == X509ChainStatusFlags.UntrustedRoot))
                        {
                            // Self-signed certificates with an untrusted root are valid. 
                            continue;
                        }
                        else
                        {
                            if (status.Status != X509ChainStatusFlags.NoError)
                            {
                                // If there are any other errors in the certificate chain, the certificate is invalid,
                                // so the method returns false.
                                return false;
                            }
                        }
                    }
                }

                // When processing reaches this line, the only errors in the certificate chain are 
                // untrusted root errors for self-signed certificates. These certificates are valid
                // for default Exchange server installations, so return true.
                return true;
            }
            else
            {
                // In all other cases, return false.
                return false;
            }
        }

        /// <summary>
        /// The default for the validation callback is to reject the URL.
        /// </summary>
        /// <param name="redirectionUrl">The redirection URL.</param>
        /// <returns>True, if the URL is a safe one; otherwise, false.</returns>
        static bool RedirectionUrlValidationCallback(string redirectionUrl)
        {
            // Validate the contents of the redirection URL. In this simple validation
            // callback, the redirection URL is considered valid if it is using HTTPS
            // to encrypt the authentication credentials. 
            bool result = false;
            var redirectionUri = new Uri(redirectionUrl);
            // Validate the redirection URL.
            if (redirectionUri.Scheme == "https")
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Get All Tasks
        /// </summary>
        public Microsoft.Exchange.WebServices.Data.FindItemsResults<Item> GetAllTasks()
        {
            // Binding with only TotalCount fetches the folder's item count in one call, which is
            // used below to size the view.
            var tasksFolder = TasksFolder.Bind(Service, WellKnownFolderName.Tasks, new PropertySet(FolderSchema.TotalCount));
            
            // The page size is the folder count but never below 50. With 12 tasks it is 50 and
            // with 120 it is 120, so one FindItems call covers the whole folder as counted at bind
            // time.
            var vw = new ItemView( tasksFolder.TotalCount> 50 ? tasksFolder.TotalCount: 50);
            
            // FindItems alone does not return every first-class property, such as the body, so
            // LoadPropertiesForItems fills them in for all found items in one batched call.
            var taskItems = Service.FindItems(WellKnownFolderName.Tasks, vw);
            Service.LoadPropertiesForItems(taskItems, PropertySet.FirstClassProperties);
            // An empty folder yields null rather than an empty result, so callers must check for
            // null.
            if (taskItems != null && taskItems.Count() > 0)
            {
                return taskItems;
            }

            return null;
        }

        /// <summary>
        /// Find Task By Task Id
        /// </summary>
        public Microsoft.Exchange.WebServices.Data.Task FindTaskByTaskId(string TaskId)
        {
            // Find by id.
            try
            {
                // Errors in binding or searching are caught below, so a bad id, a connection fault
                // or a missing item all come back as null. The update methods turn that null into
                // "Task not found".
                var tasksFolder = TasksFolder.Bind(Service, WellKnownFolderName.Tasks, new PropertySet(FolderSchema.TotalCount));
                // The view is sized to the whole folder so that the id filter is applied to every
                // item in one call.
                var vw = new ItemView(tasksFolder.TotalCount);
                // Only the id is requested, so the returned Task carries no other loaded
                // properties. The update methods just set properties on it, and Update sends those
                // tracked changes.
                vw.PropertySet = new PropertySet(BasePropertySet.IdOnly, new PropertyDefinitionBase[] { ItemSchema.Id });
                var filter = new SearchFilter.IsEqualTo(ItemSchema.Id, TaskId);
                var results = Service.FindItems(WellKnownFolderName.Tasks, filter, vw);
                // Exactly one match is required. Zero or several matches return null, the same as
                // a failure.
                if (results.Count() == 1)
                {
                    return (Microsoft.Exchange.WebServices.Data.Task)results.Items[0];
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
        /// Create Task
        /// </summary>
        public async Task<string> CreateTask(string subject, string message, DateTime startDate, DateTime dueDate, int Priority)
        {
            // Binding the new Task to Service lets Save create it in that mailbox.
            var task = new Microsoft.Exchange.WebServices.Data.Task(Service);
            // default(DateTime) marks a date as not supplied, so a start or due date equal to
            // DateTime.MinValue is skipped instead of written.
            DateTime nullDate = new DateTime();
            if (!string.IsNullOrEmpty(subject))
            {
                task.Subject = subject;
            }
            if (!string.IsNullOrEmpty(message))
            {
                task.Body = new MessageBody(BodyType.Text, message);
            }
            if (startDate != nullDate)
            {
                task.StartDate = startDate;
            }
            if (dueDate != nullDate)
            {
                task.DueDate = dueDate;
            }
            // Priority is cast unchecked to Importance, so callers pass the enum's numeric value.
            task.Importance = (Importance)Priority;
            task.Save(Microsoft.Exchange.WebServices.Data.WellKnownFolderName.Tasks);

            // Save fills in the server-assigned id, whose UniqueId is the key later passed to
            // FindTaskByTaskId. The method holds no await, so it runs synchronously and returns an
            // already completed task, and exceptions surface through that task.
            return task.Id.UniqueId;
        }

        /// <summary>
        /// Update Task Status
        /// </summary>
        public async Task UpdateTaskStatus(string TaskId, int Status, DateTime DateComplete, Double PercentComplete)
        {
            // A null from the lookup covers not found, duplicates and lookup errors alike, and all
            // of them become the same "Task not found" exception.
            var task = FindTaskByTaskId(TaskId);
            DateTime nullDate = new DateTime();
           
            if (task == null)
            {
                throw new Exception("Task not found");
            }
            if (DateComplete != nullDate)
            {
                task.CompleteDate = DateComplete;
            }
            // Status and PercentComplete are written on every call, and only the completion date
            // is optional. Status is an unchecked cast to the EWS TaskStatus values.
            task.Status = (Microsoft.Exchange.WebServices.Data.TaskStatus)Status;
            task.PercentComplete = PercentComplete;
            // AutoResolve lets the server settle conflicting edits instead of failing, and only
            // the properties set above are sent.
            task.Update(Microsoft.Exchange.WebServices.Data.ConflictResolutionMode.AutoResolve);
        }

        /// <summary>
        /// Update Task Reminder
        /// </summary>
        public async Task UpdateTaskReminder(string TaskId, int ReminderSet, int ReminderMin, DateTime ReminderDueBy)
        {
            var task = FindTaskByTaskId(TaskId);
            DateTime nullDate = new DateTime();
            
            if (task == null)
            {
                throw new Exception("Task not found");
            }
            
            // Zero clears the reminder and any other value sets it, so 2 and -1 both mean on. The
            // minutes value is written on every call, while a default ReminderDueBy keeps the
            // existing due time.
            task.IsReminderSet = (ReminderSet == 0) ? false : true;
            task.ReminderMinutesBeforeStart = ReminderMin;
            if (ReminderDueBy != nullDate)
            {
                task.ReminderDueBy = ReminderDueBy;
            }
            task.Update(Microsoft.Exchange.WebServices.Data.ConflictResolutionMode.AutoResolve);
        }

        /// <summary>
        /// Update Task Advanced
        /// </summary>
        public async Task UpdateTaskAdvanced(string TaskId, int TotalWork, int ActualWork, string Mileage, string Billing, List<object> Companies)
        {
            var task = FindTaskByTaskId(TaskId);
            if (task == null)
            {
                throw new Exception("Task not found");
            }
            // The work values are written on every call, while an empty Mileage or Billing keeps
            // the stored value.
            task.TotalWork = TotalWork;
            task.ActualWork = ActualWork;
            if (!string.IsNullOrEmpty(Mileage))
            {
                task.Mileage = Mileage;
            }
            if (!string.IsNullOrEmpty(Billing))
            {
                task.BillingInformation = Billing;
            }
            // A null list keeps the current companies and an empty list clears them. Each entry
            // must be a string, or the cast throws InvalidCastException before Update is reached,
            // so nothing is saved.
            if (Companies != null)
            {
                task.Companies.Clear();
                foreach (object company in Companies) { task.Companies.Add((string)company); }
            }
            task.Update(Microsoft.Exchange.WebServices.Data.ConflictResolutionMode.AutoResolve);
        }

        /// <summary>
        /// Update Task Properties
        /// </summary>
        public async Task UpdateTaskProperties(string TaskId, string subject, string message, DateTime startDate, DateTime dueDate, int Priority)
        {
            // Applies CreateTask's property handling to an existing task and saves it with Update
            // instead of Save. Importance is overwritten from Priority on every call.
            var task = FindTaskByTaskId(TaskId);
            DateTime nullDate = new DateTime();
            if (task == null)
            {
                throw new Exception("Task not found");
            }
            if (task != null)
            {
                if (!string.IsNullOrEmpty(subject))
                {
                    task.Subject = subject;
                }
                if (!string.IsNullOrEmpty(message))
                {
                    task.Body = new MessageBody(BodyType.Text, message);
                }
                if (startDate != nullDate)
                {
                    task.StartDate = startDate;
                }
                if (dueDate != nullDate)
                {
                    task.DueDate = dueDate;
                }
                task.Importance = (Importance)Priority;
                task.Update(Microsoft.Exchange.WebServices.Data.ConflictResolutionMode.AutoResolve);
            }
        }

        /// <summary>
        /// Delete Task
        /// </summary>
        public async Task DeleteTask(string TaskId, int Mode)
        {
            // DeleteMode comes unchecked from the int, so the caller picks among the enum's
            // numeric values.
            var task = FindTaskByTaskId(TaskId);
            if (task == null)
            {
                throw new Exception("Task not found");
            }
            task.Delete((Microsoft.Exchange.WebServices.Data.DeleteMode)Mode);
        }

        /// <summary>
        /// Retrieve Task
        /// </summary>
        public Microsoft.Activities.DynamicValue RetrieveTask(string Subject, DateTime TaskDate, Int32 MaxCnt, Boolean IgnorSubject)
        {
            // The folder count is bound to size a single view, and Math.Max keeps the page size at
            // least 1 for an empty folder.
            var tasksFolder = TasksFolder.Bind(Service, WellKnownFolderName.Tasks, new PropertySet(BasePropertySet.FirstClassProperties, new PropertyDefinitionBase[] { FolderSchema.TotalCount }));
            var vw = new ItemView(Math.Max(tasksFolder.TotalCount, 1));
            
            vw.PropertySet = new PropertySet(BasePropertySet.FirstClassProperties, new PropertyDefinitionBase[] { ItemSchema.Subject, TaskSchema.StartDate});
            // The filters are combined with And. With a subject, an item needs an exact subject
            // match and a start date on or after TaskDate, and with IgnorSubject only the date
            // test applies.
            SearchFilter.SearchFilterCollection filters = new SearchFilter.SearchFilterCollection(LogicalOperator.And);
            if (!IgnorSubject)
            {
                filters.Add(new SearchFilter.IsEqualTo(ItemSchema.Subject, Subject));
                filters.Add(new SearchFilter.IsGreaterThanOrEqualTo(TaskSchema.StartDate, TaskDate));
            }
            else
            {
                filters.Add(new SearchFilter.IsGreaterThanOrEqualTo(TaskSchema.StartDate, TaskDate));
            }
            // The search brings back only first-class properties plus subject and start date, and
            // the body and reminder fields are loaded per item below.
            var taskItems = Service.FindItems(WellKnownFolderName.Tasks, filters, vw);            
            Microsoft.Activities.DynamicValue lst_dv = new Microsoft.Activities.DynamicValue();
            Microsoft.Activities.DynamicValue dv = new Microsoft.Activities.DynamicValue();
            int i = 0;
            foreach (Microsoft.Exchange.WebServices.Data.Task task in taskItems)
            {
                // MaxCnt caps the entries: 0 returns none and 3 stops after three. A negative
                // value never equals i, so every match is returned.
                if (i == MaxCnt)
                {
                    break;
                }

                dv = new Microsoft.Activities.DynamicValue();
                PropertySet Ps = new PropertySet(BasePropertySet.FirstClassProperties, new PropertyDefinitionBase[] { ItemSchema.Body, ItemSchema.IsReminderSet, ItemSchema.ReminderMinutesBeforeStart, ItemSchema.ReminderDueBy });
                
                // Load issues a separate server call for each kept task, so the cost grows with
                // the number of items kept.
                task.Load(Ps);
                dv.Add("TaskId", task.Id.UniqueId);
                dv.Add("Subject", task.Subject);

                Common.Strings.HtmlToText htt = new Common.Strings.HtmlToText();
                // The HTML body is turned into text and then CRLF pairs are removed, so lines run
                // together, while a lone LF stays.
                var convRes = htt.ConvertHtml(task.Body.Text);
                convRes = convRes.Replace("\r\n", "");
                dv.Add("MessageBody", convRes);
                // Nullable dates and work values are cast so that both branches of the conditional
                // share a type, and unset values are stored as null.
                dv.Add("StartDate", task.StartDate.HasValue ? (Microsoft.Activities.DynamicValue)task.StartDate.Value : null);
                dv.Add("DueDate", task.DueDate.HasValue ? (Microsoft.Activities.DynamicValue)task.DueDate.Value : null);
                dv.Add("DateComplete", task.CompleteDate.HasValue ? (Microsoft.Activities.DynamicValue)task.CompleteDate.Value : null);
                dv.Add("Status", task.Status.ToString());
                dv.Add("Priority", task.Importance.ToString());
                dv.Add("PerComplete", task.PercentComplete);
                dv.Add("Owner", task.Owner);
                dv.Add("TotalWork", task.TotalWork.HasValue ? (Microsoft.Activities.DynamicValue)task.TotalWork.Value : null);
                dv.Add("ActualWork", task.ActualWork.HasValue ? (Microsoft.Activities.DynamicValue)task.ActualWork.Value : null);
                dv.Add("Mileage", task.Mileage);
                dv.Add("Billing", task.BillingInformation);
                // Entries are keyed "0", "1" and so on in search order, and the final "Count" key
                // holds how many were added. For example, 3 matches with MaxCnt 2 give the keys
                // "0" and "1" and a Count of 2.
                lst_dv.Add(i.ToString(), dv);
                i += 1;
            }
            lst_dv.Add("Count",i);
            return lst_dv;
        }

        /// <summary>
        /// Find Appointment By Id
        /// </summary>
        public Appointment FindAppointmentById(string AppointmentId)
        {
            try
            {
                OnWriteToServerLog("Looking for appointment by id.");
                // Mirrors FindTaskByTaskId but searches the Calendar folder, and it throws instead
                // of returning null.
                CalendarFolder calendarFolder = CalendarFolder.Bind(Service, WellKnownFolderName.Calendar, new PropertySet(FolderSchema.TotalCount));
                // Math.Max keeps the page size at least 1 even for an empty calendar.
                var vw = new ItemView(Math.Max(calendarFolder.TotalCount, 1));
                vw.PropertySet = new PropertySet(BasePropertySet.IdOnly, new PropertyDefinitionBase[] { ItemSchema.Id });
                SearchFilter.IsEqualTo filter = new SearchFilter.IsEqualTo(ItemSchema.Id, AppointmentId);
                var results = Service.FindItems(WellKnownFolderName.Calendar, filter, vw);
                if (results.Count() == 1)
                {
                    return (Appointment)results.Items[0];
                }
                else
                {
                    // No match raises HweItemNotFoundException, so callers get that error instead
                    // of a null.
                    if (results.Count() == 0)
                    {
                        throw new HweItemNotFoundException("Appointment with the specified id was not found in the calendar.");
                    }
                    else
                    {
                        // Several matches are reported through WriteToLog and the first is used.
                        // For example, 2 matches log "There are 2 items…" and return Items[0].
                        OnWriteToLog(string.Format("There are {0} items with the specified id. The first one will be used.", results.Count()));
                        return (Appointment)results.Items[0];
                    }
                }
            }
            catch (Exception)
            {
                // The bare throw rethrows, so the original exception and its stack trace reach the
                // caller unchanged.
                throw;
            }
        }

        /// <summary>
        /// Create Calendar Item
        /// </summary>
        public async Task<string> CreateCalendarItem(string subject, string location, string message, DateTime StartTime, DateTime EndTime, bool AllDayEvent)
        {
            // Unlike the task methods, this skips whitespace-only strings as well as empty ones.
            var appointment = new Appointment(Service);
            DateTime nullDate = new DateTime();
            if (!string.IsNullOrWhiteSpace(subject))
            {
                appointment.Subject = subject;
            }
            if (!string.IsNullOrWhiteSpace(location))
            {
                appointment.Location = location;
            }

            if (!string.IsNullOrWhiteSpace(message))
            {
                appointment.Body = new MessageBody(BodyType.Text, message);
            }
            if (StartTime != nullDate)
            {
                appointment.Start = StartTime;
            }
            if (EndTime != nullDate)
            {
                appointment.End = EndTime;
            }

            // Unlike the dates, the all-day flag is written on every call.
            appointment.IsAllDayEvent = AllDayEvent;
            appointment.Save(Microsoft.Exchange.WebServices.Data.WellKnownFolderName.Calendar);

            // Returns the server-assigned UniqueId for later use with FindAppointmentById. No
            // await occurs, so the work runs synchronously.
            return appointment.Id.UniqueId;
        }

        /// <summary>
        /// Update Calendar Item Properties
        /// </summary>
        public async Task UpdateCalendarItemProperties(string ItemId, string subject, string location, string message, DateTime StartTime, DateTime EndTime, bool AllDayEvent)
        {
            // FindAppointmentById throws when the id is unknown. Only empty strings are skipped
            // here, so a whitespace-only subject is written.
            var item = FindAppointmentById(ItemId);
            DateTime nullDate = new DateTime();
            if (!string.IsNullOrEmpty(subject))
            {
                item.Subject = subject;
            }
            if (!string.IsNullOrEmpty(location))
            {
                item.Location = location;
            }
            if (!string.IsNullOrEmpty(message))
            {
                item.Body = new MessageBody(BodyType.Text, message);
            }
            if (StartTime != nullDate)
            {
                item.Start = StartTime;
            }
            if (EndTime != nullDate)
            {
                item.End = EndTime;
            }
            item.IsAllDayEvent = AllDayEvent;
            // SendToAllAndSaveCopy sends updates to all attendees and keeps a copy in Sent Items,
            // so any property change made here can notify attendees.
            item.Update(Microsoft.Exchange.WebServices.Data.ConflictResolutionMode.AutoResolve, Microsoft.Exchange.WebServices.Data.SendInvitationsOrCancellationsMode.SendToAllAndSaveCopy);
        }
      
        /// <summary>
        /// Update Calendar Item Attendees
        /// </summary>
        public async Task UpdateCalendarItemAttendees(string ItemId, IEnumerable<object> Required, IEnumerable<object> Optional)
        {
            // An unknown id ends in HweItemNotFoundException from the lookup, before the null
            // check below.
            var item = FindAppointmentById(ItemId);
            if (item == null)
            {
                throw new Exception("Calendar Item not found");
            }
            if (Required != null)
            {
                // A null list keeps the current attendees, while a non-null list replaces them
                // wholly, and an empty list removes all of them. Each entry must be a string
                // address, or the foreach cast throws before Update.
                item.RequiredAttendees.Clear();
                foreach (string attendee in Required) { item.RequiredAttendees.Add(attendee); }
            }
            if (Optional != null)
            {
                item.OptionalAttendees.Clear();
                foreach (string attendee in Optional) { item.OptionalAttendees.Add(attendee); }
            }
            item.Update(Microsoft.Exchange.WebServices.Data.ConflictResolutionMode.AutoResolve, Microsoft.Exchange.WebServices.Data.SendInvitationsOrCancellationsMode.SendToAllAndSaveCopy);
        }

        /// <summary>
        /// Update Calendar Item Advanced Properties
        /// </summary>
        public async Task UpdateCalendarItemAdvancedProperties(string ItemId, int Reminder, int _Importance, int ReqResponse, int AllowNewTimeProposal, IEnumerable<object> Categories)
        {
            var item = FindAppointmentById(ItemId);
            if (item == null)
            {
                throw new Exception("Calendar Item not found");
            }
            // Reminder minutes and importance are written on every call, and the two int flags map
            // 0 to false and any other value to true.
            item.ReminderMinutesBeforeStart = Reminder;
            item.Importance = (Importance)_Importance;
            item.IsResponseRequested = (ReqResponse == 0) ? false : true;
            item.AllowNewTimeProposal = (AllowNewTimeProposal == 0) ? false : true;
            if (Categories != null)
            {
                item.Categories.Clear();
                // Categories follow the same replace rule as attendees: null keeps them, an empty
                // list clears them and non-string entries throw.
                foreach (string category in Categories) { item.Categories.Add(category); }
            }
            item.Update(ConflictResolutionMode.AutoResolve, SendInvitationsOrCancellationsMode.SendToAllAndSaveCopy);
        }

        /// <summary>
        /// Delete Calendar Item
        /// </summary>
        public async Task DeleteCalendarItem(string ItemId, int DeleteMode)
        {
            var item = FindAppointmentById(ItemId);
            if (item == null)
            {
                throw new Exception("Calendar Item not found");
            }
            // Deleting sends cancellations to all attendees and keeps a copy. The mode int is cast
            // unchecked to DeleteMode.
            item.Delete((Microsoft.Exchange.WebServices.Data.DeleteMode)DeleteMode, Microsoft.Exchange.WebServices.Data.SendCancellationsMode.SendToAllAndSaveCopy);
        }

        /// <summary>
        /// Cancel Calendar Item
        /// </summary>
        public async Task CancelCalendarItem(string ItemId, string message)
        {
            var item = FindAppointmentById(ItemId);
            if (item == null)
            {
                throw new Exception("Calendar Item not found");
            }
            // CancelMeeting sends the given message as the cancellation text to the attendees.
            item.CancelMeeting(message);
        }

        /// <summary>
        /// Retrieve Calendar Items
        /// </summary>
        public Microsoft.Activities.DynamicValue RetrieveCalendarItem(string Subject, DateTime OcurAfter, DateTime OcurBefore, Int32 MaxCnt, Boolean IgnorSubject)
        {
            // Uses the same view sizing as RetrieveTask: the folder count, at least 1, in one
            // FindItems call.
            CalendarFolder calendarFolder = CalendarFolder.Bind(Service, WellKnownFolderName.Calendar, new PropertySet(BasePropertySet.FirstClassProperties, new PropertyDefinitionBase[] { FolderSchema.TotalCount }));
            var vw = new ItemView(Math.Max(calendarFolder.TotalCount, 1));
            
            vw.PropertySet = new PropertySet(BasePropertySet.FirstClassProperties, new PropertyDefinitionBase[] { AppointmentSchema.TimeZone, AppointmentSchema.Start, AppointmentSchema.End });
            SearchFilter.SearchFilterCollection filters = new SearchFilter.SearchFilterCollection(LogicalOperator.And);
            if (!IgnorSubject)
            {
                filters.Add(new SearchFilter.IsEqualTo(ItemSchema.Subject, Subject));
            }
            // Both bounds are inclusive, and an appointment must lie wholly within them. With a
            // 09:00 to 17:00 window, a 10:00 to 11:00 meeting matches, while one from 16:00 to
            // 18:00 does not because its end is past OcurBefore.
            filters.Add(new SearchFilter.IsGreaterThanOrEqualTo(AppointmentSchema.Start, OcurAfter));
            filters.Add(new SearchFilter.IsLessThanOrEqualTo(AppointmentSchema.End, OcurBefore));
            var results = Service.FindItems(WellKnownFolderName.Calendar, filters, vw);
            Microsoft.Activities.DynamicValue lst_dv = new Microsoft.Activities.DynamicValue();
            Microsoft.Activities.DynamicValue dv = new Microsoft.Activities.DynamicValue();
            int i = 0;
            foreach (Appointment appointment in results)
            {
                // Follows the same MaxCnt rule as RetrieveTask, but no "Count" key is added.
                if (i == MaxCnt)
                {
                    break;
                }

                dv = new Microsoft.Activities.DynamicValue();
                PropertySet Ps = new PropertySet(BasePropertySet.FirstClassProperties, new PropertyDefinitionBase[] { ItemSchema.Body, AppointmentSchema.AllowNewTimeProposal });
                
                // One server call per appointment loads the body and AllowNewTimeProposal before
                // the entry is built.
                appointment.Load(Ps);
                dv.Add("CalendarId", appointment.Id.UniqueId);
                dv.Add("Subject", appointment.Subject);

                Common.Strings.HtmlToText htt = new Common.Strings.HtmlToText();
                var convRes = htt.ConvertHtml(appointment.Body.Text);
                convRes = convRes.Replace("\r\n", "");
                dv.Add("MessageBody", convRes);
                dv.Add("Location", appointment.Location);
                dv.Add("StartTime", appointment.Start);
                dv.Add("EndTime", appointment.End);
                dv.Add("AllDayEvent", appointment.IsAllDayEvent);
                dv.Add("ReminderMin", appointment.ReminderMinutesBeforeStart);
                dv.Add("Importance", appointment.Importance.ToString());
                dv.Add("RequestResponse", appointment.IsResponseRequested);
                // Keys are "0", "1" and so on, in the order FindItems returned the appointments.
                lst_dv.Add(i.ToString(), dv);
                i += 1;
            }
            return lst_dv;
        }
        
        /// <summary>
        /// In this class only the duplicate-id warning in FindAppointmentById goes through this
        /// event.
        /// </summary>
        public event EventHandler<WriteToLogEventArgs> WriteToLog;
        protected void OnWriteToLog(string message)
        {
            // The null check skips raising the event when nobody has subscribed, so the message is
            // dropped silently.
            if (WriteToLog != null)
            {
                WriteToLog(this, new WriteToLogEventArgs(message));
            }
        }

        /// <summary>
        /// Carries the constructor's URL messages and FindAppointmentById's lookup message.
        /// </summary>
        public event EventHandler<WriteToLogEventArgs> WriteToServerLog;
        protected void OnWriteToServerLog(string message)
        {
            if (WriteToServerLog != null)
            {
                WriteToServerLog(this, new WriteToLogEventArgs(message));
            }
        }
    }
}
