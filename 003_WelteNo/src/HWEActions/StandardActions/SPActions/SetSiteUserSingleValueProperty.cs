/*
 * Declares only the argument types for a single-valued profile property action: the value,
 * property name, user, well-known field selector, credential value and site URL. The output
 * carries no data.
 */
using System.Web;
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client.UserProfiles;
using Microsoft.SharePoint.Client;

namespace WelteNo
{
    #region Input/Output Common Arguments Sets
    public class SetSiteUserSingleValuePropertyInput : WFActionInput
    {
        public string Value { get; set; }
        public string Property { get; set; }
        public string User { get; set; }
        public string WellKnownField { get; set; }
        public string TokenOrLoginPass { get; set; }
        public string SiteUrl { get; set; }
    }

    public class SetSiteUserSingleValuePropertyOutput : WFActionOutput
    {
    }
    #endregion


}
