using FenmeBex.Activities.Common;

namespace WelteNo
{
    /// <summary>
    /// Every action opens SharePoint with the credentials SetAuthentication saved (GetClientContext asks for them);
    /// an action that declares none of them has none.
    /// </summary>
    public abstract partial class DirectActionWF<T, V> : ISPWF
    {
        string ISPWF.TokenSharePoint
        {
            get { return InputText("TokenSharePoint"); }
        }

        string ISPWF.LoginPassSharePoint
        {
            get { return InputText("LoginPassSharePoint"); }
        }

        string ISPWF.TokenSPAutoLogon
        {
            get { return InputText("TokenSPAutoLogon"); }
        }
    }
}
