using FenmeBex.Activities;
using FenmeBex.Activities.Common;
using WelteNo;

namespace WelteNo
{
    /// <summary>
    /// Only TemplateName is required. It is matched against custom templates first, then built-in
    /// ones. SiteUrl, if given, must be an absolute URI.
    /// </summary>
    public class CreateListInput : WFActionInput
    {
        /// <summary>
        /// Gets or sets specified title
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// Gets or sets specified description
        /// </summary>
        public string ListDescription { get; set; }
        /// <summary>
        /// Gets or sets specified custom list template name
        /// </summary>
        public string TemplateName { get; set; }
        /// <summary>
        /// Gets or sets specified access token or login and password with "|" separator
        /// </summary>
        public string TokenOrLoginPass { get; set; }
        /// <summary>
        /// Gets or sets specified site URL
        /// </summary>
        public string SiteUrl { get; set; }
    }
}
