using System;
using FenmeBex.Activities.HWE2013;
using Microsoft.Office.Word.Server.Service;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace FenmeBex.Activities.HWE2013.Example
{
    /// <summary>
    /// What the installer and the farm administrator set up: SPFarm.Local with Central Administration, one content web
    /// application with a root site and Word Automation Services, and the solution deployed to this machine.
    /// </summary>
    public class StandInFarm
    {
        public StandInFarm()
        {
            Farm = new SPFarm();
            SPFarm.Local = Farm;
            var administrationService = new SPWebService("WSS_Administration");
            var contentService = new SPWebService("");
            Farm.Services.Add(administrationService);
            Farm.Services.Add(contentService);
            CentralAdministration = new SPAdministrationWebApplication(Farm, "http://ca.sp.test:2013/");
            WebApplication = new SPWebApplication(Farm, "http://sp.test/");
            administrationService.WebApplications.Add(CentralAdministration);
            contentService.WebApplications.Add(WebApplication);
            CentralAdministration.Sites.Add("/", Environment.UserName, "");
            RootSite = WebApplication.Sites.Add("/", Environment.UserName, "");
            WebApplication.ServiceApplicationProxyGroup.DefaultProxies.Add(new WordServiceApplicationProxy());
            Farm.Solutions.Add(new SPSolution(Globals.SolutionName + ".wsp") { DeployedServers = { Environment.MachineName } });
            OpenIn(WebApplication);
        }

        public SPFarm Farm { get; private set; }

        public SPAdministrationWebApplication CentralAdministration { get; private set; }

        public SPWebApplication WebApplication { get; private set; }

        public SPSite RootSite { get; private set; }

        /// <summary>
        /// Makes the next page or service call run in the root site of the web application, as its URL would.
        /// </summary>
        public void OpenIn(SPWebApplication webApplication)
        {
            SPContext.Current = new SPContext(webApplication.Sites[0]);
        }

        public static void Activate(SPFeatureReceiver receiver, object parent)
        {
            receiver.FeatureActivated(new SPFeatureReceiverProperties(new SPFeature(receiver.GetType().GUID, parent)));
        }

        public static void Deactivate(SPFeatureReceiver receiver, object parent)
        {
            receiver.FeatureDeactivating(new SPFeatureReceiverProperties(new SPFeature(receiver.GetType().GUID, parent)));
        }
    }
}
