using FenmeBex.Activities.Common;

namespace WelteNo
{
    /// <summary>
    /// Opening a site with a sign-in made by the action.
    /// </summary>
    public partial class SharePoint
    {
        /// <summary>
        /// The site of a sign-in; SharePoint (SPO) is the only kind of sign-in the actions make.
        /// </summary>
        public SharePoint(SPAuthenticationResult authentication, string authenticationKind)
            : this(authentication.Context)
        {
        }
    }
}
