using System;
using System.Linq;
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

        private async Task<JObject> Run(string className, object fields)
        {
            if (className != "SetAuthentication")
            {
                var login = new HPContainer { Type = ContainerType.LoginPass, Data = "{\"Login\":\"" + mailbox + "\",\"Password\":\"pw\"}" }.ToBase64();
                await Run("SetAuthentication", new { TokenOrLoginPass = login, AuthTarget = 7 });
            }
            var output = await Actions.Run(className, fields, instance);
            Assert.True((bool)output["Succeded"], className + ": " + (string)output["Error"]);
            return output;
        }

        private Item[] Folder(WellKnownFolderName folder)
        {
            var service = new ExchangeService { Credentials = new WebCredentials(mailbox, "pw") };
            return service.FindItems(folder, new ItemView(10)).ToArray();
        }

        private async Task<string> Create(string subject)
        {
            return (string)(await Run("CreateCalendarItem", new
            {
                Subject = subject, Location = "Room 1", Message = "Agenda", StartTime = "2026-12-15T10:00:00", EndTime = "2026-12-15T11:00:00", PreferredCulture = "de-DE"
            }))["CalendarId"];
        }

        [Fact]
        public async Task CalendarItemsAreCreatedUpdatedAndDeletedInTheMailbox()
        {
            var id = await Create("Review");
            var created = (Appointment)Folder(WellKnownFolderName.Calendar).Single();
            Assert.Equal(id, created.Id.UniqueId);
            Assert.Equal(new[] { "Review", "Room 1", "Agenda" }, new[] { created.Subject, created.Location, created.Body.Text });
            Assert.Equal(new DateTime(2026, 12, 15, 10, 0, 0), created.Start);

            await Run("UpdateCalendarItemAdvancedProperties", new
            {
                ItemId = id, Reminder = 15, Importance = 2, IsResponseRequested = 1, AllowNewTimeProposal = 0, Categories = new JObject { ["0"] = "Red", ["1"] = "Blue" }
            });
            var updated = (Appointment)Folder(WellKnownFolderName.Calendar).Single();
            Assert.Equal(new[] { "Red", "Blue" }, updated.Categories);
            Assert.Equal(Importance.High, updated.Importance);
            Assert.Equal(15, updated.ReminderMinutesBeforeStart);
            Assert.True(updated.IsResponseRequested);
            Assert.False(updated.AllowNewTimeProposal);

            await Run("DeleteCalendarItem", new { ItemId = id, DeleteMode = 0 });
            Assert.Empty(Folder(WellKnownFolderName.Calendar));
            Assert.Equal(id, Folder(WellKnownFolderName.DeletedItems).Single().Id.UniqueId);
        }

        [Fact]
        public async Task CancelCalendarItemCancelsTheMeeting()
        {
            var id = await Create("Planning");
            await Run("CancelCalendarItem", new { ItemId = id, Message = "Postponed" });
            Assert.Empty(Folder(WellKnownFolderName.Calendar));
            Assert.True(((Appointment)Folder(WellKnownFolderName.DeletedItems).Single()).IsCancelled);
        }

        [Fact]
        public async Task AMissingCalendarItemIsReported()
        {
            await Create("Other");
            var output = await Actions.Run("DeleteCalendarItem", new { ItemId = "missing" }, instance);
            Assert.False((bool)output["Succeded"]);
            Assert.Equal("Appointment with the specified id was not found in the calendar.", (string)output["Error"]);
        }
    }
}
