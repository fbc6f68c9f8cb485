/*
 * Layouts page whose load handler, button handler and token method all have empty bodies, so a
 * request to it runs only what it inherits from LayoutsPageBase.
 */
using System;
using System.Security.Principal;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Client.ServerRuntime;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Administration;
using System.Data.SqlClient;
using FenmeBex.Activities.HWE2013;
using System.Xml.Serialization;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.Client.Workflow;
using Microsoft.SharePoint.Workflow.ClientEventService;
using Microsoft.SharePoint.Utilities;
using System.ServiceModel.Web;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.Net.Http;
using Microsoft.IdentityModel.Claims;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Microsoft.IdentityModel.Protocols.WSTrust;
using Microsoft.SharePoint.Client;

namespace WelteNo.Layouts.HWE2013
{
    public partial class Utils : LayoutsPageBase
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }

        protected void Button1_Click(object sender, EventArgs e)
        {
        }

        private void GetCurrentSiteCollectionToken()
        {
        }
    }
}
