/*
 * On feature activation, reads an application URL left in the farm property bag under
 * HWE2013_AppUrl and deletes that entry. If the value parses as an absolute URI, it becomes
 * AppPath in the saved settings. Settings are read from the Central Administration web
 * application. When they change, they are written back there and to every web application of the
 * content web service, so each copy holds the same values.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using FenmeBex.Activities.HWE2013;
using System.Collections.Generic;
using System.Web;

namespace WelteNo.Features.HWE2013CA
{
    /// <summary>
    /// This class handles events raised during feature activation.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("1675d462-f4c7-4817-9add-1248d52bb213")]
    public class HWE2013CAEventReceiver : SPFeatureReceiver
    {
        private string appUrlKey = "HWE2013_AppUrl";

        #region methods
        /// <summary>
        /// Reading consumes the farm entry: the value is copied out and the key is deleted, so a
        /// later activation finds nothing and leaves AppPath alone. Errors are logged, and whatever
        /// was read before the failure is returned.
        /// </summary>
        private Dictionary<string, string> ReadInitialSettings()
        {
            var settings = new Dictionary<string, string>();

            try
            {
                if (SPFarm.Local.Properties.ContainsKey(appUrlKey))
                {
                    var value = (SPFarm.Local.Properties[appUrlKey] as string);
                    settings.Add(appUrlKey, value);

                    SPFarm.Local.Properties.Remove(appUrlKey);
                }

                SPFarm.Local.Update();
            }
            catch (Exception e)
            {
                FenmeBex.Activities.HWE2013.Globals.LogULS.WriteError(string.Format("Processing initial settings error. Message: {0}", e.Message));
            }

            return settings;
        }
        #endregion

        #region Feature receiver methods
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            var settings = AppProperties.Restore(SPAdministrationWebApplication.Local);

            bool changes = false;
            var initialSettings = ReadInitialSettings();

            if (initialSettings.ContainsKey(appUrlKey) && !string.IsNullOrWhiteSpace(initialSettings[appUrlKey]))
            {
                var appUrl = initialSettings[appUrlKey];
                bool valid = false;

                try
                {
                    // The Uri is built only to test the format. A relative string such as "apps"
                    // throws here, which leaves valid false and AppPath unchanged.
                    Uri tempUri = new Uri(appUrl);
                    valid = true;
                }
                catch (Exception)
                {
                    FenmeBex.Activities.HWE2013.Globals.LogULS.WriteError(string.Format("Url {0} from initial settings has wrong format", appUrl));
                }

                if (valid)
                {
                    settings.AppPath = appUrl;
                    changes = true;
                }
            }

            // When nothing valid was found, no web application is written to.
            if (changes)
            {
                settings.Update(SPAdministrationWebApplication.Local);
                foreach (var webApplication in SPFarm.Local.Services.GetValue<SPWebService>("").WebApplications)
                {
                    settings.Update(webApplication);
                }
            }
        }
        #endregion
    }
}
