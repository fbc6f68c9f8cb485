/*
 * Tests the SharePoint list and site actions through the Actions helpers. Results are checked both
 * in the action outputs and by reading back through a ClientContext. NewList, NewItem and
 * FieldValue wrap CreateList, CreateListItem and GetFieldValue. Items are addressed by a
 * DispForm.aspx?ID= URL built from the returned id, and each test uses its own list title so the
 * tests' items do not mix.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FenmeBex.Tests
{
    public class SharePointListActionsTests
    {
        /// <summary>
        /// The list URL is absolute, e.g. Site + "/Lists/Orders" for the title "Orders".
        /// </summary>
        private static async Task<string> NewList(string title, string template = "Custom List")
        {
            return (string)(await Actions.Ok("CreateList", new { Title = title, TemplateName = template }))["ListUrl"];
        }

        private static async Task<string> NewItem(string listUrl, string title)
        {
            // "Variable" holds the new item's id, which becomes a display-form URL such as
            // ".../Lists/Orders/DispForm.aspx?ID=2".
            var id = (string)(await Actions.Ok("CreateListItem", new { ListUrl = listUrl, SpecifiedValues = "<Values><Value Name='Title'>" + title + "</Value></Values>" }))["Variable"];
            return listUrl + "/DispForm.aspx?ID=" + id;
        }

        private static async Task<string> FieldValue(string itemUrl, string field)
        {
            return (string)(await Actions.Ok("GetFieldValue", new { ListItemUrl = itemUrl, Field = field }))["Variable"];
        }

        [Fact]
        public async Task ItemsAreCreatedFoundReadUpdatedAndDeleted()
        {
            var list = await NewList("Orders");
            Assert.Equal(Actions.Site + "/Lists/Orders", list);
            await NewItem(list, "First");
            var second = await NewItem(list, "Second");

            // Output is an object keyed by item id whose values are item URLs; Single also proves
            // that exactly one item matched.
            var found = (JObject)(await Actions.Ok("FindListItemCaml", new { Url = list, CamlQuery = "<Where><Eq><FieldRef Name='Title'/><Value Type='Text'>Second</Value></Eq></Where>" }))["Output"];
            Assert.Equal(second, (string)found.Properties().Single().Value);
            Assert.Equal("Second", await FieldValue(second, "Title"));

            // "<View/>" has no Where clause, so every item in the list is renamed.
            await Actions.Ok("LoopAndUpdateListItems", new { ListUrl = list, CamlQuery = "<View/>", SpecifiedValues = "<Values><Value Name='Title'>Renamed</Value></Values>" });
            Assert.Equal("Renamed", await FieldValue(second, "Title"));

            await Actions.Ok("DeleteListItemAtUrl", new { SpecifiedUrl = second });
            // Once the item is deleted, reading a field from its URL fails.
            await Actions.Fails("GetFieldValue", new { ListItemUrl = second, Field = "Title" });
            // Run is used here because the error is read from "Error" and compared with the full
            // list URL.
            var missing = await Actions.Run("CreateListItem", new { ListUrl = Actions.Site + "/Lists/Missing", SpecifiedValues = "<Values/>" });
            Assert.Equal("List not found at " + Actions.Site + "/Lists/Missing", (string)missing["Error"]);
        }

        [Fact]
        public async Task ItemsAreRejectedApprovedAndCopied()
        {
            var item = await NewItem(await NewList("Requests"), "Leave");
            await Actions.Ok("RejectItem", new { ListItemUrl = item, SpecifiedComment = "No" });
            // Rejection sets _ModerationStatus to "1", and approval below sets it back to "0".
            Assert.Equal("1", await FieldValue(item, "_ModerationStatus"));
            await Actions.Ok("ApproveItem", new { ListItemUrl = item, SpecifiedComment = "Fine" });
            Assert.Equal("0", await FieldValue(item, "_ModerationStatus"));

            // The copy's URL has the "/1_.000" form, because it is the first item in the new
            // Archive list.
            var copy = (string)(await Actions.Ok("CopyListItem", new { ListItemUrl = item, TargetListUrl = await NewList("Archive") }))["OutputUrl"];
            Assert.Equal(Actions.Site + "/Lists/Archive/1_.000", copy);
            // The approval comment "Fine" travels with the copy.
            Assert.Equal("Fine", await FieldValue(copy, "_ModerationComments"));
        }

        [Fact]
        public async Task CamlQueriesFilterCombineAndLimit()
        {
            var list = await NewList("Numbers");
            foreach (var title in new[] { "one", "two", "three", "four" })
                await NewItem(list, title);

            // Joins the matched item ids in the order returned; a rowLimit of 0 is sent when no
            // limit is given.
            async Task<string> Ids(string caml, int rowLimit = 0)
            {
                var found = (JObject)(await Actions.Ok("FindListItemCaml", new { Url = list, CamlQuery = caml, RowLimit = rowLimit }))["Output"];
                return string.Join(",", found.Properties().Select(p => p.Name));
            }

            // Items 1 to 4 are one, two, three, four; BeginsWith "T" matches "two" and "three"
            // despite the lower-case titles, giving "2,3".
            Assert.Equal("2,3", await Ids("<Where><BeginsWith><FieldRef Name='Title'/><Value Type='Text'>T</Value></BeginsWith></Where>"));
            // Contains "ne" matches "one" (1), and ID >= 4 adds "four" (4), so the Or gives "1,4".
            Assert.Equal("1,4", await Ids("<Where><Or><Contains><FieldRef Name='Title'/><Value Type='Text'>ne</Value></Contains><Geq><FieldRef Name='ID'/><Value Type='Counter'>4</Value></Geq></Or></Where>"));
            // ID > 2 leaves 3 and 4, and excluding "four" leaves only 3.
            Assert.Equal("3", await Ids("<Where><And><Gt><FieldRef Name='ID'/><Value Type='Integer'>2</Value></Gt><Neq><FieldRef Name='Title'/><Value Type='Text'>four</Value></Neq></And></Where>"));
            // Every item has a title, so IsNull matches none and the result is empty.
            Assert.Equal("", await Ids("<Where><IsNull><FieldRef Name='Title'/></IsNull></Where>"));
            // IsNotNull matches all four items, and a RowLimit of 2 keeps the first two.
            Assert.Equal("1,2", await Ids("<Where><IsNotNull><FieldRef Name='Title'/></IsNotNull></Where>", 2));
        }

        [Fact]
        public async Task ListsAndItemsGiveTheirUrls()
        {
            var list = await NewList("Links");
            var item = await NewItem(list, "Home");
            using (var context = new ClientContext(Actions.Site))
            {
                var node = context.Web.GetList(list);
                context.Load(node);
                context.ExecuteQuery();
                // DisplayForm 2 gives the list's server-relative NewForm.aspx URL, and DisplayForm
                // 3 gives the item's "/1_.000" URL below.
                Assert.Equal("/sites/wf/Lists/Links/NewForm.aspx", (string)(await Actions.Ok("GetListUrl", new { ListId = node.Id.ToString(), DisplayForm = 2 }))["Variable"]);
                Assert.Equal("/sites/wf/Lists/Links/1_.000", (string)(await Actions.Ok("GetListItemUrl", new { ListId = node.Id.ToString(), ItemId = 1, DisplayForm = 3 }))["Variable"]);
            }
            Assert.Equal("Home", await FieldValue(item, "Title"));
        }

        [Fact]
        public async Task SiteColumnsAndContentTypesReachLists()
        {
            await Actions.Ok("CreateSiteColumn", new { FieldCaml = "<Field Type='Number' Name='Budget' DisplayName='Budget' Group='Finance'/>" });
            // Reusing the internal name "Budget" fails even though the type differs.
            Assert.Contains("duplicate field name", (string)(await Actions.Run("CreateSiteColumn", new { FieldCaml = "<Field Type='Text' Name='Budget'/>" }))["Error"]);
            // Parent "0x01" makes Project a child of that content type, so its id starts with
            // "0x0100" as checked below.
            await Actions.Ok("CreateContentType", new { Title = "Project", ParentName = "0x01", GroupName = "Finance", Description = "Projects" });
            await Actions.Ok("AddExistingColumnToContentType", new { Title = "Budget", ContentTypeName = "Project" });
            var list = await NewList("Projects");
            await Actions.Ok("AddListContentType", new { ListUrl = list, ContentTypeName = "Project" });

            using (var context = new ClientContext(Actions.Site))
            {
                var contentTypes = context.Web.GetList(list).ContentTypes;
                context.Load(contentTypes);
                context.ExecuteQuery();
                var project = contentTypes.Single(c => c.Name == "Project");
                Assert.StartsWith("0x0100", project.StringId);
                Assert.Contains(project.FieldLinks, f => f.Name == "Budget");
            }
            // Budget can be set because the Project content type brought that column into the
            // list.
            var item = (string)(await Actions.Ok("CreateListItem", new { ListUrl = list, SpecifiedValues = "<Values><Value Name='Title'>Bridge</Value><Value Name='Budget'>1200</Value></Values>" }))["Variable"];
            Assert.Equal("1200", await FieldValue(list + "/DispForm.aspx?ID=" + item, "Budget"));
            Assert.Equal("Parameter 'ContentTypeName' is empty.", await Actions.Fails("AddListContentType", new { ListUrl = list }));
        }

        [Fact]
        public async Task AListIsDeletedByItsUrl()
        {
            var list = await NewList("Outdated");
            await Actions.Ok("DeleteEntireSharePointList", new { SpecifiedUrl = list });
            // After the deletion, adding an item to the same URL reports the list as missing.
            Assert.Equal("List not found at " + list, (string)(await Actions.Run("CreateListItem", new { ListUrl = list, SpecifiedValues = "<Values/>" }))["Error"]);
            Assert.Equal("Parameter 'SpecifiedUrl' is empty.", await Actions.Fails("DeleteEntireSharePointList", new { SpecifiedUrl = "" }));
        }

        [Fact]
        public async Task SiteSettingsAreChanged()
        {
            using (new ClientContext(Actions.Site + "/team")) { }
            await Actions.Ok("SetSPAdminUrl", new { SPAdminUrl = "http://sp.test/admin" });
            await Actions.Ok("RenameSiteAtUrl", new { Url = Actions.Site + "/team", Title = "Team" });
            await Actions.Ok("SetMasterPage", new { SiteUrl = Actions.Site + "/team", PageUrl = "/_catalogs/masterpage/oslo.master" });
            // Settings 1 and 1 put a "Team" link on both the top link bar and the quick launch of
            // the parent site, checked below.
            await Actions.Ok("SetSharePointWebNavOptions", new { Url = Actions.Site + "/team", DisplayOnTopLinkBar = 1, DisplayOnQuickLaunch = 1, InheritTopLinkBar = 0 });
            Assert.Equal("Parameter 'Url' is empty.", await Actions.Fails("SetSharePointWebNavOptions", new { DisplayOnTopLinkBar = 1 }));
            // The theme is an item in the design catalog, found by its Name; "Dusk" has no such
            // item.
            await Actions.Ok("CreateListItem", new { ListUrl = Actions.Site + "/team/_catalogs/design", SpecifiedValues = "<Values><Value Name='Name'>Sunset</Value><Value Name='ThemeUrl'>/_catalogs/theme/15/sunset.spcolor</Value></Values>" });
            await Actions.Ok("SetSiteThemeBasedOnName", new { Url = Actions.Site + "/team", Theme = "Sunset" });
            Assert.Equal("Theme 'Dusk' was not found.", (string)(await Actions.Run("SetSiteThemeBasedOnName", new { Url = Actions.Site + "/team", Theme = "Dusk" }))["Error"]);
            using (var context = new ClientContext(Actions.Site + "/team"))
            {
                context.Load(context.Web);
                context.ExecuteQuery();
                // The rename and the master page change are read back from the /team web itself.
                Assert.Equal("Team", context.Web.Title);
                Assert.Equal("/_catalogs/masterpage/oslo.master", context.Web.MasterUrl);
            }
            using (var context = new ClientContext(Actions.Site))
            {
                var navigation = context.Web.Navigation;
                context.Load(navigation.TopNavigationBar);
                context.Load(navigation.QuickLaunch);
                context.ExecuteQuery();
                // The links use the web's new title "Team" and its absolute URL.
                Assert.Contains(navigation.TopNavigationBar, n => n.Title == "Team" && n.Url == Actions.Site + "/team");
                Assert.Contains(navigation.QuickLaunch, n => n.Title == "Team" && n.Url == Actions.Site + "/team");
            }
            // A DisplayOnQuickLaunch of 2 removes the link from the quick launch again.
            await Actions.Ok("SetSharePointWebNavOptions", new { Url = Actions.Site + "/team", DisplayOnTopLinkBar = 0, DisplayOnQuickLaunch = 2, InheritTopLinkBar = 0 });
            using (var context = new ClientContext(Actions.Site))
            {
                context.Load(context.Web.Navigation.QuickLaunch);
                context.ExecuteQuery();
                Assert.DoesNotContain(context.Web.Navigation.QuickLaunch, n => n.Url == Actions.Site + "/team");
            }
        }
    }
}
