using System;
using System.Threading.Tasks;
using FenmeBex.Activities.DTO;

namespace WelteNo
{
    /// <summary>
    /// The administration site the taxonomy and profile actions work on, and their batches.
    /// </summary>
    public partial class SharePoint
    {
        /// <summary>
        /// The site at the URL (else the administration URL, else the workflow's site) for the running action, acting
        /// with the administrator's login and password (else the credentials SetAuthentication saved); with
        /// useWorkflowSite, the workflow's site.
        /// </summary>
        public static SharePoint GetSharePointOnline(string adminUrl, string url, string loginPassSharePointAdmin, bool useWorkflowSite)
        {
            return Create(useWorkflowSite ? null : url ?? adminUrl, AdminContainer(loginPassSharePointAdmin));
        }

        /// <summary>
        /// The credentials container of an administrator's login and password; null without them.
        /// </summary>
        public static string AdminContainer(string loginPassSharePointAdmin)
        {
            return string.IsNullOrWhiteSpace(loginPassSharePointAdmin)
                ? null
                : new HPContainer { Type = ContainerType.Credentials, Data = loginPassSharePointAdmin }.ToBase64();
        }

        /// <summary>
        /// Runs the queries the action adds and sends them to SharePoint.
        /// </summary>
        public Task<bool> PExec(Action query)
        {
            return ExecuteQuery(query);
        }
    }
}
