using Microsoft.Exchange.WebServices.Data;

namespace WelteNo.Common.Exchange
{
    public static class ExchangeServiceHelper
    {
        /// <summary>
        /// The EWS service of a mailbox opened with a login and password; none for an Office 365 token.
        /// </summary>
        public static ExchangeService GetExchangeService(IClient exchangeDestination)
        {
            var ews = exchangeDestination as EWSClient;
            return ews == null ? null : ews.Service;
        }
    }
}
