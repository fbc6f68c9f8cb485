using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class DeleteListItemAtUrlInput : WFActionInput
    {
        /// <summary>
        /// Required; it must address both the list and the item id.
        /// </summary>
        public string SpecifiedUrl { get; set; }
        /// <summary>
        /// Gets or sets specified access token or login and password with "|" separator
        /// </summary>
        public string TokenOrLoginPass { get; set; }
    }
}
