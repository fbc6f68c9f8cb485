using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class FindListItemCamlInput : WFActionInput
    {
        public string Url { get; set; }
        public string CamlQuery { get; set; }
        /// <summary>
        /// Defaults to 0 when not set, and is passed into CamlQueryParameter unchecked.
        /// </summary>
        public int RowLimit { get; set; }
        /// <summary>
        /// Gets or sets specified access token or login and password with "|" separator
        /// </summary>
        public string TokenOrLoginPass { get; set; }
    }
}
