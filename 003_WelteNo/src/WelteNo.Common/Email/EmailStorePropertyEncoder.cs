using Newtonsoft.Json;

namespace WelteNo.Common.Email
{
    /// <summary>
    /// Writes the e-mail options that the workflow keeps between actions.
    /// </summary>
    internal static class EmailStorePropertyEncoder
    {
        public static string EncodeDeliveryOptions(EmailDeliveryOptionsStoreProperty options)
        {
            return JsonConvert.SerializeObject(options);
        }
    }
}
