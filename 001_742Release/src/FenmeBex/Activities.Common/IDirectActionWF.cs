using Microsoft.SharePoint.Client;

namespace FenmeBex.Activities.Common
{
    /// <summary>
    /// An action run directly by ActionExecutor.
    /// </summary>
    public interface IDirectActionWF
    {
        /// <summary>
        /// A SharePoint context for a URL (null: the workflow's site), with a login/password or token container
        /// (null: the credentials saved by SetAuthentication).
        /// </summary>
        ClientContext GetClientContext(string url, string tokenOrLoginPass);
    }
}
