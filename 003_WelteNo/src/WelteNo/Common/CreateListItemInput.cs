using FenmeBex.Activities.Common;

namespace WelteNo
{
    /// <summary>
    /// SpecifiedValues is required. ListUrl is checked only when non-blank, and must then be an
    /// absolute URI.
    /// </summary>
    public class CreateListItemInput : WFActionInput
    {
        /// <summary>
        /// Gets or sets specified properties
        /// </summary>
        public string SpecifiedValues { get; set; }
        /// <summary>
        /// Gets or sets specified list URL
        /// </summary>
        public string ListUrl { get; set; }
        /// <summary>
        /// Gets or sets specified access token or login and password with "|" separator
        /// </summary>
        public string TokenOrLoginPass { get; set; }
    }
}
