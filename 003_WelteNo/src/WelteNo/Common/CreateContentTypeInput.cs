using FenmeBex.Activities.Common;

namespace WelteNo
{
    /// <summary>
    /// Input bag copied into CreateContentType. Title and ParentName are required, and ParentName
    /// is used as a content type ID. SiteUrl is checked only when non-blank.
    /// </summary>
    public class CreateContentTypeInput : WFActionInput
    {
        /// <summary>
        /// Site content type group name
        /// </summary>
        public string GroupName { get; set; }
        /// <summary>
        /// Required. Content type name
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// Required. Gets or sets specified parent content type
        /// </summary>
        public string ParentName { get; set; }
        /// <summary>
        /// Gets or sets specified description
        /// </summary>
        public string Description { get; set; }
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
