/*
 * Wraps an Outlook REST client to create, update, delete and decline calendar events of the
 * signed-in mailbox. The client is built lazily on first use from the stored service URL. Each
 * access token is fetched by posting the stored refresh token to a token endpoint. Every update
 * method first fetches the event by id, changes it locally and then saves it. Log messages reach
 * subscribers through the two protected raise helpers.
 */
using System;
using System.Activities;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using Microsoft.SharePoint.Client;
using FenmeBex.Activities.Common;
using FenmeBex.Activities.Common.Exchange;
using ExchangeAutoDiscover;
using System.DirectoryServices;

namespace WelteNo.Common.Exchange
{
    public class O365Client : IClient, ICanWriteToLog
    {
        private Microsoft.Office365.OutlookServices.OutlookServicesClient _client;

        private string RefreshToken { get; set; }
        private string ewsUrl { get; set; }

        public event EventHandler<WriteToLogEventArgs> WriteToLog;
        public event EventHandler<WriteToLogEventArgs> WriteToServerLog;

        /// <summary>
        /// Built once on first access and cached in _client, so changing ewsUrl or RefreshToken
        /// afterwards has no effect on the existing client. The client is handed a delegate that
        /// obtains tokens through GetAccessToken.
        /// </summary>
        private Microsoft.Office365.OutlookServices.OutlookServicesClient Client
        {
            get
            {
                if (_client == null)
                {
                    string url = "https://outlook.office365.com/api/v1.0/";
                    if (!String.IsNullOrWhiteSpace(ewsUrl))
                    {
                        if (ewsUrl.EndsWith("/exchange.asmx", StringComparison.OrdinalIgnoreCase))
                        {
                            var uri = new Uri(ewsUrl);
                            url = String.Format("{0}://{1}:{2}/api/v1.0/", uri.Scheme, uri.Host, uri.Port);
                        }
                        else
                        {
                            url = ewsUrl;
                        }
                    }
                    _client = new Microsoft.Office365.OutlookServices.OutlookServicesClient(new Uri(url), () => GetAccessToken(RefreshToken));
                }
                return _client;
            }
        }

        public O365Client(string refreshToken, string ewsUrl)
        {
            RefreshToken = refreshToken;
            this.ewsUrl = ewsUrl;
        }

        /// <summary>
        /// Posts the refresh token, wrapped in JsonRequest, to the URL in the
        /// ExchangeAccessTokenUrl app setting, or to a built-in default when that setting is
        /// missing. A success status with success true returns message as the access token. Either
        /// success false or an error status throws an Exception carrying the returned message. A
        /// new HttpClient is created and disposed on each call.
        /// </summary>
        private async System.Threading.Tasks.Task<string> GetAccessToken(string refreshToken)
        {
            string requestUrl = ConfigurationManager.AppSettings["ExchangeAccessTokenUrl"] ?? "https://auth.vendor.example/Exchange/AccessToken";
            using (var httpClient = new System.Net.Http.HttpClient())
            {
                System.Net.Http.HttpResponseMessage resp = await httpClient.PostAsJsonAsync(requestUrl, new JsonRequest<String>(refreshToken));
                if (resp.IsSuccessStatusCode)
                {
                    var res = await resp.Content.ReadAsAsync<Response>();
                    if (res.success)
                        return res.message;
                    else
                        throw new Exception(res.message);
                }
                else
                {
                    var error = await resp.Content.ReadAsAsync<Error>();
                    throw new Exception(error.Message);
                }
            }
        }

        /// <summary>
        /// Start and end are converted to UTC and sent as sortable "s" strings tagged UTC, so a
        /// local 09:00 at UTC+2 is sent as 07:00:00. The returned value is the Id read from
        /// newEvent after the add.
        /// </summary>
        public async Task<string> CreateCalendarItem(string subject, string location, string message, DateTime StartTime, DateTime EndTime, bool AllDayEvent)
        {
            var newEvent = new Microsoft.Office365.OutlookServices.Event
            {
                Subject = subject
                ,Location = new Microsoft.Office365.OutlookServices.Location { DisplayName = location }
                ,Body = new Microsoft.Office365.OutlookServices.ItemBody { ContentType = Microsoft.Office365.OutlookServices.BodyType.Text, Content = message }
                ,Start = new Microsoft.Office365.OutlookServices.DateTimeTimeZone { DateTime = StartTime.ToUniversalTime().ToString("s"), TimeZone = "UTC" }
                ,End = new Microsoft.Office365.OutlookServices.DateTimeTimeZone { DateTime = EndTime.ToUniversalTime().ToString("s"), TimeZone = "UTC" }
                ,IsAllDay = AllDayEvent
            };
            await Client.Me.Events.AddEventAsync(newEvent);
            return newEvent.Id;
        }

