/*
 * Wraps a typed credential or token as base64 of UTF-8 JSON: ToBase64 serialises the whole object,
 * and Parse undoes the three steps in reverse order.
 */
using System;
using System.Text;
using Newtonsoft.Json;

namespace FenmeBex.Activities.DTO
{
    /// <summary>
    /// Credentials or token handed to the actions as base64 text.
    /// </summary>
    public class HPContainer
    {
        public ContainerType Type { get; set; }
        public string Data { get; set; }

        /// <summary>
        /// Lets Json.NET fill the private setter, so Parse brings the flag back.
        /// </summary>
        [JsonProperty]
        public bool IsEncrypted { get; private set; }

        public string ToBase64()
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(this)));
        }

        public static HPContainer Parse(string value)
        {
            var container = JsonConvert.DeserializeObject<HPContainer>(Encoding.UTF8.GetString(Convert.FromBase64String(value)));
            // The JSON text null yields no object; text that is not base64 has already failed in
            // Convert.
            if (container == null) throw new FormatException("Empty container.");
            return container;
        }
    }
}
