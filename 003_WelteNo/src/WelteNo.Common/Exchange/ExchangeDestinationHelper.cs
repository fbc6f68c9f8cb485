using FenmeBex.Activities.Common;

namespace WelteNo.Common.Exchange
{
    public static class ExchangeDestinationHelper
    {
        /// <summary>
        /// The mailbox the calendar actions act on: the one the Exchange login and password (or token) that
        /// SetAuthentication saved opens, at the EWS URL given, else the autodiscovered one.
        /// </summary>
        public static IClient GetExchangeDestination(CommonActionWF action, string ewsUrl, string loginPassExchange, string tokenExchange)
        {
            return Client.Create(loginPassExchange, tokenExchange, string.IsNullOrWhiteSpace(ewsUrl) ? null : ewsUrl);
        }
    }
}
