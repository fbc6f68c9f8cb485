using Microsoft.SharePoint.Client;
using System.Runtime.CompilerServices;
using FenmeBex.Activities.Common;
namespace WelteNo
{
    /// <summary>
    /// Designer input
    /// </summary>
    public class CreateContentTypeInput : WFActionInput
    {
        /// <summary>
        /// GroupName
        /// </summary>
        [WFExpressiveProperty(FriendlyName = "GroupName", Description = "GroupName")]
        public string GroupName { get; set; }

        /// <summary>
        /// Title
        /// </summary>
        [WFExpressiveProperty(FriendlyName = "Title", Description = "Title")]
        public string Title { get; set; }
        
        /// <summary>
        /// ParentName
        /// </summary>
        [WFExpressiveProperty(FriendlyName = "ParentName", Description = "ParentName")]
        public string ParentName { get; set; }
        
        /// <summary>
        /// Description
        /// </summary>
        [WFExpressiveProperty(FriendlyName = "Description", Description = "Description")]
        public string Description { get; set; }
    	
        /// <summary>
        /// Token or LoginPass
        /// </summary>
        [WFExpressiveProperty("Token Or LoginPass")]
        public string TokenOrLoginPass { get; set; }
        
        /// <summary>
        /// Site URL
        /// </summary>
        [WFExpressiveProperty(FriendlyName = "Site URL", Description = "The URL of targeted site. Enter 'current' for the current site.")]
        public string SiteUrl { get; set; }
    }

    /// <summary>
    /// Designer output
    /// </summary>
    public class CreateContentTypeOutput : WFActionOutput
    {
    }
}
