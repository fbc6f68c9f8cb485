/*
 * Runs the solution's features, admin page and services in sequence against one StandInFarm and
 * prints what each step leaves behind. The StandInFarm constructor sets SPFarm.Local and
 * SPContext.Current, and OpenIn later moves SPContext.Current, so the order of the steps matters.
 * The admin page runs after switching to Central Administration, and the services run after
 * switching back. Settings are read anew with AppProperties.Restore after each change rather than
 * from an earlier object, so the output reflects what was stored.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using FenmeBex.Activities.DTO;
using FenmeBex.Activities.HWE2013.Features.HWE2013;
using FenmeBex.Activities.HWE2013.Licensing;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using WelteNo.Features.HWE2013CA;
using WelteNo.Features.HWE2013WebActivation;
using WelteNo.Features.NewActions;

namespace FenmeBex.Activities.HWE2013.Example
{
    public static class Program
    {
        public const string DefaultAppPath = "http://127.0.0.1:8080/";

        /// <summary>
        /// Runs each job of the farm solution on a stand-in farm; ULS lines go to the console. The argument is the actions web application's URL
        /// (default the Host's, http://127.0.0.1:8080/).
        /// </summary>
        public static void Main(string[] args)
        {
            // A first command-line argument replaces DefaultAppPath; any further arguments are
            // ignored.
            var appPath = args.Length > 0 ? args[0] : DefaultAppPath;
            // Added before any receiver runs, so trace written during activation is already
            // captured.
            Trace.Listeners.Add(new TextWriterTraceListener(Console.Out));
            var sp = new StandInFarm();

            Console.WriteLine("== Fresh install");
            ShowLicence(AppProperties.Restore(sp.WebApplication).LicenseInfo);

            Console.WriteLine("== HWE2013CA activated with the installer's farm property HWE2013_AppUrl=" + appPath);
            // Written before Activate so the value is already in the farm's properties when the
            // receiver runs; the three lines after it show where the value ends up.
            sp.Farm.Properties["HWE2013_AppUrl"] = appPath;
            // Activate wraps the receiver in an SPFeature whose id is the receiver type's GUID and
            // whose parent is the object passed, then calls FeatureActivated.
            StandInFarm.Activate(new HWE2013CAEventReceiver(), sp.Farm);
            Console.WriteLine("AppPath restored from Central Administration: " + AppProperties.Restore(sp.CentralAdministration).AppPath);
            Console.WriteLine("AppPath restored from the web application: " + AppProperties.Restore(sp.WebApplication).AppPath);
            Console.WriteLine("HWE2013_AppUrl left in the farm: " + sp.Farm.Properties.ContainsKey("HWE2013_AppUrl"));

            Console.WriteLine("== HWE2013 activated on the web application");
            StandInFarm.Activate(new HWE2013EventReceiver(), sp.WebApplication);
            ShowWebApplication(sp.WebApplication);
            Console.WriteLine("== HWE2013 deactivated");
            // A new receiver instance of the same type yields the same feature id, since the id
            // comes from the type's GUID.
            StandInFarm.Deactivate(new HWE2013EventReceiver(), sp.WebApplication);
            ShowWebApplication(sp.WebApplication);

            var web = new SPWeb(sp.RootSite);
            var principal = new SPAppPrincipal(SPAppPrincipalIdentityProvider.External, SPAppPrincipalName.CreateFromAppPrincipalIdentifier(Globals.ClientId));
            // The principal is added to the farm before activation; ShowGrants then reads its
            // permissions and app-only webs after activating and again after deactivating.
            sp.Farm.AppPrincipals.Add(principal);
            Console.WriteLine("== HWE2013WebActivation activated on the root web (app principal " + Globals.ClientId + " registered)");
            StandInFarm.Activate(new HWE2013WebActivationEventReceiver(), web);
            ShowGrants(principal);
            Console.WriteLine("== HWE2013WebActivation deactivated");
            StandInFarm.Deactivate(new HWE2013WebActivationEventReceiver(), web);
            ShowGrants(principal);

            Console.WriteLine("== NewActions activated on the root web");
            StandInFarm.Activate(new NewActionsEventReceiver(), web);
            Console.WriteLine("Active features: " + string.Join(", ", web.Features.Select(f => f.DefinitionId)));
            Console.WriteLine("== NewActions deactivated");
            StandInFarm.Deactivate(new NewActionsEventReceiver(), web);
            Console.WriteLine("Active features: " + string.Join(", ", web.Features.Select(f => f.DefinitionId)));

            Console.WriteLine("== Admin page in Central Administration: opened");
            // OpenIn sets SPContext.Current to the first site of Central Administration, and it
            // stays there until the next OpenIn at the services step.
            sp.OpenIn(sp.CentralAdministration);
            var page = new AdministrationSettingsForm();
            page.Get();
            Console.WriteLine(page);
            Console.WriteLine("== Admin page: OK with a typed licence key");
            // A new form is used for the POST, so nothing the GET left in the controls carries
            // over.
            page = new AdministrationSettingsForm();
            page.Post("HWE-TYPED-KEY-0001", appPath);
            Console.WriteLine(page);

            Console.WriteLine("== Installed 31 days ago");
            var settings = AppProperties.Restore(sp.WebApplication);
            // Moving InstallationTime 31 days back and saving it with Update lets the restored
            // licence show how state, trial days and Violation change for an older install.
            settings.LicenseInfo.InstallationTime = DateTime.Now.AddDays(-31);
            settings.Update(sp.WebApplication);
            ShowLicence(AppProperties.Restore(sp.WebApplication).LicenseInfo);

            Console.WriteLine("== TokenService");
            var tokens = new TokenService();
            ShowToken("LoginPassToken(alice, secret)", tokens.LoginPassToken("alice", "secret"));
            ShowToken("PrintNodeToken(printnode-api-key)", tokens.PrintNodeToken("printnode-api-key"));
            ShowToken("SPAccessToken() outside a WCF call", tokens.SPAccessToken());

            Console.WriteLine("== SharePointService (Word Automation Services)");
            // SharePointService is created only after the context is switched back to the content
            // web application.
            sp.OpenIn(sp.WebApplication);
            var service = new SharePointService();
            Console.WriteLine("Ping: " + service.Ping());
            var jobId = service.StartConversionJob(new StartConversionSettings { SourceDocumentUrl = "http://sp.test/Shared Documents/report.docx", TargetDocumentUrl = "http://sp.test/Shared Documents/report.pdf" });
            Console.WriteLine("StartConversionJob: " + jobId);
            // The id that StartConversionJob returned is passed to both the status query and the
            // error query.
            Console.WriteLine("ConversionJobStatus: " + service.ConversionJobStatus("http://sp.test/", jobId));
            Console.WriteLine("ConversionJobErrors: [" + string.Join(", ", service.ConversionJobErrors("http://sp.test/", jobId)) + "]");

            Console.WriteLine("== ProxyService.RunDirect");
            Console.WriteLine("hp-licensed it sends for the web application: " + !AppProperties.Restore(sp.WebApplication).LicenseInfo.Violation);
            try
            {
                // Only MissingMethodException is caught and reported; any other exception from
                // RunDirect ends Main.
                new ProxyService().RunDirect(new MemoryStream(Encoding.UTF8.GetBytes("{}")));
            }
            catch (MissingMethodException e)
            {
                Console.WriteLine("RunDirect does not run on this runtime: " + e.Message);
            }
        }

        private static void ShowLicence(LicenseInfo licence)
        {
            Console.WriteLine("Licence: State={0} Type={1} TrialDaysLeft={2} Violation={3} -> hp-licensed:{4}",
                licence.State, licence.Type, licence.TrialDaysLeft, licence.Violation, !licence.Violation);
        }

        private static void ShowWebApplication(SPWebApplication webApplication)
        {
            // Prints the inner XML of the modules element, the assembly names of the proxy
            // libraries and each site collection's URL with its administration site type.
            Console.WriteLine("web.config modules: " + webApplication.WebConfig.SelectSingleNode("/configuration/system.webServer/modules").InnerXml);
            Console.WriteLine("Proxy libraries: " + string.Join(", ", webApplication.ClientCallableSettings.ProxyLibraries.Select(p => p.AssemblyName)));
            Console.WriteLine("Site collections: " + string.Join(", ", webApplication.Sites.Select(s => s.ServerRelativeUrl + " (" + s.AdministrationSiteType + ")")));
        }

        private static void ShowGrants(SPAppPrincipal principal)
        {
            // Each permission is shown as the type name of its key, followed by its value.
            Console.WriteLine("App principal rights: " + string.Join(", ", principal.Permissions.Select(p => p.Key.GetType().Name + " " + p.Value))
                + "; app-only on " + principal.AppOnlyWebs.Count + " web(s)");
        }

        private static void ShowToken(string call, TokenResult result)
        {
            // On success, Data is parsed as an HPContainer and its type and data are shown; on
            // failure, Data is printed as it stands.
            var shown = result.Success ? HPContainer.Parse(result.Data).Type + " " + HPContainer.Parse(result.Data).Data : result.Data;
            Console.WriteLine("{0}: success={1} {2}", call, result.Success, shown);
        }
    }
}
