/*
 * Grants and withdraws rights for the product's app principal on the web where this feature is
 * activated or deactivated. Activation looks the principal up by Globals.ClientId through the
 * external identity provider. It then enables app-only policy and gives the principal full control
 * on the web and on its site collection. Deactivation removes the principal's permissions from the
 * web, but only when the principal is found.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Client;
using FenmeBex.Activities.HWE2013;

namespace WelteNo.Features.HWE2013WebActivation
{
    /// <summary>
    /// This class handles events raised during feature activation and deactivation.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("9e975f28-b5c7-4138-b7b6-a1e875bb73be")]
    public class HWE2013WebActivationEventReceiver : SPFeatureReceiver
    {
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            var web = properties.Feature.Parent as SPWeb;

            var pm = new SPAppPrincipalPermissionsManager(web);
            var principal = SPAppPrincipalManager.GetManager(web).LookupAppPrincipal(
                SPAppPrincipalIdentityProvider.External,
                SPAppPrincipalName.CreateFromAppPrincipalIdentifier(Globals.ClientId));

            if (principal == null)
            {
                // Throwing here makes the activation fail instead of leaving the feature active
                // without any grants.
                throw new SPException("HarePoint Workflow Extension app principal not found.");
            }

            pm.UpdateAppOnlyPolicy(principal, true);
            pm.AddAppPrincipalToWeb(principal, SPAppPrincipalPermissionKind.FullControl);
            pm.AddAppPrincipalToSite(principal, SPAppPrincipalPermissionKind.FullControl);
        }


        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            var web = properties.Feature.Parent as SPWeb;

            var pm = new SPAppPrincipalPermissionsManager(web);
            var principal = SPAppPrincipalManager.GetManager(web).LookupAppPrincipal(
                SPAppPrincipalIdentityProvider.External,
                SPAppPrincipalName.CreateFromAppPrincipalIdentifier(Globals.ClientId));

            if (principal != null)
            {
                // When no principal exists, deactivation skips this step and still succeeds.
                pm.RemoveAppPrincipalPermissionFromWeb(principal, true);
            }
        }
    }
}
