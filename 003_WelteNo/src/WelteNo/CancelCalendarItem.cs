/*
 * Cancels an Exchange calendar item as a workflow action. The constructor copies the input fields
 * onto the action. ActionBody validates them, resolves an Exchange destination from the EWS URL
 * and the stored login/password or token, and passes the item id and the message, as UTF-8 bytes,
 * to the cancel operation. Success is returned only after the awaited cancel completes.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using WelteNo.Common.Exchange;

namespace WelteNo
{
    public class CancelCalendarItemInput : WFActionInput
    {
        public string ItemId { get; set; }
        public string Message { get; set; }
        public string EwsUrl { get; set; }
    }

    public class CancelCalendarItemOutput : WFActionOutput
    {
    }

    [WFAction(ID = "{445A8429-317A-4543-A56C-AE8C9F7220D4}")]
    public class CancelCalendarItem : DirectActionWF<CancelCalendarItemInput, CancelCalendarItemOutput>
    {
        public string ItemId { get; set; }
        public string Message { get; set; }
        public string EwsUrl { get; set; }
        /// <summary>
        /// This property and TokenExchange are not set by the constructor. They carry the store
        /// attribute and go to GetExchangeDestination as the credentials.
        /// </summary>
        [WFStoreProperty]
        public string LoginPassExchange { get; set; }
        [WFStoreProperty]
        public string TokenExchange { get; set; }

        public CancelCalendarItem(CancelCalendarItemInput input)
            : base(input)
        {
            ItemId = input.ItemId;
            Message = input.Message;
            EwsUrl = input.EwsUrl;
        }

        #region Protected members

        /// <summary>
        /// ItemId must not be blank. EwsUrl is optional, but when given it must parse as a Uri; a
        /// FormatException (UriFormatException derives from it) is rethrown as a ParameterException
        /// that carries the parser's message.
        /// </summary>
        public void ValidateArguments()
        {
            if (string.IsNullOrWhiteSpace(ItemId)) throw new ParameterEmptyException("ItemId");
            if (!string.IsNullOrWhiteSpace(EwsUrl))
            {
                try
                {
                    var ewsUri = new Uri(EwsUrl);
                }
                catch (FormatException ex)
                {
                    throw new ParameterException("The specified EwsUrl has invalid format. " + ex.Message);
                }
            }
        }

        protected override async Task<CancelCalendarItemOutput> ActionBody()
        {
            ValidateArguments();
            var exchangeDestination = ExchangeDestinationHelper.GetExchangeDestination(this, EwsUrl, LoginPassExchange, TokenExchange);
            var exchangeService = ExchangeServiceHelper.GetExchangeService(exchangeDestination);

            // A null Message is sent as an empty byte array instead of reaching GetBytes as null.
            await Operations.Appointment.Cancel(exchangeDestination, ItemId, Encoding.UTF8.GetBytes(Message ?? ""));

            return new CancelCalendarItemOutput() { Succeded = true };
        }

        #endregion
    }
}
