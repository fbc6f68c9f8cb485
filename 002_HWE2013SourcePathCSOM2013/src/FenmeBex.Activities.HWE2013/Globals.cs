/*
 * Holds settings shared across the product as static fields and a constant. It creates one LogULS
 * logger, named after ProductTitle, which every caller reaches through the LogULS property.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration.Claims;
using System.Security.Principal;
using Microsoft.SharePoint.Utilities;
using Microsoft.IdentityModel;
using Microsoft.SharePoint.Client;
using Microsoft.Office.Workflow.Utility;
using FenmeBex.Activities.HWE2013.Licensing;

namespace FenmeBex.Activities.HWE2013
{
    public static class Globals
    {
        #region Constants
        public const int TrialPeriodLength = 30;
        #endregion

        #region Static variables

        static LogULS _ulsLog;
        #endregion

        #region Public static properties
        public static LogULS LogULS
        {
            get
            {
                // The logger is created on first use, so it registers with the local farm only
                // when something logs.
                if (_ulsLog == null)
                    _ulsLog = new LogULS(ProductTitle);
                return _ulsLog;
            }
        }

        public static string Version = "1.2.24247.1";
        public static string AdminCenterUrl = "";
        /// <summary>
        /// AppProperties uses this as its property bag key, and the web activation receiver uses it
        /// as the app principal identifier.
        /// </summary>
        public static string ClientId = "00000000-0000-0000-0000-000000000000";
        public static string SolutionName = "HWE2013";
        public static string ProductTitle = "HarePoint Workflow Extensions 2013/2016";
        public static string UserIdClaim = "http://schemas.microsoft.com/office/2012/01/nameid";
        #endregion
    }
}
