namespace WelteNo.Layouts.HWE2013
{
    public partial class Utils
    {
        protected global::Microsoft.SharePoint.WebControls.ScriptLink ScriptLink1;
        protected global::Microsoft.SharePoint.WebControls.ScriptLink ScriptLink2;
    }
}
