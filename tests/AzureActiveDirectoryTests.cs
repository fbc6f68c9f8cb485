/*
 * Runs each Azure AD action through Actions against the token and Graph URLs served by
 * WebServicesStandIn.Server, then checks its output or its error text. The static constructor
 * points the AzureADAccessTokenUrl and GraphUrl settings at that server before any test runs. Each
 * test signs in first to get a workflow instance id, and every later action call passes that id.
 * Users get random names, so tests that share the server's data do not collide. Groups are made by
 * posting to the Graph endpoint directly, outside the actions.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using FenmeBex.Activities.DTO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FenmeBex.Tests
{
    /// <summary>
    /// The Azure AD actions against the Graph and token service stand-ins, signed in with an AAD container.
    /// </summary>
    public class AzureActiveDirectoryTests
    {
        /// <summary>
        /// A static constructor runs once, before the first test builds an instance, so every
        /// action reads these two settings already set.
        /// </summary>
        static AzureActiveDirectoryTests()
        {
            Actions.SetAppSetting("AzureADAccessTokenUrl", WebServicesStandIn.Server.Url("auth") + "AzureAD/AccessToken");
            Actions.SetAppSetting("GraphUrl", WebServicesStandIn.Server.Url("graph"));
        }

        /// <summary>
        /// Gives the workflow instance id that holds the AAD token; actions called with this id
        /// find the token, and ActionsNeedTheToken shows what happens when no id is passed.
        /// </summary>
        private static Task<Guid> SignIn()
        {
            return Actions.SignIn(ContainerType.AAD, "refresh-token", 9);
        }

        /// <summary>
        /// Creates a user through the action and returns the bare UPN that later calls use.
        /// </summary>
        private static async Task<string> CreateUser(Guid instance)
        {
            var upn = Guid.NewGuid().ToString("N").Substring(0, 8) + "@contoso.test";
            // The name is sent with the "i:0#.f|membership|" prefix, and the bare upn is returned;
            // the find test expects the action to answer with the bare form, so the prefix must be
            // stripped.
            await Actions.Ok("CreateUserInAzureActiveDirectory", new { UserPrincipalName = "i:0#.f|membership|" + upn, UserDisplayName = "J Doe", Password = "Pa55word!", AccountEnabled = true }, instance);
            return upn;
        }

        /// <summary>
        /// Makes a group in the Graph stand-in over HTTP, as Graph's POST v1.0/groups does, and gives its id.
        /// </summary>
        private static async Task<string> CreateGroup(string displayName)
        {
            using (var http = new HttpClient())
            {
                // Trades a refresh token for an access token at the same endpoint the actions use;
                // the token comes back in the "message" field of the JSON answer.
                var token = await http.PostAsync(WebServicesStandIn.Server.Url("auth") + "AzureAD/AccessToken", new StringContent("{\"refreshToken\":\"t\"}", Encoding.UTF8, "application/json"));
                http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", (string)JObject.Parse(await token.Content.ReadAsStringAsync())["message"]);
                // Only displayName is sent, so two calls with the same name make two groups with
                // different ids.
                var group = await http.PostAsync(WebServicesStandIn.Server.Url("graph") + "v1.0/groups", new StringContent(new JObject { ["displayName"] = displayName }.ToString(), Encoding.UTF8, "application/json"));
                return (string)JObject.Parse(await group.Content.ReadAsStringAsync())["id"];
            }
        }

        [Fact]
        public async Task AUserIsCreatedFoundReadAndRemoved()
        {
            var instance = await SignIn();
            var upn = await CreateUser(instance);

            // Looking up the prefixed name must answer with the bare UPN the user was stored
            // under.
            Assert.Equal(upn, (string)(await Actions.Ok("FindUserInAzureActiveDirectory", new { UserName = "i:0#.f|membership|" + upn }, instance))["UserPrincipalName"]);
            var nickname = await Actions.Ok("GetUserAttributeFromAzureActiveDirectory", new { UserAccountName = upn, AttributeName = "mailNickname" }, instance);
            Assert.Equal((upn.Split('@')[0], true), ((string)nickname["OutputAttributeValue"], (bool)nickname["OutputUserFound"]));

            // After removal the same lookup must fail, and the expected text is Graph's not-found
            // message naming the bare UPN.
            await Actions.Ok("RemoveUserFromAzureActiveDirectory", new { UserPrincipalName = upn }, instance);
            Assert.Equal("Resource '" + upn + "' does not exist or one of its queried reference-property objects are not present.",
                await Actions.Fails("FindUserInAzureActiveDirectory", new { UserName = upn }, instance));
        }

        [Fact]
        public async Task AttributesAreSetAndReadBack()
        {
            var instance = await SignIn();
            var upn = await CreateUser(instance);

            await Actions.Ok("SetUserAttributeInAzureActiveDirectory", new { UserAccountName = upn, AttributeName = "department", AttributeValue = "Sales" }, instance);
            Assert.Equal("Sales", (string)(await Actions.Ok("GetUserAttributeFromAzureActiveDirectory", new { UserAccountName = upn, AttributeName = "department" }, instance))["OutputAttributeValue"]);
            // The values go in as an object with keys a and b; the expected read-back re-keys them
            // by position as "0" and "1", so only their order is kept.
            await Actions.Ok("SetUserMVAttributeInAzureActiveDirectory", new { UserAccountName = upn, AttributeName = "otherMails", AttributeValue = new { a = "a@x.test", b = "b@x.test" } }, instance);
            var mails = await Actions.Ok("GetUserMVAttributeFromAzureActiveDirectory", new { UserAccountName = upn, AttributeName = "otherMails" }, instance);
            Assert.Equal((@"{""0"":""a@x.test"",""1"":""b@x.test""}", true), (mails["OutputAttributeValue"].ToString(Newtonsoft.Json.Formatting.None), (bool)mails["OutputUserFound"]));

            // An attribute that was never set is reported as an error, not as an empty value.
            Assert.Equal("Attribute jobTitle not exist.", await Actions.Fails("GetUserAttributeFromAzureActiveDirectory", new { UserAccountName = upn, AttributeName = "jobTitle" }, instance));
        }

        [Fact]
        public async Task TheManagerIsSetAndReadBack()
        {
            var instance = await SignIn();
            var upn = await CreateUser(instance);
            var manager = await CreateUser(instance);

            await Actions.Ok("SetUserManagerInAzureActiveDirectory", new { UserPrincipalName = upn, ManagerPrincipalName = manager }, instance);

            Assert.Equal(manager, (string)(await Actions.Ok("GetUserManagerFromAzureActiveDirectory", new { UserPrincipalName = upn }, instance))["ManagerPrincipalName"]);
        }

        [Fact]
        public async Task MembersAreAddedToGroupsByNameOrIdListedAndRemoved()
        {
            var instance = await SignIn();
            var upn = await CreateUser(instance);
            // The apostrophe checks that a quote in a group name does not break the lookup by
            // name, and the Guid keeps the name unique on the shared server.
            var name = "O'Brien team " + Guid.NewGuid();
            var named = await CreateGroup(name);
            var other = await CreateGroup("Other " + Guid.NewGuid());

            Assert.Equal(named, (string)(await Actions.Ok("FindGroupInAzureActiveDirectory", new { GroupName = name }, instance))["GroupID"]);
            // GroupNameOrID takes a display name here and a group id on the next call, so both
            // forms are covered.
            await Actions.Ok("AddMemberToAzureActiveDirectoryGroup", new { UserPrincipalName = upn, GroupNameOrID = name }, instance);
            await Actions.Ok("AddMemberToAzureActiveDirectoryGroup", new { UserPrincipalName = upn, GroupNameOrID = other }, instance);
            await Actions.Ok("RemoveMemberFromAzureActiveDirectoryGroup", new { UserPrincipalName = upn, GroupNameOrID = name }, instance);

            // With the named group removed, only the other group's id is expected, under key "0".
            Assert.Equal(new JObject { ["0"] = other }, (await Actions.Ok("GetAzureActiveDirectoryGroupsWhereUserIsMember", new { UserPrincipalName = upn }, instance))["OutputGroups"]);
        }

        [Fact]
        public async Task AGroupNameMustNameOneGroup()
        {
            var instance = await SignIn();
            var name = "Twice " + Guid.NewGuid();
            // Two groups with one name must make find-by-name fail instead of choosing one.
            await CreateGroup(name);
            await CreateGroup(name);

            Assert.Equal("found several groups with the name " + name + ".", await Actions.Fails("FindGroupInAzureActiveDirectory", new { GroupName = name }, instance));
            // A name that matches no group gives its own message, separate from the one for
            // duplicates.
            Assert.Equal("Group with name Nobody not found.", await Actions.Fails("FindGroupInAzureActiveDirectory", new { GroupName = "Nobody" }, instance));
        }

        [Fact]
        public async Task AnExternalUserIsInvited()
        {
            var output = await Actions.Ok("InviteExternalUserToAzureActiveDirectory", new { invitedUserDisplayName = "Guest", invitedUserEmailAddress = "guest@fabrikam.test" }, await SignIn());

            // The output is a redemption URL, and only its fixed prefix is checked.
            Assert.StartsWith("https://login.microsoftonline.com/redeem?rd=", (string)output["Output"]);
        }

        /// <summary>
        /// Each row gives the action name, its fields as JSON (JObject.Parse accepts the single
        /// quotes), and the expected error; they cover empty parameters, UPNs without a domain (a
        /// prefixed one too), a bad e-mail address, and a multi-valued value sent as an array
        /// rather than the object form that works in AttributesAreSetAndReadBack.
        /// </summary>
        [Theory]
        [InlineData("AddMemberToAzureActiveDirectoryGroup", "{UserPrincipalName:'j@dom.test',GroupNameOrID:''}", "Parameter 'GroupNameOrID' is empty.")]
        [InlineData("CreateUserInAzureActiveDirectory", "{UserPrincipalName:'jdoe',UserDisplayName:'J',Password:'p'}", "User principal name has wrong format (upn@domain.com)")]
        [InlineData("FindGroupInAzureActiveDirectory", "{GroupName:''}", "Parameter 'GroupName' is empty.")]
        [InlineData("FindUserInAzureActiveDirectory", "{UserName:''}", "Parameter 'UserName' is empty.")]
        [InlineData("GetAzureActiveDirectoryGroupsWhereUserIsMember", "{UserPrincipalName:''}", "Parameter 'UserPrincipalName' is empty.")]
        [InlineData("GetUserAttributeFromAzureActiveDirectory", "{UserAccountName:'j@dom.test',AttributeName:''}", "Parameter 'AttributeName' is empty.")]
        [InlineData("GetUserMVAttributeFromAzureActiveDirectory", "{UserAccountName:'jdoe',AttributeName:'otherMails'}", "User principal name has wrong format (upn@domain.com)")]
        [InlineData("GetUserManagerFromAzureActiveDirectory", "{UserPrincipalName:'i:0#.f|membership|jdoe'}", "User principal name has wrong format (upn@domain.com)")]
        [InlineData("InviteExternalUserToAzureActiveDirectory", "{invitedUserDisplayName:'J',invitedUserEmailAddress:'jdoe'}", "User email address name has wrong format (should be: upn@domain.com)")]
        [InlineData("RemoveMemberFromAzureActiveDirectoryGroup", "{UserPrincipalName:'',GroupNameOrID:'Sales'}", "Parameter 'UserPrincipalName' is empty.")]
        [InlineData("RemoveUserFromAzureActiveDirectory", "{UserPrincipalName:'jdoe'}", "User principal name has wrong format (upn@domain.com)")]
        [InlineData("SetUserAttributeInAzureActiveDirectory", "{UserAccountName:'j@dom.test',AttributeName:''}", "Parameter 'AttributeName' is empty.")]
        [InlineData("SetUserMVAttributeInAzureActiveDirectory", "{UserAccountName:'j@dom.test',AttributeName:'otherMails',AttributeValue:['a','b']}", "Can't parse property values. The attribute value has incorrect format.")]
        [InlineData("SetUserManagerInAzureActiveDirectory", "{UserPrincipalName:'j@dom.test',ManagerPrincipalName:''}", "Parameter 'ManagerPrincipalName' is empty.")]
        public async Task ActionsCheckTheirInputsBeforeCallingGraph(string className, string fields, string error)
        {
            Assert.Equal(error, await Actions.Fails(className, JObject.Parse(fields), await SignIn()));
        }

        [Fact]
        public async Task ActionsNeedTheToken()
        {
            // No instance id is passed, so there is no signed-in token to find.
            Assert.Equal("For using this action you need specify token for Azure Active Directory", await Actions.Fails("FindUserInAzureActiveDirectory", new { UserName = "j@dom.test" }));
        }
    }
}
