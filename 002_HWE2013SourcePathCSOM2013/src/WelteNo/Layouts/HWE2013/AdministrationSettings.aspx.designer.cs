namespace WelteNo.Layouts.HWE2013
{
    public partial class AdministrationSettings
    {
        protected global::System.Web.UI.WebControls.Table Table1;
        protected global::System.Web.UI.WebControls.TableRow TableRow11;
        protected global::System.Web.UI.WebControls.TableCell TableCell17;
        protected global::System.Web.UI.UserControl InputFormSection4;
        protected global::System.Web.UI.UserControl InputFormControl1;
        protected global::System.Web.UI.WebControls.Label lblVersion;
        protected global::System.Web.UI.UserControl InputFormControl9;
        protected global::System.Web.UI.WebControls.Label lblTrial;
        protected global::System.Web.UI.UserControl InputFormControl10;
        protected global::System.Web.UI.WebControls.Label lblLicenseStatus;
        protected global::System.Web.UI.UserControl InputFormControl11;
        protected global::System.Web.UI.WebControls.TextBox txtLicenseKeys;
        protected global::System.Web.UI.UserControl InputFormControl12;
        protected global::System.Web.UI.WebControls.Label lblChangesOfLicense;
        protected global::System.Web.UI.WebControls.TableRow TableRow1;
        protected global::System.Web.UI.WebControls.TableCell TableCell1;
        protected global::System.Web.UI.UserControl InputFormSection1;
        protected global::System.Web.UI.UserControl InputFormControl4;
        protected global::System.Web.UI.WebControls.TextBox txtAppUrl;
        protected global::System.Web.UI.UserControl InputFormControl5;
        protected global::System.Web.UI.WebControls.Label lblAppUrl;
        protected global::System.Web.UI.WebControls.TableRow TableRow7;
        protected global::System.Web.UI.WebControls.TableCell TableCell7;
        protected global::System.Web.UI.WebControls.Button cmdSave;
    }
}
