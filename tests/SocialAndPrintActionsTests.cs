using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using FenmeBex.Activities.DTO;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Social;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FenmeBex.Tests
{
    public class SocialAndPrintActionsTests
    {
        /// <summary>
        /// An access token of the maker's token service stand-in, which the Yammer stand-in takes; the Yammer client is
        /// pointed at its stand-in.
        /// </summary>
        private static string YammerToken()
        {
            // The endpoint is set before any Yammer action runs, and its trailing "api/v1/" is the
            // same prefix that YammerGet builds.
            Actions.SetAppSetting("YammerEndpoint", WebServicesStandIn.Server.Url("yammer") + "api/v1/");
            return (string)JObject.Parse(new WebClient().UploadString(WebServicesStandIn.Server.Url("auth") + "Yammer/AccessToken", "{'refresh_token':'r'}"))["message"];
        }

        /// <summary>
        /// A GET of the Yammer stand-in's API with the token, as Yammer's is read.
        /// </summary>
        private static JToken YammerGet(string token, string path)
        {
            using (var client = new WebClient())
            {
                client.Headers["Authorization"] = "Bearer " + token;
                return JToken.Parse(client.DownloadString(WebServicesStandIn.Server.Url("yammer") + "api/v1/" + path));
            }
        }

        [Theory]
        [InlineData("CreateUserInYammer", "{'EmailAddress':'bob@contoso.com','FullName':'Bob'}")]
        [InlineData("CreateYammerGroup", "{'GroupName':'Sales','GroupPrivate':1}")]
        [InlineData("PostToYammer", "{'MessageText':'Hello','GroupName':'Sales'}")]
        [InlineData("DeleteUserFromYammer", "{'EmailAddress':'bob@contoso.com'}")]
        [InlineData("GetUserPropertyFromYammer", "{'EmailAddress':'bob@contoso.com','PropertyName':'job_title'}")]
        [InlineData("SetUserPropertyInYammer", "{'EmailAddress':'bob@contoso.com','PropertyName':'job_title','PropertyValue':'CEO'}")]
        [InlineData("SendYammerInvitiaion", "{'EmailAddress':'bob@contoso.com'}")]
        [InlineData("UpdateYammerGroup", "{'GroupName':'Sales','NewGroupName':'Sales EU'}")]
        public async Task YammerActionsNeedATokenThatYammerTakes(string className, string fields)
        {
            Assert.Equal("You must specify a valid Yammer authentication token.", await Actions.Fails(className, JObject.Parse(fields)));
            YammerToken();
            var instance = await Actions.SignIn(ContainerType.Yammer, "not-issued", 2);
            Assert.StartsWith("You are not authorized to use Yammer", await Actions.Fails(className, JObject.Parse(fields), instance));
        }

        [Fact]
        public async Task YammerUsersAreCreatedInvitedReadUpdatedAndDeleted()
        {
            var yammer = await Actions.SignIn(ContainerType.Yammer, YammerToken(), 2);
            await Actions.Ok("CreateUserInYammer", new { EmailAddress = "dan@contoso.com", FullName = "Dan Park", JobTitle = "Clerk", Department = "Sales" }, yammer);
            await Actions.Ok("SendYammerInvitiaion", new { EmailAddress = "eve@contoso.com" }, yammer);
            // A local helper that runs GetUserPropertyFromYammer and returns its OutputValue, used
            // for all the read-backs below.
            async Task<string> Property(string email, string name) => (string)(await Actions.Ok("GetUserPropertyFromYammer", new { EmailAddress = email, PropertyName = name }, yammer))["OutputValue"];
            Assert.Equal(("Clerk", "Sales"), (await Property("dan@contoso.com", "job_title"), await Property("dan@contoso.com", "department")));
            Assert.NotEmpty(await Property("eve@contoso.com", "id"));

            await Actions.Ok("SetUserPropertyInYammer", new { EmailAddress = "dan@contoso.com", PropertyName = "job_title", PropertyValue = "Manager" }, yammer);
            // The assertion below expects only "555-0100", the part before the space, to come back
            // under WorkPhone.
            await Actions.Ok("SetUserPropertyInYammer", new { EmailAddress = "dan@contoso.com", PropertyName = "work_telephone", PropertyValue = "555-0100 12" }, yammer);
            // The value is a comma-separated record, and reading "emp_name" afterwards is expected
            // to give its first field, "Fabrikam".
            await Actions.Ok("SetUserPropertyInYammer", new { EmailAddress = "dan@contoso.com", PropertyName = "previous_companies[]", PropertyValue = "Fabrikam,Clerk,Desk,2010,2015" }, yammer);
            Assert.Equal(("Manager", "555-0100", "Fabrikam"), (await Property("dan@contoso.com", "job_title"), await Property("dan@contoso.com", "WorkPhone"), await Property("dan@contoso.com", "emp_name")));
            // An ampersand in the value must survive the round trip and come back unchanged.
            await Actions.Ok("SetUserPropertyInYammer", new { EmailAddress = "dan@contoso.com", PropertyName = "job_title", PropertyValue = "Sales & Marketing" }, yammer);
            Assert.Equal("Sales & Marketing", await Property("dan@contoso.com", "job_title"));
            await Actions.Ok("CreateUserInYammer", new { EmailAddress = "fay+wf@contoso.com", FullName = "Fay", Department = "R&D" }, yammer);
            Assert.Equal("R&D", await Property("fay+wf@contoso.com", "department"));
            Assert.Equal("Could not find property 'shoe_size'.", await Actions.Fails("GetUserPropertyFromYammer", new { EmailAddress = "dan@contoso.com", PropertyName = "shoe_size" }, yammer));

            await Actions.Ok("DeleteUserFromYammer", new { EmailAddress = "dan@contoso.com" }, yammer);
            Assert.Contains("(404) Not Found", await Actions.Fails("DeleteUserFromYammer", new { EmailAddress = "dan@contoso.com" }, yammer));
        }

        [Fact]
        public async Task YammerGroupsAreCreatedUpdatedAndPostedToWithAnImage()
        {
            var token = YammerToken();
            var yammer = await Actions.SignIn(ContainerType.Yammer, token, 2);
            await Actions.Ok("CreateYammerGroup", new { GroupName = "Buyers", GroupDescription = "Buyers", GroupPrivate = 1 }, yammer);
            await Actions.Ok("UpdateYammerGroup", new { GroupName = "Buyers", NewGroupName = "Buyers EU", GroupDescription = "Buyers in Europe", GroupPrivate = 0 }, yammer);
            // The prefix "Buyers" matches the renamed group, and Single requires that exactly one
            // group matches. Its id is reused later to check where the post went.
            var group = YammerGet(token, "autocomplete/ranked?prefix=Buyers&models=group:5")["group"].Single();
            Assert.Equal(("Buyers EU", "Buyers in Europe", "public"), ((string)group["full_name"], (string)group["description"], (string)group["privacy"]));
            // After the rename, the old name must no longer resolve to a group.
            Assert.Equal("Could not find group 'Buyers'.", await Actions.Fails("UpdateYammerGroup", new { GroupName = "Buyers", NewGroupName = "Buyers US" }, yammer));
            await Actions.Ok("CreateYammerGroup", new { GroupName = "R&D", GroupDescription = "Research & Development", GroupPrivate = 0 }, yammer);
            // The '&' is escaped as %26 so it stays part of the prefix and is not read as a
            // query-string separator.
            var rd = YammerGet(token, "autocomplete/ranked?prefix=R%26D&models=group:5")["group"].Single();
            Assert.Equal(("R&D", "Research & Development"), ((string)rd["full_name"], (string)rd["description"]));
            await Actions.Ok("UpdateYammerGroup", new { GroupName = "R&D", NewGroupName = "R&D #2", GroupDescription = "A+B = C", GroupPrivate = 0 }, yammer);
            var rd2 = YammerGet(token, "autocomplete/ranked?prefix=R%26D&models=group:5")["group"].Single();
            Assert.Equal(("R&D #2", "A+B = C"), ((string)rd2["full_name"], (string)rd2["description"]));

            // Only the length of these eight bytes is checked against the attachment size later
            // on.
            var image = new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 };
            // Serves the image from a local HttpListener on a free port, so the action has a URL
            // it can download.
            var url = "http://127.0.0.1:" + Actions.FreePort() + "/";
            using (var server = new HttpListener { Prefixes = { url } })
            {
                server.Start();
                // Answers exactly one request. The task is awaited after the action, so the test
                // fails if the action never fetched the image.
                var served = Task.Run(async () =>
                {
                    var context = await server.GetContextAsync();
                    context.Response.OutputStream.Write(image, 0, image.Length);
                    context.Response.Close();
                });
                await Actions.Ok("PostToYammer", new { MessageText = "Prices", GroupName = "Buyers EU", ImageUrl = url + "logo.png" }, yammer);
                await served;
            }
            // The first entry of messages.json is taken as the new post.
            var message = YammerGet(token, "messages.json")["messages"].First();
            var attachment = message["attachments"].Single();
            // The group id read earlier ties the post to "Buyers EU", and the attachment must keep
            // the file name and all eight bytes.
            Assert.Equal(("Prices", (string)group["id"], "logo.png", image.Length), ((string)message["body"]["plain"], (string)message["group_id"], (string)attachment["name"], (int)attachment["size"]));
        }

        /// <summary>
        /// A new random key for each test process. The "-us1" suffix is the part the actions need,
        /// as the error checked in MailChimpKeysNameTheirDataCenter shows.
        /// </summary>
        private static readonly string MailChimpKey = Guid.NewGuid().ToString("N") + "-us1";

        /// <summary>
        /// A call to the MailChimp stand-in with the account's key, as MailChimp's API is called; the client calls it too.
        /// </summary>
        private static async Task<JObject> MailChimp(HttpMethod method, string path, object body = null)
        {
            // The setting keeps a {0} placeholder, while the direct calls below use "us1", the
            // suffix of MailChimpKey.
            Actions.SetAppSetting("MailChimpApiEndpoint", WebServicesStandIn.Server.Url("mailchimp") + "{0}/3.0/");
            using (var client = new HttpClient())
            using (var request = new HttpRequestMessage(method, WebServicesStandIn.Server.Url("mailchimp") + "us1/3.0/" + path))
            {
                // Basic authentication uses the user name "apikey" with the key as the password.
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes("apikey:" + MailChimpKey)));
                // A null body sends a request without content, as the GETs below do.
                request.Content = body == null ? null : new StringContent(JsonConvert.SerializeObject(body));
                var text = await (await client.SendAsync(request)).Content.ReadAsStringAsync();
                // An empty response body gives null instead of a parse error.
                return text == "" ? null : JObject.Parse(text);
            }
        }

        [Fact]
        public async Task MailChimpMembersAreSubscribedAndUnsubscribed()
        {
            var list = (string)(await MailChimp(HttpMethod.Post, "lists", new { name = "Offers" }))["id"];
            // The member path ends in the 32-digit lower-case hex MD5 of the address, which is how
            // the MailChimp API names a list member.
            var member = "lists/" + list + "/members/" + string.Concat(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes("bob@contoso.com")).Select(b => b.ToString("x2")));
            var bob = new { Email = "bob@contoso.com", ListName = "Offers", ApiKey = MailChimpKey };
            await Actions.Ok("SubscribeToMailChimpList", bob);
            Assert.Equal("subscribed", (string)(await MailChimp(HttpMethod.Get, member))["status"]);
            await Actions.Ok("UnsubscribeFromMailChimpList", bob);
            Assert.Equal("unsubscribed", (string)(await MailChimp(HttpMethod.Get, member))["status"]);
            // DeleteCompletely = 1 removes the member outright, where the call above only marked
            // it "unsubscribed".
            await Actions.Ok("UnsubscribeFromMailChimpList", new { bob.Email, bob.ListName, bob.ApiKey, DeleteCompletely = 1 });
            // The error body of the GET carries the number 404 in its "status" field.
            Assert.Equal(404, (int)(await MailChimp(HttpMethod.Get, member))["status"]);
            // The member no longer exists, so a second full delete must fail.
            Assert.Contains("Resource Not Found", await Actions.Fails("UnsubscribeFromMailChimpList", new { bob.Email, bob.ListName, bob.ApiKey, DeleteCompletely = 1 }));

            Assert.Equal("The MailChimp list 'Nowhere' does not exist or cannot be accessed with this API key.", await Actions.Fails("SubscribeToMailChimpList", new { bob.Email, ListName = "Nowhere", bob.ApiKey }));
            Assert.StartsWith("MailChimp answered 401: ", await Actions.Fails("SubscribeToMailChimpList", new { bob.Email, bob.ListName, ApiKey = "key-us1" }));
        }

        [Fact]
        public async Task MailChimpCampaignsAreScheduledReplicatedSentAndDeleted()
        {
            // campaign_defaults give the list a sender name and address.
            var list = await MailChimp(HttpMethod.Post, "lists", new { name = "News", campaign_defaults = new { from_name = "Contoso", from_email = "news@contoso.com" } });
            var campaign = (string)(await MailChimp(HttpMethod.Post, "campaigns", new { type = "regular", recipients = new { list_id = list["id"] }, settings = new { title = "Spring", subject_line = "Spring news" } }))["id"];
            var spring = new { CampaignId = campaign, ApiKey = MailChimpKey };

            // The campaign is named by its title "Spring", not its id, and the action is expected
            // to resolve it.
            await Actions.Ok("ScheduleMailChimpCampaign", new { CampaignId = "Spring", spring.ApiKey, ScheduleTime = "2030-01-01T10:00:00Z" });
            var scheduled = await MailChimp(HttpMethod.Get, "campaigns/" + campaign);
            Assert.Equal(("schedule", new DateTime(2030, 1, 1, 10, 0, 0)), ((string)scheduled["status"], (DateTime)scheduled["send_time"]));
            // The id of the copy comes from the "Variable" output, and the copy's title gains "
            // (copy 01)".
            var copy = (string)(await Actions.Ok("ReplicateMailChimpCampaign", spring))["Variable"];
            await Actions.Ok("SendMailChimpCampaign", new { CampaignId = copy, spring.ApiKey });
            var sent = await MailChimp(HttpMethod.Get, "campaigns/" + copy);
            Assert.Equal(("Spring (copy 01)", "sent"), ((string)sent["settings"]["title"], (string)sent["status"]));
            // Sending a campaign that was already sent is refused with a 400.
            Assert.StartsWith("MailChimp answered 400: ", await Actions.Fails("SendMailChimpCampaign", new { CampaignId = copy, spring.ApiKey }));

            await Actions.Ok("DeleteMailChimpCampaign", spring);
            // The second delete fails, and its message names the campaign by id.
            Assert.Equal("Could not find campaign '" + campaign + "'.", await Actions.Fails("DeleteMailChimpCampaign", spring));
        }

        [Fact]
        public async Task SendTwitterMessageKeepsTheStatus()
        {
            var endpoint = WebServicesStandIn.Server.Url("twitter") + "1.1/";
            Actions.SetAppSetting("TwitterApiEndpoint", endpoint);
            // The xAuth reply is form-encoded, so ParseQueryString yields oauth_token and
            // oauth_token_secret.
            var account = HttpUtility.ParseQueryString(new WebClient().UploadString(WebServicesStandIn.Server.Url("twitter") + "oauth/access_token", "x_auth_username=alice&x_auth_password=pw&x_auth_mode=client_auth"));
            var token = Actions.Container(ContainerType.TWITTER, JsonConvert.SerializeObject(new { Token = account["oauth_token"], TokenSecret = account["oauth_token_secret"] }));
            await Actions.Ok("SendTwitterMessage", new { MessageText = "Hello", AccountAuthToken = token });
            // Posting the same text twice gives the duplicate-status error, code 187. The error
            // text carries the method, the URL and the response body.
            Assert.Equal("POST " + endpoint + "statuses/update.json, {\"errors\":[{\"code\":187,\"message\":\"Status is a duplicate.\"}]}", await Actions.Fails("SendTwitterMessage", new { MessageText = "Hello", AccountAuthToken = token }));

            var wrongSecret = Actions.Container(ContainerType.TWITTER, JsonConvert.SerializeObject(new { Token = account["oauth_token"], TokenSecret = "s" }));
            // With a wrong secret, the failure is reported for verify_credentials, not
            // statuses/update.
            Assert.Equal("GET " + endpoint + "account/verify_credentials.json, {\"errors\":[{\"code\":32,\"message\":\"Could not authenticate you.\"}]}", await Actions.Fails("SendTwitterMessage", new { MessageText = "Hi", AccountAuthToken = wrongSecret }));
            // Run is used instead of Fails because the error is read from the "Error" field of the
            // output. A Yammer container must be refused as a Twitter token.
            var notTwitter = await Actions.Run("SendTwitterMessage", new { MessageText = "Hello", AccountAuthToken = Actions.Container(ContainerType.Yammer, "x") });
            Assert.Equal("The specified token is not valid Twitter authentication token.", (string)notTwitter["Error"]);
        }

        [Fact]
        public async Task MailChimpKeysNameTheirDataCenter()
        {
            var output = await Actions.Run("SubscribeToMailChimpList", new { Email = "bob@contoso.com", ListName = "News", ApiKey = "key" });
            // The key "key" has no "-dc" suffix.
            Assert.Equal("The MailChimp API key does not end with its data center (…-us1).", (string)output["Error"]);
        }

        private static bool IsFollowed(SocialActorInfo actor)
        {
            using (var context = new ClientContext(Actions.Site) { Credentials = new NetworkCredential(Actions.User, "") })
            {
                // The CSOM call only queues the query, and Value can be read only after
                // ExecuteQuery has sent it.
                var followed = new SocialFollowingManager(context).IsFollowed(actor);
                context.ExecuteQuery();
                return followed.Value;
            }
        }

        [Fact]
        public async Task FollowFindsTheUserOrGroupAndNotesItInTheHistoryList()
        {
            // The history list is created first, so that Follow has a place to write its note.
            var historyList = (string)(await Actions.Run("CreateList", new { Title = "Workflow History", TemplateName = "Custom List" }))["ListUrl"];
            await Actions.Ok("Follow", new { FollowSubject = "contoso\\bob", FollowType = 0 });
            // Looks for an item whose Title equals the exact note text. The doubled backslash in
            // C# becomes the single one in "contoso\bob".
            var history = await Actions.Run("FindListItemCaml", new { Url = historyList, CamlQuery = "<Where><Eq><FieldRef Name='Title'/><Value Type='Text'>User contoso\\bob is being followed</Value></Eq></Where>" });
            Assert.Single((JObject)history["Output"]);
            Assert.True(IsFollowed(new SocialActorInfo { ActorType = SocialActorType.User, AccountName = "contoso\\bob" }));

            // Only failure is required here, and the text is not checked.
            await Actions.Fails("Follow", new { FollowSubject = "Nobody", FollowType = 1 });
        }

        [Fact]
        public async Task PostToSocialMediaPostsAndNotesItInTheHistoryList()
        {
            // The history list is created in the /social subsite, the same place as the action's
            // TargetUrl.
            var historyList = (string)(await Actions.Run("CreateList", new { TargetUrl = Actions.Site + "/social", Title = "Workflow History", TemplateName = "Custom List" }))["ListUrl"];
            await Actions.Ok("PostToSocialMedia", new { TargetUrl = Actions.Site + "/social", MessageText = "Hello", MessageTitle = "news", ApiKey = "key" });
            var history = await Actions.Run("FindListItemCaml", new { Url = historyList, CamlQuery = "<Where><Eq><FieldRef Name='Title'/><Value Type='Text'>Social Media Message Sent with Message Text as Hello</Value></Eq></Where>" });
            Assert.Single((JObject)history["Output"]);
            using (var context = new ClientContext(Actions.Site))
            {
                var feed = new SocialFeedManager(context).GetFeedFor(Actions.User);
                context.ExecuteQuery();
                // The feed post is expected to be the message text followed by the title as a
                // hashtag.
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
                // The site is followed directly through CSOM first, so that StopFollowing has
                // something to undo.
                new SocialFollowingManager(context).Follow(site);
                context.ExecuteQuery();
            }
            await Actions.Ok("StopFollowing", new { FollowSubject = Actions.Site + "/news", FollowType = 2 });
            Assert.False(IsFollowed(site));
            // A FollowSubject of "x" with FollowType 0 must be rejected with this message.
            Assert.Equal("'x' is not a whole number.", (string)(await Actions.Run("StopFollowing", new { FollowSubject = "x", FollowType = 0 }))["Error"]);
        }
    }
}
