/*
 * Sets up and tears down web-application pieces when a feature whose parent is an SPWebApplication
 * is activated or deactivated. Activation runs under elevated privileges. It registers the
 * web.config modifications held by HWEAuthentication, replaces the client-callable proxy library
 * entry for the TenantAdmin server stub, and makes sure a site collection exists at
 * /sites/hweadmincenter, marked as a tenant administration site. Deactivation reverses the same
 * steps and deletes that site collection last. Each helper saves its change with webApp.Update().
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Security.Principal;
using System.Threading;

namespace FenmeBex.Activities.HWE2013.Features.HWE2013
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("67aed312-4c5e-4b09-bff6-1661fc782265")]
    public class HWE2013EventReceiver : SPFeatureReceiver
    {
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            try
            {
                SPSecurity.RunWithElevatedPrivileges(new SPSecurity.CodeToRunElevated(() =>
                {
                    // The feature must be scoped to a web application; for any other parent the as
                    // cast gives null, and every helper below fails on it.
                    SPWebApplication webApp = properties.Feature.Parent as SPWebApplication;

                    AddHWEOAuthModule(webApp);

                    // Removing first leaves no matching entry, so the next call always builds and
                    // adds one fresh entry with app authentication enabled, whatever versions were
                    // registered before.
                    RemoveTenantAdminProxyLibrary(webApp);

                    AddTenantAdminProxyLibraryIfNoExist(webApp);

                    //Create HWE AdminCenter Site Collection
                    using (var siteWeb = GetHWEAdminCenterSite(webApp, true))
                    {
                        // GetHWEAdminCenterSite returns an SPSite that has not been disposed, so
                        // this using block owns it; the property is set on the found or newly
                        // created site collection.
                        siteWeb.AdministrationSiteType = SPAdministrationSiteType.TenantAdministration;
                    }
                }));
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            try
            {
                SPSecurity.RunWithElevatedPrivileges(new SPSecurity.CodeToRunElevated(() =>
                {
                    SPWebApplication webApp = properties.Feature.Parent as SPWebApplication;

                    RemoveHWEOAuthModule(webApp);

                    RemoveTenantAdminProxyLibrary(webApp);

                    //Remove HWE AdminCenter Site Collection
                    RemoveHWEAdminCenterSite(webApp);
                }));
            }
            catch (Exception exc)
            {
                // Only the message goes to ULS; the exception is then rethrown, so deactivation
                // still fails.
                Globals.LogULS.WriteError(string.Format("HWE Web Application Feature Deactivation Error. Message: {0}", exc.Message));
                throw;
            }
        }

        void AddTenantAdminProxyLibraryIfNoExist(SPWebApplication webApp)
        {
            //Add CSOM proxy library for MS TenantAdmin
            var proxyLib = webApp.ClientCallableSettings.ProxyLibraries.FirstOrDefault(pl => pl.AssemblyName.Contains("Microsoft.Online.SharePoint.Dedicated.TenantAdmin.ServerStub"));
            if (proxyLib == null)
            {
                proxyLib = new SPClientCallableProxyLibrary
                {
                    AssemblyName = "Microsoft.Online.SharePoint.Dedicated.TenantAdmin.ServerStub, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c",
                    SupportAppAuthentication = true
                };
            }
            webApp.ClientCallableSettings.ProxyLibraries.Add(proxyLib);
            webApp.Update();
        }

        void RemoveTenantAdminProxyLibrary(SPWebApplication webApp)
        {
            SPClientCallableProxyLibrary proxyLib;
            // The lookup runs again after each removal, so the collection is never changed while
            // it is being enumerated; Contains matches any entry whose assembly name includes the
            // stub name, whatever its version.
            while ((proxyLib = webApp.ClientCallableSettings.ProxyLibraries.FirstOrDefault(pl => pl.AssemblyName.Contains("Microsoft.Online.SharePoint.Dedicated.TenantAdmin.ServerStub"))) != null)
            {
                webApp.ClientCallableSettings.ProxyLibraries.Remove(proxyLib);
                webApp.Update();
            }
        }

        /// <summary>
        /// Scans every site collection for a case-insensitive match on /sites/hweadmincenter and
        /// disposes each SPSite that does not match; the match is returned undisposed for the
        /// caller to dispose. It returns null when there is no match and createIfNoExist is false.
        /// </summary>
        SPSite GetHWEAdminCenterSite(SPWebApplication webApp, bool createIfNoExist = false)
        {
            SPSite hweAdminCenter = null;
            foreach (SPSite site in webApp.Sites)
            {
                if (site.ServerRelativeUrl.Equals("/sites/hweadmincenter", StringComparison.CurrentCultureIgnoreCase))
                {
                    hweAdminCenter = site;
                    break;
                }
                else site.Dispose();
            }
            if (hweAdminCenter == null && createIfNoExist)
            {
                var currentUser = Thread.CurrentPrincipal;
                // The owner login comes from the current thread principal, and the owner email is
                // empty.
                hweAdminCenter = webApp.Sites.Add("/sites/hweadmincenter", currentUser.Identity.Name, "");
            }
            return hweAdminCenter;
        }

        void RemoveHWEAdminCenterSite(SPWebApplication webApp)
        {
            using (var hweAdminCenter = GetHWEAdminCenterSite(webApp, false))
            {
                if (hweAdminCenter != null) hweAdminCenter.Delete();
            }
        }

        static void AddHWEOAuthModule(SPWebApplication webApp)
        {
            // Update saves the added entries on the web application; ApplyWebConfigModifications
            // on the farm's SPWebService then writes them into the web.config files.
            HWEAuthentication.AddModification(webApp.WebConfigModifications);
            webApp.Update();
            webApp.Farm.Services.GetValue<SPWebService>().ApplyWebConfigModifications();
        }

        static void RemoveHWEOAuthModule(SPWebApplication webApp)
        {
            HWEAuthentication.RemoveModification(webApp.WebConfigModifications);
            webApp.Update();
            webApp.Farm.Services.GetValue<SPWebService>().ApplyWebConfigModifications();
            // A second pass removes any entries still left by owner and applies again, after the
            // specific entries were removed and applied above.
            HWEAuthentication.RemoveModificationsByOwner(webApp.WebConfigModifications);
            webApp.Update();
            webApp.Farm.Services.GetValue<SPWebService>().ApplyWebConfigModifications();
        }
    }

}
