/*
 * Deletes a calendar item on an Exchange server as a workflow action. The constructor copies the
 * item id, delete mode and optional EWS address from the input object. ActionBody checks them,
 * builds a destination from that address plus the stored login and token properties, and passes
 * the destination, id and mode to the appointment delete operation.
 */
using System;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using WelteNo.Common.Exchange;

namespace WelteNo
{
    public class DeleteCalendarItemInput : WFActionInput
    {
        public string ItemId { get; set; }
        public int DeleteMode { get; set; }
        public string EwsUrl { get; set; }
    }

    public class DeleteCalendarItemOutput : WFActionOutput
    {
    }

    [WFAction(ID = "{C0A4329C-B048-4CA9-948F-6AB8EF0EBA23}")]
    public class DeleteCalendarItem : DirectActionWF<DeleteCalendarItemInput, DeleteCalendarItemOutput>
    {
        public string ItemId { get; set; }
        public int DeleteMode { get; set; }
        public string EwsUrl { get; set; }
        /// <summary>
        /// Filled by WFStoreProperty rather than the input; with TokenExchange it feeds destination
        /// lookup.
        /// </summary>
        [WFStoreProperty]
        public string LoginPassExchange { get; set; }
        [WFStoreProperty]
        public string TokenExchange { get; set; }

        public DeleteCalendarItem(DeleteCalendarItemInput input)
            : base(input)
        {
            ItemId = input.ItemId;
            DeleteMode = input.DeleteMode;
            EwsUrl = input.EwsUrl;
        }

        #region Protected members

        /// <summary>
        /// A blank EwsUrl passes. A non-blank one must parse as an absolute Uri, so "server/ews"
        /// fails with a ParameterException carrying the parser message.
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

        protected override async Task<DeleteCalendarItemOutput> ActionBody()
        {
            // Validating first makes a bad id or address fail before any destination is built.
            ValidateArguments();
            var exchangeDestination = ExchangeDestinationHelper.GetExchangeDestination(this, EwsUrl, LoginPassExchange, TokenExchange);
            var exchangeService = ExchangeServiceHelper.GetExchangeService(exchangeDestination);
            await Operations.Appointment.Delete(exchangeDestination, ItemId, DeleteMode);

            // Reached only when Delete completes without throwing; failures propagate as
            // exceptions.
            return new DeleteCalendarItemOutput() { Succeded = true };
        }

        #endregion
    }
}
