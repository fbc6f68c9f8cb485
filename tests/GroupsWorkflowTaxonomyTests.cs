/*
 * Runs SharePoint actions on groups, workflows, term stores, composed looks and user profiles,
 * then reads the outcome back with client object model calls. Most actions go through Actions.Ok
 * or Actions.Fails. Some workflow actions go over HTTP through an ActionsHost started for that
 * call. Actions that need an administration URL run under a workflow instance id, on which
 * SetSPAdminUrl was called first.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using FenmeBex.Activities.Host;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using Microsoft.SharePoint.Client.UserProfiles;
using Microsoft.SharePoint.Client.WorkflowServices;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FenmeBex.Tests
{
    /// <summary>
    /// Groups, workflows, the term store, user profiles and composed looks. A site comes with its default groups and the
    /// workflows of the setting WorkflowSubscriptions (here its default, Approval); a 2010 workflow and the My Site
    /// host's photo folder are made by SharePoint's own client calls (no action makes them); the rest by actions.
    /// </summary>
    public class GroupsWorkflowTaxonomyTests
    {
        /// <summary>
        /// Every action and read in this class targets this site collection, except the user photo
        /// test, which uses the My Site host.
        /// </summary>
        private const string Site = "http://sp.test/sites/groups";
        /// <summary>
        /// Claims login name used as the profile user, the new group owner and the photo owner.
        /// </summary>
        private const string Bob = "i:0#.w|contoso\\bob";

        /// <summary>
        /// Opens a context on Site and lets the callback queue its requests. It runs them with a
        /// single ExecuteQuery and returns what the callback built. The context is disposed before
        /// the caller uses the value.
        /// </summary>
        private static T Read<T>(Func<ClientContext, T> read)
        {
            using (var context = new ClientContext(Site))
            {
                var value = read(context);
                context.ExecuteQuery();
                return value;
            }
        }

        /// <summary>
        /// Runs an action through the actions host, as the farm's proxy calls it.
        /// </summary>
        private static async Task<JObject> ThroughHost(string className, object fields)
        {
            // A new free port per call, so each run gets its own host. The host is disposed when
            // the call returns.
            var prefix = "http://127.0.0.1:" + Actions.FreePort() + "/";
            using (var host = new ActionsHost(prefix))
            using (var client = new HttpClient())
            {
                host.Start();
                // The anonymous object's properties become the action's fields. ClassName gets the
                // "WelteNo." namespace prefix, and TargetUrl is always Site.
                var body = JObject.FromObject(fields);
                body["ClassName"] = "WelteNo." + className;
                body["TargetUrl"] = Site;
                var request = new HttpRequestMessage(HttpMethod.Post, prefix + "api/actions/rundirect") { Content = new StringContent(body.ToString(), Encoding.UTF8, "application/json") };
                // The headers carry the licence flag and the user id for the host.
                request.Headers.Add("hp-licensed", "True");
                request.Headers.Add("hp-userid", Actions.User);
                var output = JObject.Parse(await (await client.SendAsync(request)).Content.ReadAsStringAsync());
                // The host reports success in "Succeded"; the assert message carries the action
                // name and the returned Error.
                Assert.True((bool)output["Succeded"], className + ": " + (string)output["Error"]);
                return output;
            }
        }

        /// <summary>
        /// Returns a new workflow instance id on which Site has been set as the administration URL.
        /// Profile actions must be given this id so that they run with that URL.
        /// </summary>
        private static async Task<Guid> AsAdministrator()
        {
            var instance = Guid.NewGuid();
            await Actions.Ok("SetSPAdminUrl", new { SPAdminUrl = Site }, instance);
            return instance;
        }

        [Fact]
        public async Task GroupSettingsAndOwnerChange()
        {
            // The group is read once, before any change; the asserts below read properties of this
            // same object after the actions have run.
            var group = Read(c => c.Web.SiteGroups.GetByName("groups Members"));
            await Actions.Ok("ChangeSharePointGroupSettings", new { Url = Site, GroupName = "groups Members", AboutMe = "Approves requests", ViewMembership = 1, EditMembership = 2, AllowJoinRequests = 1, AutoAcceptRequests = 2, RequestEmail = "approvers@contoso.com" });
            Assert.Equal(new object[] { "Approves requests", true, true, true, false, "approvers@contoso.com" },
                new object[] { group.Description, group.OnlyAllowMembersViewMembership, group.AllowMembersEditMembership, group.AllowRequestToJoinLeave, group.AutoAcceptRequestToJoinLeave, group.RequestToJoinLeaveEmailSetting });
            // The description must also appear in the Notes field of the group's entry in the site
            // user information list, found by the group's id.
            Assert.Equal("Approves requests", Read(c => c.Web.SiteUserInfoList.GetItemById(group.Id))["Notes"]);

            // Bob's profile is written under an administrator instance before he is made the
            // owner.
            await Actions.Ok("SetSiteUserSingleValueProperty", new { User = Bob, WellKnownField = "Department", Value = "Sales" }, await AsAdministrator());
            await Actions.Ok("ChangeGroupOwner", new { Url = Site, GroupName = "groups Members", Owner = Bob });
            Assert.Equal(Bob, group.Owner.LoginName);

            Assert.Equal("Group 'Auditors' cannot be found.", await Actions.Fails("ChangeSharePointGroupSettings", new { Url = Site, GroupName = "Auditors", AboutMe = "x" }));
        }

        [Fact]
        public async Task WorkflowsStartReportAndTerminate()
        {
            var list = (string)(await Actions.Ok("CreateList", new { Title = "Leave requests", TemplateName = "Custom List", SiteUrl = Site }))["ListUrl"];
            // The item's display form URL is built from the list URL and the item id that
            // CreateListItem returns in "Variable".
            var item = list + "/DispForm.aspx?ID=" + (await Actions.Ok("CreateListItem", new { ListUrl = list, SpecifiedValues = "<Values><Value Name='Title'>Holiday</Value></Values>" }))["Variable"];

            // Type 1 is the kind the termination error below calls a V2013 workflow. The
            // parameters object is passed to the workflow as its start parameters.
            var started = await ThroughHost("StartWorkflow", new { WorkflowName = "Approval", Url = item, Type = 1, WorkflowParameters = new { Reason = "rest" } });
            var id = (string)started["OutputVariable"];
            // The status is read once through the host and, after termination, once directly, so
            // both routes must see the same instance.
            Assert.Equal("Started", (string)(await ThroughHost("GetWorkflowStatus", new { WorkflowID = id }))["Status"]);
            await Actions.Ok("TerminateWorkflow", new { InstanceId = id, Type = 1, Url = item });
            Assert.Equal("Terminated", (string)(await Actions.Ok("GetWorkflowStatus", new { WorkflowID = id }))["Status"]);
            // An unknown instance id must fail, and the id appears in the message.
            Assert.Equal("Could not terminate SharePoint V2013 workflow. Workflow with '" + Guid.Empty + "' ID not found.", await Actions.Fails("TerminateWorkflow", new { InstanceId = Guid.Empty, Type = 1, Url = item }));
            // Publishes a subscription named Leave through the client API, which the next line
            // starts with Type 0.
            Read(c => new WorkflowServicesManager(c, c.Web).GetWorkflowSubscriptionService().PublishSubscription(new WorkflowSubscription(c) { Name = "Leave", PropertyDefinitions = { ["SharePointWorkflowContext"] = "{}" } }));
            await Actions.Ok("StartWorkflow", new { WorkflowName = "Leave", Url = item, Type = 0 });

            var quiet = Guid.NewGuid();
            // Options are stored per instance, so only actions run under quiet stop writing
            // workflow history.
            await Actions.Ok("SetWorkflowOptions", new { LogToWorkflowHistory = false }, quiet);
            // With history logging off, StartWorkflow must return an empty Log.
            Assert.Empty((JArray)(await Actions.Ok("StartWorkflow", new { WorkflowName = "Approval", Url = item, Type = 1 }, quiet))["Log"]);
            // LogToHistory still returns its text as the single Log entry while logging is off.
            Assert.Equal("Sent to the approvers", (string)(await Actions.Ok("LogToHistory", new { Text = "Sent to the approvers" }, quiet))["Log"].Single());
        }

        [Fact]
        public async Task TermStoreGroupsTermSetsAndTerms()
        {
            // Shared store, group and language values, projected into each action's fields below.
            var names = new { TermStoreName = "Default", GroupName = "Products", Language = 1033 };
            var groupGuid = (string)(await Actions.Ok("CreateTaxonomyGroup", names))["GroupGuid"];
            await Actions.Ok("UpdateTaxonomyGroup", new { names.TermStoreName, names.GroupName, Description = "What we sell" });
            var termSet = (string)(await Actions.Ok("CreateTaxonomyTermSet", new { names.TermStoreName, names.GroupName, TermSetName = "Colors", names.Language }))["TermSetGuid"];
            await Actions.Ok("UpdateTaxonomyTermSet", new { names.TermStoreName, names.GroupName, TermSetName = "Colors", Contact = "alice", IsOpen = true, names.Language });
            // TermSetName may be the term set's GUID instead of its name; the update above and the
            // rename below use the name.
            var red = (string)(await Actions.Ok("CreateTaxonomyTerm", new { names.TermStoreName, names.GroupName, TermSetName = termSet, TermName = "Red", names.Language }))["TermGuid"];
            // A name made of '%'-separated segments creates the path Clothes, Shirts, XL. The GUID
            // returned is that of XL, the deepest term.
            var xl = (string)(await Actions.Ok("CreateTaxonomyTerm", new { names.TermStoreName, names.GroupName, TermSetName = termSet, TermName = "%Clothes%Shirts%XL", names.Language }))["TermGuid"];
            await Actions.Ok("UpdateTaxonomyTerm", new { names.TermStoreName, names.GroupName, TermSetName = "Colors", TermName = "Red", NewTermName = "Crimson", Description = "A deep red", IsTagging = true, names.Language });

            var group = Read(c => TaxonomySession.GetTaxonomySession(c).GetDefaultSiteCollectionTermStore().Groups.GetByName("Products"));
            var set = group.TermSets.Single();
            // Only Crimson and Clothes sit at the top of the set, in that order. The first
            // top-level term keeps Red's GUID after the rename, and XL is found three levels down.
            Assert.Equal(new object[] { groupGuid, "What we sell", termSet, "alice", true, "Crimson Clothes", red, xl },
                new object[] { group.Id.ToString(), group.Description, set.Id.ToString(), set.Contact, set.IsOpenForTermCreation, string.Join(" ", set.Terms.Select(t => t.Name)),
                    set.Terms.First().Id.ToString(), set.Terms.GetByName("Clothes").Terms.GetByName("Shirts").Terms.GetByName("XL").Id.ToString() });
            // A single segment after a leading '%' makes a top-level term Shoes with no children.
            var shoes = (string)(await Actions.Ok("CreateTaxonomyTerm", new { names.TermStoreName, names.GroupName, TermSetName = termSet, TermName = "%Shoes", names.Language }))["TermGuid"];
            var shoesTerm = Read(c => TaxonomySession.GetTaxonomySession(c).GetDefaultSiteCollectionTermStore().Groups.GetByName("Products")).TermSets.Single().Terms.GetByName("Shoes");
            Assert.Equal((shoes, 0), (shoesTerm.Id.ToString(), shoesTerm.Terms.Count));

            // The term, the term set and the group are deleted in that order. A second delete of
            // the group must fail with its name in the message.
            await Actions.Ok("DeleteTaxonomyTerm", new { names.TermStoreName, names.GroupName, TermSetName = "Colors", TermName = "Crimson", names.Language });
            await Actions.Ok("DeleteTaxonomyTermSet", new { names.TermStoreName, names.GroupName, TermSetName = "Colors", names.Language });
            await Actions.Ok("DeleteTaxonomyGroup", new { names.TermStoreName, names.GroupName });
            Assert.Equal("Taxonomy term group 'Products' not found.", await Actions.Fails("DeleteTaxonomyGroup", new { names.TermStoreName, names.GroupName }));
        }

        [Fact]
        public async Task TermSetsNeedTheirGroupTermsTheirSetAndLabelsAStoreLanguage()
        {
            // Creating a term set in a group that does not exist fails. Deleting a term set or
            // term that is not there fails with a message naming the missing piece.
            Assert.Equal("Term group 'Services' does not exist.", await Actions.Fails("CreateTaxonomyTermSet", new { TermStoreName = "Default", GroupName = "Services", TermSetName = "Plans", Language = 1033 }));
            await Actions.Ok("CreateTaxonomyGroup", new { TermStoreName = "Default", GroupName = "Regions" });
            await Actions.Ok("CreateTaxonomyTermSet", new { TermStoreName = "Default", GroupName = "Regions", TermSetName = "Europe", Language = 1033 });
            Assert.Equal("Term set 'Asia' not found.", await Actions.Fails("DeleteTaxonomyTermSet", new { TermStoreName = "Default", GroupName = "Regions", TermSetName = "Asia", Language = 1033 }));
            Assert.Equal("The parent term 'Spain' doesn't exist.", await Actions.Fails("DeleteTaxonomyTerm", new { TermStoreName = "Default", GroupName = "Regions", TermSetName = "Europe", TermName = "Spain", Language = 1033 }));

            var german = new { TermStoreName = "Default", GroupName = "Regions", TermSetName = "Europe", Description = "Europa", Language = 1031 };
            // Updating the term set with language 1031 fails until that language is added to the
            // store; the same update then succeeds.
            Assert.Equal("The language 1031 is not a working language of the term store.", await Actions.Fails("UpdateTaxonomyTermSet", german));
            await Actions.Ok("AddLanguageToTermStore", new { TermStoreName = "Default", Language = 1031 });
            await Actions.Ok("UpdateTaxonomyTermSet", german);
        }

        [Fact]
        public async Task SiteThemeIsAppliedByNameAndKeptByTheWeb()
        {
            // The design catalog item pairs the name Ocean with a colour palette and a font
            // scheme. SetSiteThemeBasedOnName finds the item by that name.
            await Actions.Ok("CreateListItem", new { ListUrl = Site + "/_catalogs/design", SpecifiedValues = "<Values><Value Name='Name'>Ocean</Value><Value Name='ThemeUrl'>/_catalogs/theme/15/ocean.spcolor</Value><Value Name='FontSchemeUrl'>/_catalogs/theme/15/fontscheme003.spfont</Value></Values>" });
            await Actions.Ok("SetSiteThemeBasedOnName", new { Url = Site, Theme = "Ocean" });
            var theme = Read(c => c.Web.ThemeInfo);
            // No background image is given in the item, so the applied theme has none.
            Assert.Equal(new[] { "/_catalogs/theme/15/ocean.spcolor", "/_catalogs/theme/15/fontscheme003.spfont", null }, new[] { theme.ColorPaletteUrl, theme.FontSchemeUrl, theme.ThemeBackgroundImageUri });
        }

        [Fact]
        public async Task UserProfileProperties()
        {
            var admin = await AsAdministrator();
            await Actions.Ok("SetSiteUserSingleValueProperty", new { User = Bob, WellKnownField = "Department", Value = "Sales" }, admin);
            // WellKnownField "!Custom" makes the action write the property named in Property. Each
            // property of Values becomes one value.
            await Actions.Ok("SetSiteUserMultiValuedProperty", new { User = Bob, WellKnownField = "!Custom", Property = "SPS-Skills", Values = new { a = "C#", b = "SQL" } }, admin);
            // The multi-valued property reads back as its values joined by '|', in the order a, b.
            Assert.Equal("Sales C#|SQL", Read(c => new PeopleManager(c).GetUserProfilePropertyFor(Bob, "Department")).Value + " " + Read(c => new PeopleManager(c).GetUserProfilePropertyFor(Bob, "SPS-Skills")).Value);
        }

        [Fact]
        public async Task UserPhotoIsUploadedToTheMySiteHost()
        {
            const string mySite = "http://sp.test/my";
            using (var context = new ClientContext(mySite))
            {
                // The photo folder is created on the My Site host with client calls.
                context.Web.RootFolder.Folders.Add("User Photos/Profile Pictures");
                context.ExecuteQuery();
            }
            var photoUrl = "http://127.0.0.1:" + Actions.FreePort() + "/";
            using (var server = new HttpListener())
            {
                server.Prefixes.Add(photoUrl);
                server.Start();
                // Serves a 120 by 90 PNG for exactly two requests. Awaiting served below means the
                // test does not finish until the action has downloaded the URL twice.
                var served = Task.Run(async () =>
                {
                    for (var downloads = 0; downloads < 2; downloads++)
                    {
                        var request = await server.GetContextAsync();
                        using (var photo = new Bitmap(120, 90))
                            photo.Save(request.Response.OutputStream, ImageFormat.Png);
                        request.Response.Close();
                    }
                });
                var instance = Guid.NewGuid();
                // The administration URL points at the My Site host, so the photo is stored there
                // and not on Site.
                await Actions.Ok("SetSPAdminUrl", new { SPAdminUrl = mySite }, instance);
                await Actions.Ok("SetUserPhoto", new { Url = photoUrl + "bob.png", User = Bob }, instance);
                await served;
            }
            var picture = Read(c => new PeopleManager(c).GetUserProfilePropertyFor(Bob, "PictureURL")).Value;
            // The file name is the login with ':', '#', '.', '|' and the backslash each turned
            // into '_', followed by "_MThumb.jpg". For example "i:0#.w" becomes "i_0__w".
            Assert.Equal(mySite + "/User Photos/Profile Pictures/i_0__w_contoso_bob_MThumb.jpg", picture);
        }
    }
}
