using FenmeBex.Activities.Common;

namespace WelteNo
{
    /// <summary>
    /// Opening the workflow's site.
    /// </summary>
    public partial class SharePoint
    {
        /// <summary>
        /// The workflow's site for an action, with the credentials SetAuthentication saved.
        /// </summary>
        public SharePoint(IDirectActionWF action)
            : this(action, null, null)
        {
        }
    }
}