        /// <summary>
        /// Overwrites every field rather than merging, so callers must pass all values and not only
        /// the changed ones. Times get the same UTC conversion as CreateCalendarItem.
        /// </summary>
        public async Task UpdateCalendarItemProperties(string ItemId, string subject, string location, string message, DateTime StartTime, DateTime EndTime, bool AllDayEvent)
        {
            var item = await Client.Me.Events[ItemId].ExecuteAsync();
            item.Subject = subject;
            item.Location = new Microsoft.Office365.OutlookServices.Location { DisplayName = location };
            item.Body = new Microsoft.Office365.OutlookServices.ItemBody { ContentType = Microsoft.Office365.OutlookServices.BodyType.Text, Content = message };
            item.Start = new Microsoft.Office365.OutlookServices.DateTimeTimeZone { DateTime = StartTime.ToUniversalTime().ToString("s"), TimeZone = "UTC" };
            item.End = new Microsoft.Office365.OutlookServices.DateTimeTimeZone { DateTime = EndTime.ToUniversalTime().ToString("s"), TimeZone = "UTC" };
            item.IsAllDay = AllDayEvent;
            await item.UpdateAsync();
        }

        /// <summary>
        /// Appends to the event's existing attendees rather than replacing them, using each entry's
        /// ToString() as the address. No duplicate check is made.
        /// </summary>
        public async Task UpdateCalendarItemAttendees(string ItemId, IEnumerable<object> Required, IEnumerable<object> Optional)
        {
            var item = await Client.Me.Events[ItemId].ExecuteAsync();

            foreach (var r in Required)
                item.Attendees.Add(new Microsoft.Office365.OutlookServices.Attendee() { Type = Microsoft.Office365.OutlookServices.AttendeeType.Required, EmailAddress = new Microsoft.Office365.OutlookServices.EmailAddress() { Address = r.ToString() } });
            foreach (var r in Optional)
                item.Attendees.Add(new Microsoft.Office365.OutlookServices.Attendee() { Type = Microsoft.Office365.OutlookServices.AttendeeType.Optional, EmailAddress = new Microsoft.Office365.OutlookServices.EmailAddress() { Address = r.ToString() } });
            await item.UpdateAsync();
        }

        /// <summary>
        /// _Importance is cast straight to the Importance enum, so its number must match one of
        /// that enum's values. Any nonzero ReqResponse turns ResponseRequested on. Categories are
        /// added to the existing ones, and each must be a string or null, or the cast throws.
        /// </summary>
        public async Task UpdateCalendarItemAdvancedProperties(string ItemId, int Reminder, int _Importance, int ReqResponse, int AllowNewTimeProposal, IEnumerable<object> Categories)
        {
            var item = await Client.Me.Events[ItemId].ExecuteAsync();

            item.ReminderMinutesBeforeStart = Reminder;
            item.Importance = (Microsoft.Office365.OutlookServices.Importance)_Importance;
            item.ResponseRequested = ReqResponse == 0 ? false : true;
            foreach (var c in Categories)
                item.Categories.Add((string)c);

            await item.UpdateAsync();
        }

        public async Task DeleteCalendarItem(string ItemId, int DeleteMode)
        {
            var item = await Client.Me.Events[ItemId].ExecuteAsync();

            await item.DeleteAsync();
        }

        public async Task CancelCalendarItem(string ItemId, string message)
        {
            var item = await Client.Me.Events[ItemId].ExecuteAsync();
            await item.DeclineAsync(message, false);
        }

        /// <summary>
        /// Body read from the token endpoint on an error status; only Message is used.
        /// </summary>
        public class Error
        {
            public String Message { get; set; }
        }

        /// <summary>
        /// Body read from the token endpoint on a success status: success tells whether a token was
        /// issued, and message holds either the token or the failure text.
        /// </summary>
        public class Response
        {
            public Boolean success { get; set; }
            public String message { get; set; }
        }

        /// <summary>
        /// Raises WriteToLog only when it has subscribers; with none, the message is dropped.
        /// </summary>
        protected void OnWriteToLog(string message)
        {
            if (this.WriteToLog != null)
            {
                WriteToLog(this, new WriteToLogEventArgs(message));
            }
        }

        /// <summary>
        /// Same as OnWriteToLog, but for the WriteToServerLog event.
        /// </summary>
        protected void OnWriteToServerLog(string message)
        {
            if (this.WriteToServerLog != null)
            {
                this.WriteToServerLog(this, new WriteToLogEventArgs(message));
            }
        }
    }


}
