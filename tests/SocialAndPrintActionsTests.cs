using System.Linq;
using System.Net;
using System.Threading.Tasks;
using FenmeBex.Activities.DTO;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Social;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FenmeBex.Tests
{
    public class SocialAndPrintActionsTests
    {
        [Theory]
        [InlineData("CreateUserInYammer", "{'EmailAddress':'bob@contoso.com','FullName':'Bob'}")]
        [InlineData("CreateYammerGroup", "{'GroupName':'Sales','GroupPrivate':1}")]
        [InlineData("PostToYammer", "{'MessageText':'Hello','GroupName':'Sales'}")]
        [InlineData("DeleteUserFromYammer", "{'EmailAddress':'bob@contoso.com'}")]
        [InlineData("GetUserPropertyFromYammer", "{'EmailAddress':'bob@contoso.com','PropertyName':'job_title'}")]
        [InlineData("SetUserPropertyInYammer", "{'EmailAddress':'bob@contoso.com','PropertyName':'job_title','PropertyValue':'CEO'}")]
        [InlineData("SendYammerInvitiaion", "{'EmailAddress':'bob@contoso.com'}")]
        [InlineData("UpdateYammerGroup", "{'GroupName':'Sales','NewGroupName':'Sales EU'}")]
        public async Task YammerActionsNeedATokenAndTheService(string className, string fields)
        {
            var withoutToken = await Actions.Run(className, JObject.Parse(fields));
            Assert.Equal("You must specify a valid Yammer authentication token.", (string)withoutToken["Error"]);

            var instance = await Actions.SignIn(ContainerType.Yammer, "yammer-token", 2);
            var output = await Actions.Run(className, JObject.Parse(fields), instance);
            Assert.Equal((false, "Error: NameResolutionFailure"), ((bool)output["Succeded"], (string)output["Error"]));
        }

        [Theory]
        [InlineData("DeleteMailChimpCampaign", "{'CampaignId':'c1','ApiKey':'key-us1'}")]
        [InlineData("ReplicateMailChimpCampaign", "{'CampaignId':'c1','ApiKey':'key-us1'}")]
        [InlineData("ScheduleMailChimpCampaign", "{'CampaignId':'c1','ApiKey':'key-us1','ScheduleTime':'2030-01-01T10:00:00Z'}")]
        [InlineData("SubscribeToMailChimpList", "{'Email':'bob@contoso.com','ListName':'News','ApiKey':'key-us1'}")]
        [InlineData("UnsubscribeFromMailChimpList", "{'Email':'bob@contoso.com','ListName':'News','ApiKey':'key-us1'}")]
        public async Task MailChimpActionsNameTheUnreachableService(string className, string fields)
        {
            var output = await Actions.Run(className, JObject.Parse(fields));
            Assert.Equal((false, "MailChimp (https://us1.api.mailchimp.com/3.0/) cannot be reached: No such host is known"), ((bool)output["Succeded"], (string)output["Error"]));
        }

        [Theory]
        [InlineData("GetPrinterStatus", "{'Printer':'Office'}")]
        [InlineData("GetJobStatus", "{'JobId':'17'}")]
        [InlineData("DeleteJob", "{'JobId':'17'}")]
        public async Task PrintActionsNeedAPrintServiceTokenAndTheService(string className, string fields)
        {
            var instance = await Actions.SignIn(ContainerType.PrintNode, "printnode-key", 3);
            var output = await Actions.Run(className, JObject.Parse(fields), instance);
            Assert.Equal((false, "No such host is known"), ((bool)output["Succeded"], (string)output["Error"]));
            var gcp = await Actions.SignIn(ContainerType.GoogleCloudPrint, "refresh-token", 3);
            output = await Actions.Run(className, JObject.Parse(fields), gcp);
            Assert.Equal((false, "No such host is known"), ((bool)output["Succeded"], (string)output["Error"]));
            await Actions.Fails(className, JObject.Parse(fields));
        }

        [Fact]
        public async Task SendTwitterMessageNeedsTheService()
        {
            var output = await Actions.Run("SendTwitterMessage", new { MessageText = "Hello", AccountAuthToken = Actions.Container(ContainerType.TWITTER, "{\"Token\":\"t\",\"TokenSecret\":\"s\"}") });
            Assert.Equal((false, "Error: NameResolutionFailure"), ((bool)output["Succeded"], (string)output["Error"]));
            var notTwitter = await Actions.Run("SendTwitterMessage", new { MessageText = "Hello", AccountAuthToken = Actions.Container(ContainerType.Yammer, "x") });
            Assert.Equal("The specified token is not valid Twitter authentication token.", (string)notTwitter["Error"]);
        }

        [Fact]
        public async Task SendMailChimpCampaignChecksItsInputsOnly()
        {
            await Actions.Ok("SendMailChimpCampaign", new { CampaignId = "c1", ApiKey = "key-us1" });
        }

        [Fact]
        public async Task MailChimpKeysNameTheirDataCenter()
        {
            var output = await Actions.Run("SubscribeToMailChimpList", new { Email = "bob@contoso.com", ListName = "News", ApiKey = "key" });
            Assert.Equal("The MailChimp API key does not end with its data center (…-us1).", (string)output["Error"]);
        }

        [Fact]
        public async Task SetPrintingOptionsReadsPageRanges()
        {
            await Actions.Ok("SetPrintingOptions", new { Copies = 2, Pages = "1-3,5", Duplex = 1, Color = 0 });
            Assert.Equal("Wrong format for page range.", (string)(await Actions.Run("SetPrintingOptions", new { Pages = "3-1" }))["Error"]);
        }

        private static bool IsFollowed(SocialActorInfo actor)
        {
            using (var context = new ClientContext(Actions.Site) { Credentials = new NetworkCredential(Actions.User, "") })
            {
                var followed = new SocialFollowingManager(context).IsFollowed(actor);
                context.ExecuteQuery();
                return followed.Value;
            }
        }

        [Fact]
        public async Task FollowFindsTheUserOrGroupAndNotesItInTheHistoryList()
        {
            var historyList = (string)(await Actions.Run("CreateList", new { Title = "Workflow History", TemplateName = "Custom List" }))["ListUrl"];
            await Actions.Ok("Follow", new { FollowSubject = "contoso\\bob", FollowType = 0 });
            var history = await Actions.Run("FindListItemCaml", new { Url = historyList, CamlQuery = "<Where><Eq><FieldRef Name='Title'/><Value Type='Text'>User contoso\\bob is being followed</Value></Eq></Where>" });
            Assert.Single((JObject)history["Output"]);
            Assert.True(IsFollowed(new SocialActorInfo { ActorType = SocialActorType.User, AccountName = "contoso\\bob" }));

            await Actions.Fails("Follow", new { FollowSubject = "Nobody", FollowType = 1 });
        }

        [Fact]
        public async Task PostToSocialMediaPostsAndNotesItInTheHistoryList()
        {
            var historyList = (string)(await Actions.Run("CreateList", new { TargetUrl = Actions.Site + "/social", Title = "Workflow History", TemplateName = "Custom List" }))["ListUrl"];
            await Actions.Ok("PostToSocialMedia", new { TargetUrl = Actions.Site + "/social", MessageText = "Hello", MessageTitle = "news", ApiKey = "key" });
            var history = await Actions.Run("FindListItemCaml", new { Url = historyList, CamlQuery = "<Where><Eq><FieldRef Name='Title'/><Value Type='Text'>Social Media Message Sent with Message Text as Hello</Value></Eq></Where>" });
            Assert.Single((JObject)history["Output"]);
            using (var context = new ClientContext(Actions.Site))
            {
                var feed = new SocialFeedManager(context).GetFeedFor(Actions.User);
                context.ExecuteQuery();
                Assert.Equal("Hello #news", feed.Value.Threads.Single().RootPost.Text);
            }
            Assert.Equal("Parameter 'ApiKey' is empty.", (string)(await Actions.Run("PostToSocialMedia", new { MessageText = "Hello", MessageTitle = "news" }))["Error"]);
        }

        [Fact]
        public async Task StopFollowingStopsFollowingASite()
        {
            var site = new SocialActorInfo { ActorType = SocialActorType.Site, ContentUri = Actions.Site + "/news" };
            using (var context = new ClientContext(Actions.Site) { Credentials = new NetworkCredential(Actions.User, "") })
            {
                new SocialFollowingManager(context).Follow(site);
                context.ExecuteQuery();
            }
            await Actions.Ok("StopFollowing", new { FollowSubject = Actions.Site + "/news", FollowType = 2 });
            Assert.False(IsFollowed(site));
            Assert.Equal("'x' is not a whole number.", (string)(await Actions.Run("StopFollowing", new { FollowSubject = "x", FollowType = 0 }))["Error"]);
        }
    }
}
