/*
 * Runs the calendar actions end to end through the Actions helper and checks their effect by
 * reading the mailbox's folders over EWS. xUnit builds a new class instance per test, so each test
 * gets a fresh random mailbox and workflow instance id and starts with empty folders; that is what
 * lets Single and Empty assert exact contents. The Office 365 test signs in with a refresh token
 * instead and reads events through the Outlook REST client.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using FenmeBex.Activities.DTO;
using Microsoft.Exchange.WebServices.Data;
using Newtonsoft.Json.Linq;
using Xunit;
using Task = System.Threading.Tasks.Task;

namespace FenmeBex.Tests
{
    public class CalendarActionsTests
    {
        private readonly string mailbox = "ann" + Guid.NewGuid().ToString("N") + "@contoso.test";
        private readonly Guid instance = Guid.NewGuid();

        /// <summary>
        /// Reads up to 10 items with the mailbox's own credentials; no folder here ever holds more
        /// than two.
        /// </summary>
        private Item[] Folder(WellKnownFolderName folder)
        {
            var service = new ExchangeService { Credentials = new WebCredentials(mailbox, "pw") };
            return service.FindItems(folder, new ItemView(10)).ToArray();
        }

        /// <summary>
        /// Signs this test's workflow instance in to the mailbox and creates a calendar item in it.
        /// </summary>
        private async Task<string> Create(string subject)
        {
            await Actions.SignIn(ContainerType.LoginPass, "{\"Login\":\"" + mailbox + "\",\"Password\":\"pw\"}", 7, instance);
            // The action answers with a JSON object whose CalendarId is the new item's EWS id,
            // compared below with the found appointment's UniqueId.
            return (string)(await Actions.Ok("CreateCalendarItem", new
            {
                Subject = subject, Location = "Room 1", Message = "Agenda", StartTime = "2026-12-15T10:00:00", EndTime = "2026-12-15T11:00:00", PreferredCulture = "de-DE"
            }, instance))["CalendarId"];
        }

        [Fact]
        public async Task CalendarItemsAreCreatedUpdatedAndDeletedInTheMailbox()
        {
            var id = await Create("Review");
            var created = (Appointment)Folder(WellKnownFolderName.Calendar).Single();
            Assert.Equal(id, created.Id.UniqueId);
            Assert.Equal(new[] { "Review", "Room 1", "Agenda" }, new[] { created.Subject, created.Location, created.Body.Text });
            Assert.Equal(new DateTime(2026, 12, 15, 10, 0, 0), created.Start);

            // Importance 2 is expected back as Importance.High, and the object with keys "0" and
            // "1" as the ordered categories Red, Blue; IsResponseRequested 1 and
            // AllowNewTimeProposal 0 arrive as true and false.
            await Actions.Ok("UpdateCalendarItemAdvancedProperties", new
            {
                ItemId = id, Reminder = 15, Importance = 2, IsResponseRequested = 1, AllowNewTimeProposal = 0, Categories = new JObject { ["0"] = "Red", ["1"] = "Blue" }
            }, instance);
            var updated = (Appointment)Folder(WellKnownFolderName.Calendar).Single();
            Assert.Equal(new[] { "Red", "Blue" }, updated.Categories);
            Assert.Equal(Importance.High, updated.Importance);
            Assert.Equal(15, updated.ReminderMinutesBeforeStart);
            Assert.True(updated.IsResponseRequested);
            Assert.False(updated.AllowNewTimeProposal);

            // Delete mode 2 moves the item to Deleted Items, while mode 0 removes the second item
            // outright, so Deleted Items still holds only the first one.
            await Actions.Ok("DeleteCalendarItem", new { ItemId = id, DeleteMode = 2 }, instance);
            Assert.Empty(Folder(WellKnownFolderName.Calendar));
            Assert.Equal(id, Folder(WellKnownFolderName.DeletedItems).Single().Id.UniqueId);
            await Actions.Ok("DeleteCalendarItem", new { ItemId = await Create("Other"), DeleteMode = 0 }, instance);
            Assert.Empty(Folder(WellKnownFolderName.Calendar));
            Assert.Single(Folder(WellKnownFolderName.DeletedItems));
        }

        [Fact]
        public async Task CancelCalendarItemCancelsTheMeeting()
        {
            var id = await Create("Planning");
            // Cancelling empties the calendar and leaves the appointment, marked cancelled, in
            // Deleted Items.
            await Actions.Ok("CancelCalendarItem", new { ItemId = id, Message = "Postponed" }, instance);
            Assert.Empty(Folder(WellKnownFolderName.Calendar));
            Assert.True(((Appointment)Folder(WellKnownFolderName.DeletedItems).Single()).IsCancelled);
        }

        [Fact]
        public async Task WithAnOffice365TokenCalendarItemsAreKeptInTheTokensUsersCalendar()
        {
            // The action's token exchange and the Outlook client's token callback both post the
            // same refresh token to this endpoint, the client reading the access token from the
            // answer's message field, so both act as one user.
            Actions.SetAppSetting("ExchangeAccessTokenUrl", WebServicesStandIn.Server.Url("auth") + "Exchange/AccessToken");
            var refreshToken = "o365-" + Guid.NewGuid().ToString("N");
            var signedIn = await Actions.SignIn(ContainerType.Exchange, refreshToken, 7);
            var calendar = new Microsoft.Office365.OutlookServices.OutlookServicesClient(new Uri("https://outlook.office365.com/api/v1.0/"), async () =>
            {
                var answer = await new WebClient().UploadStringTaskAsync(WebServicesStandIn.Server.Url("auth") + "Exchange/AccessToken", "{'Value':'" + refreshToken + "'}");
                return (string)JObject.Parse(answer)["message"];
            }).Me.Events;
            Func<string, Task<JObject>> create = subject => Actions.Ok("CreateCalendarItem", new { Subject = subject, Location = "Room 1", Message = "Agenda", StartTime = "2027-01-05T10:00:00", EndTime = "2027-01-05T11:00:00" }, signedIn);

            var id = (string)(await create("Review"))["CalendarId"];
            var created = await calendar[id].ExecuteAsync();
            Assert.Equal(new[] { "Review", "Room 1", "Agenda" }, new[] { created.Subject, created.Location.DisplayName, created.Body.Content });
            // Start is sent without a zone and stored in UTC: the expected value is local 10:00
            // through ToUniversalTime, parsed from the sortable "s" format.
            Assert.Equal(("UTC", new DateTime(2027, 1, 5, 10, 0, 0).ToUniversalTime()), (created.Start.TimeZone, DateTime.ParseExact(created.Start.DateTime, "s", System.Globalization.CultureInfo.InvariantCulture)));
            await Actions.Ok("UpdateCalendarItemAdvancedProperties", new { ItemId = id, Reminder = 15, Importance = 2, IsResponseRequested = 1, Categories = new JObject { ["0"] = "Red" } }, signedIn);
            var updated = await calendar[id].ExecuteAsync();
            Assert.Equal(new object[] { "Red", Microsoft.Office365.OutlookServices.Importance.High, 15 }, new object[] { updated.Categories.Single(), updated.Importance, updated.ReminderMinutesBeforeStart });
            // Once cancelled, fetching the event throws InvalidOperationException, as does
            // fetching the second event after a mode 0 delete.
            await Actions.Ok("CancelCalendarItem", new { ItemId = id, Message = "Postponed" }, signedIn);
            Assert.True(updated.IsCancelled);
            await Assert.ThrowsAsync<InvalidOperationException>(() => calendar[id].ExecuteAsync());

            var other = (string)(await create("Planning"))["CalendarId"];
            await Actions.Ok("DeleteCalendarItem", new { ItemId = other, DeleteMode = 0 }, signedIn);
            await Assert.ThrowsAsync<InvalidOperationException>(() => calendar[other].ExecuteAsync());
        }

        [Fact]
        public void OnlyTheExchangeServersConnectionsTakeASelfSignedCertificate()
        {
            // Constructing the client installs the process-wide certificate callback read next,
            // which is then called with chain errors for three hosts.
            new WelteNo.Common.Exchange.EWSClient("ann@contoso.test", "pw", "https://ex.fabrikam.test/EWS/Exchange.asmx", null);
            var callback = ServicePointManager.ServerCertificateValidationCallback;
            var certificate = new System.Security.Cryptography.X509Certificates.X509Certificate2(Convert.FromBase64String(
                "MIICFjCCAX+gAwIBAgIUNUnwbF7W7kv52YQFpLXAKXExKD4wDQYJKoZIhvcNAQELBQAwHDEaMBgGA1UEAwwRbWFpbC5jb250b3NvLnRlc3QwIBcNMjYxMjE4MDA0MzA1WhgPMjEyNjExMjQwMDQzMDVaMBwxGjAYBgNVBAMMEW1haWwuY29udG9zby50ZXN0MIGfMA0GCSqGSIb3DQEBAQUAA4GNADCBiQKBgQDF2fL0PEE9phuScpJH2e8lAkPA3/3KWxLitHH72wFRZLu3K/KClshuh+BoUk6ghUpyr0ag3yv22qn6j2mCRsuzh/hFvR4B6szsoze5XpXT2l6gJ7bbTdU2CTF8yO4KBcmEspNfTnh2Ejyjv4Vanaav03+43APAaNFeNCcF3mCgAwIDAQABo1MwUTAdBgNVHQ4EFgQUUlVxt9F32FlRiraYv0/jJk3rdDMwHwYDVR0jBBgwFoAUUlVxt9F32FlRiraYv0/jJk3rdDMwDwYDVR0TAQH/BAUwAwEB/zANBgkqhkiG9w0BAQsFAAOBgQCeciqoN2jt9SniGo7l52S7r3c6MuhFpHLuv+iwY89XJu9ZPSq8uoZ7e5YKF2dbbM/HE1vgyZYaRLvIF/cT3J0Yo/fasX3F2ou42dcjxoChCqFpzrE2ghnoDPprMIQ34ITXSeFUxdLxMMxTXO31yJuibzu31RP1v83zDaCnWwBJmg=="));
            var chain = new System.Security.Cryptography.X509Certificates.X509Chain();
            chain.Build(certificate);
            Func<string, bool> accepts = url => callback(WebRequest.Create(url), certificate, chain, System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors);
            // The mailbox domain's autodiscover host and the host of the EWS URL given to the
            // constructor pass despite chain errors; an unrelated host is refused.
            Assert.Equal(new[] { true, true, false }, new[] { "https://autodiscover.contoso.test/", "https://ex.fabrikam.test/", "https://www.example.org/" }.Select(accepts));
        }

        [Fact]
        public async Task AMissingCalendarItemIsReported()
        {
            // An item is created first so the instance is signed in; deleting an unknown id must
            // then fail with this message.
            await Create("Other");
            Assert.Equal("Appointment with the specified id was not found in the calendar.", await Actions.Fails("DeleteCalendarItem", new { ItemId = "missing" }, instance));
        }
    }
}
