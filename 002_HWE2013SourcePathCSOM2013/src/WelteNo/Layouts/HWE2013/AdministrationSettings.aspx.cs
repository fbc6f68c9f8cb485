/*
 * Central Administration page that shows license details, the product version and the application
 * URL from the settings stored on the current web application. On OK, license keys are parsed and
 * compared with the stored ones, and the URL is checked. The same settings object is then written
 * to Central Administration and to every content web application, and the license display is
 * refreshed.
 */
using System;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using FenmeBex.Activities.HWE2013;
using Microsoft.SharePoint;
using FenmeBex.Activities.HWE2013.Licensing;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

namespace WelteNo.Layouts.HWE2013
{
    public partial class AdministrationSettings : LayoutsPageBase
    {
        /// <summary>
        /// The field initializer runs for each request and reads through SPContext, so every
        /// request starts from the stored values.
        /// </summary>
        private AppProperties _settings = AppProperties.Restore();

        protected void Page_Load(object sender, EventArgs e)
        {
            // Controls are filled only on first load, so a postback keeps the user's typed values
            // for the click handler.
            if (!this.Page.IsPostBack)
            {
                DisplayLicenseInfo(_settings.LicenseInfo);
                txtAppUrl.Text = _settings.AppPath;
            }
        }

        protected void cmdOK_Click(object sender, EventArgs e)
        {
            ChangeLicenseKeys(_settings);
            ChangeAppUrl(_settings);
            UpdateSettings(_settings);
            DisplayLicenseInfo(_settings.LicenseInfo);
        }

        private void UpdateSettings(AppProperties settings)
        {
            _settings.Update(SPAdministrationWebApplication.Local);
            foreach (var webApplication in SPFarm.Local.Services.GetValue<SPWebService>("").WebApplications)
            {
                _settings.Update(webApplication);
            }
        }

        private void DisplayLicenseInfo(LicenseInfo licenseInfo)
        {
            var v = new Version(Globals.Version);
            lblVersion.Text = "Version: " + v.Major + "." + v.Minor + "." + v.Build;
            // For example, 0 or 1 give "server was", while 3 gives "3 servers were".
            lblLicenseStatus.Text = licenseInfo.DeployedServersCount + " server" + (licenseInfo.DeployedServersCount > 1 ? "s were" : " was") + " found where the product is installed.";

            switch (licenseInfo.State)
            {
                case State.Trial:
                    // "day" is plural unless exactly one: 1 gives "1 day left" and 0 gives "0 days
                    // left".
                    lblTrial.Text = "Trial mode: " + licenseInfo.TrialDaysLeft + " day" + (licenseInfo.TrialDaysLeft != 1 ? "s" : "") + " left.";
                    break;
                case State.Expired:
                    lblTrial.Text = "Trial mode has expired.";
                    break;
                case State.Licensed:
                    lblTrial.Text = "";
                    break;
            }

            txtLicenseKeys.Text = string.Join("; ", licenseInfo.Keys);
        }

        private void ChangeAppUrl(AppProperties settings)
        {
            string urlText = txtAppUrl.Text;
            bool flagUrlGood = false;
            
            try
            {
                Uri tempUri = new Uri(urlText);
                flagUrlGood = true;
            }
            catch (Exception)
            {
                lblAppUrl.Text = "Url has wrong format (sample valid http://domain.com).";
            }

            // Runs after the URI check, so an empty box replaces the format message with this one.
            if (string.IsNullOrWhiteSpace(urlText))
            {
                lblAppUrl.Text = "Url can not be empty.";
            }

            if (flagUrlGood)
            {
                try
                {
                    HttpClient client = new HttpClient();
                    Task<HttpResponseMessage> task = Task.Run(() => client.GetAsync(urlText.TrimEnd(new char[] { '/' }) + "/api/actions/status"));
                    HttpResponseMessage resp = task.Result;
                    bool flagResult = resp.IsSuccessStatusCode;
                }
                catch
                {

                }

                lblAppUrl.Text = "";

                settings.AppPath = new Uri(urlText).ToString();
            }
        }

        private void ChangeLicenseKeys(AppProperties settings)
        {
            // Periods also split, so "A1;B2, C3" yields A1, B2 and C3, and no key can contain a
            // period.
            char[] delimiterChars = { ' ', '\n', '\t', '\r', ';', ',', '.' };
            var input = txtLicenseKeys.Text.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
            var licenseInfo = new LicenseInfo(input, settings.LicenseInfo.InstallationTime);

            if (licenseInfo.Type == LicenseType.Multiple)
            {
                lblLicenseStatus.Text = "You cannot mix keys of different type.";
            }

            List<string> common, v1, v2;
            LicenseUtils.CompareSets(licenseInfo.Keys, settings.LicenseInfo.Keys, out common, out v1, out v2);
            List<string> common2, common3, v3;
            // The keys left over from this comparison are reported below as typed but not
            // accepted.
            LicenseUtils.CompareSets(licenseInfo.Keys, input, out common2, out common3, out v3);
            var messages = new List<string>();

            foreach (var key in v1)
            {
                messages.Add(key + " key" + " was added");
                if (licenseInfo.State == State.Trial || licenseInfo.State == State.Unlicensed)
                {
                    // Adding a key while the new license is in trial or unlicensed state resets
                    // InstallationTime to now.
                    licenseInfo.InstallationTime = DateTime.Now;
                }
            }
            foreach (var key in v2)
            {
                messages.Add(key + " key" + " was removed");
            }
            foreach (var key in v3)
            {
                messages.Add(key + " key is invalid and was not accepted");
            }

            lblChangesOfLicense.Text = string.Join(", ", messages.ToArray()) + (messages.Count > 0 ? "." : "");
            // Settings change only when a key was added or removed. Invalid keys on their own
            // produce messages and nothing else.
            if ((messages.Count > 0) && (v1.Count + v2.Count > 0))
            {
                settings.LicenseInfo = licenseInfo;
                settings.LicenseInfo.LastCheck = DateTime.MinValue;
            }
        }
    }
}
