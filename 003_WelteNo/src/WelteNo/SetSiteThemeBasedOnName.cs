/*
 * Applies a composed look, chosen by name, to a SharePoint web. ActionBody loads every item in the
 * web's design catalog and picks the first one whose Name matches Theme. It reads that entry's
 * color palette, font scheme and background image URLs and turns each into a relative URL. In one
 * query it calls ApplyTheme with them and, when the entry has a master page, also sets MasterUrl.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using WelteNo.Common.Administration;
using Microsoft.SharePoint.Client;

namespace WelteNo
{
    public class SetSiteThemeBasedOnNameInput : WFActionInput
    {
        public string Url { get; set; }
        public string Theme { get; set; }
        public string TokenOrLoginPass { get; set; }
    }

    public class SetSiteThemeBasedOnNameOutput : WFActionOutput
    {
    }

    [WFAction(ID = "{F99C92B1-951E-4E40-8BA6-AC6CDB67CE45}")]
    public class SetSiteThemeBasedOnName : DirectActionWF<SetSiteThemeBasedOnNameInput, SetSiteThemeBasedOnNameOutput>, ISPWF
    {

        public string Url { get; protected set; }

        public string Theme { get; protected set; }

        public string TokenOrLoginPass { get; protected set; }

        [WFStoreProperty]
        public string TokenSharePoint { get; protected set; }

        [WFStoreProperty]
        public string TokenSPAutoLogon { get; protected set; }

        [WFStoreProperty]
        public string LoginPassSharePoint { get; protected set; }


        public SetSiteThemeBasedOnName(SetSiteThemeBasedOnNameInput input)
            : base(input)
        {
            Url = input.Url;
            Theme = input.Theme;
            TokenOrLoginPass = input.TokenOrLoginPass;
        }

        /// <summary>
        /// Only Theme is required; Url is passed to CreateSPContext as it is.
        /// </summary>
        protected void ValidateArguments()
        {
            if (string.IsNullOrWhiteSpace(Theme))
            {
                throw new ParameterEmptyException("Theme");
            }
        }

        protected override async Task<SetSiteThemeBasedOnNameOutput> ActionBody()
        {
            ValidateArguments();
            using (var SP = await CreateSPContext(Url))
            {
                #region Query theme entry

                var themeList = SP.web.GetCatalog((int)ListTemplateType.DesignCatalog);
                // The all-items query loads the whole catalog, and the name match is then done on
                // the client.
                var themeItems = themeList.GetItems(CamlQuery.CreateAllItemsQuery());
                await SP.NewQuery().ExecuteQueryAsync(() => SP.cnt.Load(themeItems));

                // The match ignores case, so Theme "office" finds an entry named "Office"; with
                // duplicate names the first item returned wins.
                ListItem themeEntry = themeItems.FirstOrDefault(item => string.Equals(Convert.ToString(item["Name"]), Theme, StringComparison.OrdinalIgnoreCase));
                if (themeEntry == null)
                {
                    throw new Exception("Theme '" + Theme + "' was not found.");
                }

                // The "as" cast gives null when a field is empty or holds another type; that null
                // is then passed on to ApplyTheme.
                var colorValue = themeEntry["ThemeUrl"] as FieldUrlValue;
                var fontValue = themeEntry["FontSchemeUrl"] as FieldUrlValue;
                var imageValue = themeEntry["ImageUrl"] as FieldUrlValue;

                string spColorURL = colorValue != null ? AdministrationHelper.MakeAsRelativeUrl(colorValue.Url) : null;
                string spFontURL = fontValue != null ? AdministrationHelper.MakeAsRelativeUrl(fontValue.Url) : null;
                string backGroundImage = imageValue != null ? AdministrationHelper.MakeAsRelativeUrl(imageValue.Url) : null;

                #endregion

                await SP.NewQuery().ExecuteQueryAsync(() =>
                {
                    // false is passed as ApplyTheme's shareGenerated argument.
                    SP.web.ApplyTheme(spColorURL, spFontURL, backGroundImage, false);
                    // The master page is changed only when the entry has a non-empty
                    // MasterPageUrl; otherwise the web keeps its current master page.
                    if (themeEntry["MasterPageUrl"] != null && themeEntry["MasterPageUrl"].ToString().Length > 0)
                    {
                        SP.web.MasterUrl = AdministrationHelper.MakeAsRelativeUrl((themeEntry["MasterPageUrl"] as FieldUrlValue).Url);
                        SP.web.Update();
                    }
                });
            }

            return new SetSiteThemeBasedOnNameOutput();
        }

    }
}
