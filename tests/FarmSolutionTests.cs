/*
 * Exercises the farm solution's feature receivers, licensing, administration page, token service
 * and conversion service against an in-process farm object. Each test activates or deactivates a
 * receiver through StandInFarm, or calls a service directly, and then reads the result back from
 * the farm, web application or web objects. Settings written by one component, such as the app
 * URL, are read back through AppProperties.Restore.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using FenmeBex.Activities.DTO;
using FenmeBex.Activities.HWE2013;
using FenmeBex.Activities.HWE2013.Example;
using FenmeBex.Activities.HWE2013.Features.HWE2013;
using FenmeBex.Activities.HWE2013.Licensing;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Newtonsoft.Json.Linq;
using WelteNo.Features.HWE2013CA;
using WelteNo.Features.HWE2013WebActivation;
using WelteNo.Features.NewActions;
using Xunit;

namespace FenmeBex.Tests
{
    /// <summary>
    /// The farm solution (002) on the stand-in farm. SPFarm.Local and SPContext.Current are process-wide, so these
    /// tests stay in one class and run one after another.
    /// </summary>
    public class FarmSolutionTests
    {
        /// <summary>
        /// XPath of the modules section in web.config. The module entry is looked up under this
        /// path, and the section's children are counted under it.
        /// </summary>
        private const string ModulesPath = "/configuration/system.webServer/modules";

        /// <summary>
        /// xUnit creates a new class instance for each test, so every test starts from a new farm
        /// with one web application holding only its root site.
        /// </summary>
        private readonly StandInFarm sp = new StandInFarm();

        [Fact]
        public void WebApplicationFeatureAddsModuleProxyLibraryAndAdminSiteAndTakesThemAway()
        {
            // Activation must add three things: the module entry in web.config, exactly one proxy
            // library, and a tenant administration site at /sites/hweadmincenter.
            StandInFarm.Activate(new HWE2013EventReceiver(), sp.WebApplication);
            Assert.NotNull(sp.WebApplication.WebConfig.SelectSingleNode(ModulesPath + "/add[@name='HWEAuthModule']"));
            Assert.Single(sp.WebApplication.ClientCallableSettings.ProxyLibraries);
            Assert.Equal(SPAdministrationSiteType.TenantAdministration, sp.WebApplication.Sites.Single(s => s.ServerRelativeUrl == "/sites/hweadmincenter").AdministrationSiteType);

            // Deactivation must undo all three, leaving an empty modules section, no proxy
            // libraries and only the root site.
            StandInFarm.Deactivate(new HWE2013EventReceiver(), sp.WebApplication);
            Assert.Empty(sp.WebApplication.WebConfig.SelectSingleNode(ModulesPath).ChildNodes);
            Assert.Empty(sp.WebApplication.ClientCallableSettings.ProxyLibraries);
            Assert.Equal("/", sp.WebApplication.Sites.Single().ServerRelativeUrl);
        }

        [Fact]
        public void DeactivationRemovesTheModuleEntryAnEarlierProcessSaved()
        {
            // This entry is seeded as if an earlier process had saved it. The receiver instance
            // that deactivates is new, so it can only find the entry through the saved
            // modifications collection.
            sp.WebApplication.WebConfigModifications.Add(new SPWebConfigModification { Owner = HWEAuthentication.NAME, Name = "add[@name='HWEAuthModule']", Path = ModulesPath, Value = "<add name='HWEAuthModule' />" });
            StandInFarm.Deactivate(new HWE2013EventReceiver(), sp.WebApplication);
            Assert.Empty(sp.WebApplication.WebConfigModifications);
        }

        [Fact]
        public void CentralAdministrationFeatureSavesTheInstallersAppUrlInEveryWebApplication()
        {
            // The installer leaves the app URL as a farm property. Activating the Central
            // Administration feature must consume it, removing the key, and copy it into both
            // Central Administration and the web application.
            sp.Farm.Properties["HWE2013_AppUrl"] = "http://127.0.0.1:8080/";
            StandInFarm.Activate(new HWE2013CAEventReceiver(), sp.Farm);
            Assert.False(sp.Farm.Properties.ContainsKey("HWE2013_AppUrl"));
            Assert.Equal("http://127.0.0.1:8080/", AppProperties.Restore(sp.CentralAdministration).AppPath);
            Assert.Equal("http://127.0.0.1:8080/", AppProperties.Restore(sp.WebApplication).AppPath);
        }

        [Fact]
        public void CentralAdministrationFeatureSavesNothingForAValueThatIsNotAUrl()
        {
            // A value that does not parse as a URL is still removed from the farm, but nothing is
            // written to any web application.
            sp.Farm.Properties["HWE2013_AppUrl"] = "not a url";
            StandInFarm.Activate(new HWE2013CAEventReceiver(), sp.Farm);
            Assert.False(sp.Farm.Properties.ContainsKey("HWE2013_AppUrl"));
            Assert.Empty(sp.WebApplication.Properties);
        }

        [Fact]
        public void WebFeatureGrantsTheAppPrincipalAndTakesBackTheWebRight()
        {
            var web = new SPWeb(sp.RootSite);
            // The principal is registered under Globals.ClientId. Activation looks it up in the
            // farm's app principals, as the next test shows by failing when it is absent.
            var principal = new SPAppPrincipal(SPAppPrincipalIdentityProvider.External, SPAppPrincipalName.CreateFromAppPrincipalIdentifier(Globals.ClientId));
            sp.Farm.AppPrincipals.Add(principal);

            // Activation grants full control on both the web and its site collection, and marks
            // the web as app-only.
            StandInFarm.Activate(new HWE2013WebActivationEventReceiver(), web);
            Assert.Equal(SPAppPrincipalPermissionKind.FullControl, principal.Permissions[web]);
            Assert.Equal(SPAppPrincipalPermissionKind.FullControl, principal.Permissions[sp.RootSite]);
            Assert.Contains(web, principal.AppOnlyWebs);

            // Only the web's permission is checked after deactivation; the site collection's grant
            // is not asserted.
            StandInFarm.Deactivate(new HWE2013WebActivationEventReceiver(), web);
            Assert.False(principal.Permissions.ContainsKey(web));
        }

        [Fact]
        public void WebFeatureFailsWithoutTheAppPrincipal()
        {
            // Nothing is added to AppPrincipals here, so activation must throw SPException rather
            // than grant anything.
            var error = Assert.Throws<SPException>(() => StandInFarm.Activate(new HWE2013WebActivationEventReceiver(), new SPWeb(sp.RootSite)));
            Assert.Equal("HarePoint Workflow Extension app principal not found.", error.Message);
        }

        [Fact]
        public void NewActionsFeatureReactivatesTheActionFilesFeatureAndTakesItAway()
        {
            var actionFiles = new Guid("b8d3fc00-49a7-4d9b-8972-eb20f786d18d");
            var web = new SPWeb(sp.RootSite);
            // The web starts with two features. After activation only the action files feature may
            // remain, and after deactivation none remain.
            web.Features.Add(new Guid("b85faec3-021d-4f7e-8396-f32c302176e6"));
            web.Features.Add(actionFiles);

            StandInFarm.Activate(new NewActionsEventReceiver(), web);
            Assert.Equal(actionFiles, web.Features.Single().DefinitionId);

            StandInFarm.Deactivate(new NewActionsEventReceiver(), web);
            Assert.Empty(web.Features);
        }

        [Fact]
        public void FreshInstallIsAThirtyDayTrial()
        {
            // Nothing has been saved yet, so Restore yields a new licence: a trial with all 30
            // days left and no violation.
            var licence = AppProperties.Restore(sp.WebApplication).LicenseInfo;
            Assert.Equal(State.Trial, licence.State);
            Assert.Equal(30, licence.TrialDaysLeft);
            Assert.False(licence.Violation);
        }

        [Fact]
        public void SavedInstallationThirtyOneDaysAgoIsExpiredAndViolated()
        {
            var settings = AppProperties.Restore(sp.WebApplication);
            // The install time is moved back 31 days, and Update saves it so that the next Restore
            // reads it back. With a 30-day trial the days left come out as 0, not -1.
            settings.LicenseInfo.InstallationTime = DateTime.Now.AddDays(-31);
            settings.Update(sp.WebApplication);

            var licence = AppProperties.Restore(sp.WebApplication).LicenseInfo;
            Assert.Equal(State.Expired, licence.State);
            Assert.Equal(0, licence.TrialDaysLeft);
            Assert.True(licence.Violation);
        }

        [Fact]
        public void EveryKeyIsRejected()
        {
            // The key list and install time go straight into the constructor. The key must not be
            // accepted: the type stays None, the count stays 0 and no keys are kept.
            var licence = new LicenseInfo(new[] { "HWE-TYPED-KEY-0001", "Server" }, DateTime.Now);
            Assert.Equal(LicenseType.None, licence.Type);
            Assert.Equal(0, licence.Count);
            Assert.Empty(licence.Keys);
        }

        [Fact]
        public void ServersOfTheDeployedSolutionDoNotCountAgainstTheTrial()
        {
            // The farm's first solution already lists one server. Adding a second gives a count of
            // 2, and the licence must still be a trial without violation.
            sp.Farm.Solutions[0].DeployedServers.Add("SP02");
            var licence = new LicenseInfo();
            Assert.Equal(2, licence.DeployedServersCount);
            Assert.Equal(State.Trial, licence.State);
            Assert.False(licence.Violation);
        }

        [Fact]
        public void AdminPageSaveRejectsTheTypedKeyAndSavesTheAppUrlInEveryWebApplication()
        {
            // The page reads its context from the Central Administration application opened here.
            // Post submits the key box and the app URL in one save.
            sp.OpenIn(sp.CentralAdministration);
            var page = new AdministrationSettingsForm();
            page.Post("HWE-TYPED-KEY-0001", "http://127.0.0.1:1/app");

            // The save rejects the key but still stores the URL. The page text reports both
            // outcomes, and the trial line is unchanged at 30 days.
            Assert.Equal("HWE-TYPED-KEY-0001 key is invalid and was not accepted.", page.ChangesOfLicense);
            Assert.Equal("Trial mode: 30 days left.", page.Trial);
            Assert.Equal("http://127.0.0.1:1/app", AppProperties.Restore(sp.CentralAdministration).AppPath);
            Assert.Equal("http://127.0.0.1:1/app", AppProperties.Restore(sp.WebApplication).AppPath);
        }

        [Fact]
        public async Task TokenServiceIssuesContainersDirectlyAndOverItsHost()
        {
            // LoginPassToken returns a result whose Data is a serialized container. Parsing it
            // gives the type back, and the credentials as JSON.
            var login = HPContainer.Parse(new TokenService().LoginPassToken("alice", "secret").Data);
            Assert.Equal(ContainerType.LoginPass, login.Type);
            Assert.Equal("{\"Login\":\"alice\",\"Password\":\"secret\"}", login.Data);

            // The host is opened on a free loopback port. The operation is then called by posting
            // JSON to its name under the service address.
            var address = new Uri("http://127.0.0.1:" + Actions.FreePort() + "/_vti_bin/HWE2013/token.svc");
            var host = new TokenServiceHost(typeof(TokenService), address);
            host.Open();
            try
            {
                using (var client = new HttpClient())
                {
                    var answer = await client.PostAsync(address + "/PrintNodeToken", new StringContent("{\"apiKey\":\"printnode-key\"}", Encoding.UTF8, "application/json"));
                    // The answer wraps the operation's result in a property named after the
                    // operation plus "Result".
                    var result = JObject.Parse(await answer.Content.ReadAsStringAsync())["PrintNodeTokenResult"];
                    Assert.True((bool)result["success"]);
                    Assert.Equal("printnode-key", HPContainer.Parse((string)result["data"]).Data);
                }
            }
            finally
            {
                // Closing in finally releases the port even when an assertion above fails.
                host.Close();
            }
        }

        [Fact]
        public void TokenServiceAnswersErrorsInItsResult()
        {
            var tokens = new TokenService();
            // Bad input does not throw. The message comes back in Data, and a login of one space
            // counts as empty.
            Assert.Equal("Login can't be empty.", tokens.LoginPassToken(" ", "secret").Data);
            Assert.Equal("ApiKey can't be empty.", tokens.PrintNodeToken("").Data);
            Assert.False(tokens.SPAccessToken().Success);
        }

        [Fact]
        public void SharePointServiceStartsAConversionJobAndReportsIt()
        {
            // The job id returned by StartConversionJob is what the status and error queries take,
            // together with the site URL.
            var service = new SharePointService();
            Assert.True(service.Ping());
            var jobId = service.StartConversionJob(new StartConversionSettings { SourceDocumentUrl = "http://sp.test/Docs/a.docx", TargetDocumentUrl = "http://sp.test/Docs/a.pdf" });
            Assert.Equal("InProgress", service.ConversionJobStatus("http://sp.test/", jobId));
            Assert.Empty(service.ConversionJobErrors("http://sp.test/", jobId));
        }

        [Fact]
        public void ConversionNeedsWordAutomationAndAKnownFormat()
        {
            var service = new SharePointService();
            var settings = new StartConversionSettings { SourceDocumentUrl = "http://sp.test/Docs/a.docx", TargetDocumentUrl = "http://sp.test/Docs/a.odt", TargetFormat = "odt" };
            // The format is checked while the default proxies are still present, so this failure
            // comes from the format alone.
            Assert.Equal("The specified output format 'odt' is not supported.", Assert.Throws<Exception>(() => service.StartConversionJob(settings)).Message);

            // Clearing the default proxies removes the Word Automation proxy, so even the
            // supported pdf format must now fail.
            sp.WebApplication.ServiceApplicationProxyGroup.DefaultProxies.Clear();
            settings.TargetFormat = "pdf";
            Assert.StartsWith("No Word Automation Service", Assert.Throws<Exception>(() => service.StartConversionJob(settings)).Message);
        }
    }
}
