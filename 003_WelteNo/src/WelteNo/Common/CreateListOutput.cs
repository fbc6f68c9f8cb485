using FenmeBex.Activities.Common;

namespace WelteNo
{
    /// <summary>
    /// ListUrl is SiteRootUri joined to the list root folder's server-relative URL.
    /// </summary>
    public class CreateListOutput : WFActionOutput
    {
        /// <summary>
        /// Gets or sets url of created list
        /// </summary>
        public string ListUrl { get; set; }
    }
}
