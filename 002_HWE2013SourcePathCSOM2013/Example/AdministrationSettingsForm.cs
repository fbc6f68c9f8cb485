/*
 * Drives the AdministrationSettings page without a web request. The constructor gives each control
 * field a fresh control. Get runs Page_Load as a GET would. Post fills the licence-key and app-URL
 * boxes, then calls cmdOK_Click with cmdSave as sender, as the button's OnClick would. The Trial,
 * ChangesOfLicense and AppUrl properties and ToString read back what the handlers left in the
 * controls.
 */
using System;
using System.Web.UI.WebControls;
using WelteNo.Layouts.HWE2013;

namespace FenmeBex.Activities.HWE2013.Example
{
    /// <summary>
    /// The page ASP.NET builds from AdministrationSettings.aspx: its controls, Page_Load on a GET and cmdSave's
    /// OnClick="cmdOK_Click" on a POST.
    /// </summary>
    public class AdministrationSettingsForm : AdministrationSettings
    {
        public AdministrationSettingsForm()
        {
            lblVersion = new Label();
            lblLicenseStatus = new Label();
            lblTrial = new Label();
            txtLicenseKeys = new TextBox();
            lblChangesOfLicense = new Label();
            txtAppUrl = new TextBox();
            lblAppUrl = new Label();
            cmdSave = new Button();
        }

        public string Trial
        {
            get { return lblTrial.Text; }
        }

        public string ChangesOfLicense
        {
            get { return lblChangesOfLicense.Text; }
        }

        public string AppUrl
        {
            get { return txtAppUrl.Text; }
        }

        public void Get()
        {
            Page_Load(this, EventArgs.Empty);
        }

        /// <summary>
        /// The text boxes are filled before the click handler runs, so the handler sees the posted
        /// values.
        /// </summary>
        public void Post(string licenseKeys, string appUrl)
        {
            txtLicenseKeys.Text = licenseKeys;
            txtAppUrl.Text = appUrl;
            cmdOK_Click(cmdSave, EventArgs.Empty);
        }

        public override string ToString()
        {
            return string.Join(Environment.NewLine, lblVersion.Text, lblLicenseStatus.Text, lblTrial.Text, "Licence keys: " + txtLicenseKeys.Text,
                lblChangesOfLicense.Text, "App URL: " + txtAppUrl.Text + " " + lblAppUrl.Text);
        }
    }
}
