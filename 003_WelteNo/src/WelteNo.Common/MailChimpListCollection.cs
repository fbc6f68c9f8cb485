using System.Collections.Generic;
using Newtonsoft.Json;

namespace WelteNo.Common
{
    /// <summary>
    /// The lists of a MailChimp account.
    /// </summary>
    public class MailChimpListCollection
    {
        [JsonProperty("lists")]
        public List<MailChimpListData> data { get; set; }
    }
}
