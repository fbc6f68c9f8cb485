/*
 * Updates the reminder, importance, response and time-proposal flags and the categories of an
 * existing Exchange appointment. The constructor copies the input and keeps the raw categories
 * JSON aside. ValidateArguments requires ItemId, converts that JSON into the Categories dictionary
 * and checks the optional EWS URL, so it must run before Categories is read. ActionBody then
 * resolves the Exchange destination from the URL and the stored credentials, builds an
 * ExchangeAppointmentModel and awaits the update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using WelteNo.Common.Culture;
using WelteNo.Common.Exchange;
using WelteNo.Common.Extensions;
using Newtonsoft.Json.Linq;

namespace WelteNo
{
    public class UpdateCalendarItemAdvancedPropertiesInput : WFActionInput
    {
        public string ItemId { get; set; }
        public int Reminder { get; set; }
        public int Importance { get; set; }
        /// <summary>
        /// For this flag and AllowNewTimeProposal, only 1 means true; any other value means false.
        /// </summary>
        public int IsResponseRequested { get; set; }
        public int AllowNewTimeProposal { get; set; }
        public JContainer Categories { get; set; }
        public string EwsUrl { get; set; }
        public string PreferredCulture { get; set; }
    }

    public class UpdateCalendarItemAdvancedPropertiesOutput : WFActionOutput
    {
    }

    [WFAction(ID = "{6B9B894B-A41E-4763-8C1A-3A98CDEFF1E7}")]
    public class UpdateCalendarItemAdvancedProperties : DirectActionWF<UpdateCalendarItemAdvancedPropertiesInput, UpdateCalendarItemAdvancedPropertiesOutput>
    {
        public string ItemId { get; protected set; }
        public int Reminder { get; protected set; }
        public int Importance { get; protected set; }
        public int IsResponseRequested { get; protected set; }
        public int AllowNewTimeProposal { get; protected set; }
        /// <summary>
        /// Raw JSON from the input. It is read only by ValidateArguments.
        /// </summary>
        private JContainer CategoriesTmp { get; set; }
        /// <summary>
        /// Stays null until ValidateArguments reads CategoriesTmp as a dictionary; after that it is
        /// the source of the category values.
        /// </summary>
        private Dictionary<string, object> Categories { get; set; }
        public string EwsUrl { get; set; }
        public string PreferredCulture { get; set; }
        [WFStoreProperty]
        public string LoginPassExchange { get; set; }
        [WFStoreProperty]
        public string TokenExchange { get; set; }

        public UpdateCalendarItemAdvancedProperties(UpdateCalendarItemAdvancedPropertiesInput input)
            : base(input)
        {
            ItemId = input.ItemId;
            Reminder = input.Reminder;
            Importance = input.Importance;
            IsResponseRequested = input.IsResponseRequested;
            AllowNewTimeProposal = input.AllowNewTimeProposal;
            CategoriesTmp = input.Categories;
            EwsUrl = input.EwsUrl;
            PreferredCulture = input.PreferredCulture;
        }

        #region Protected members

        protected void ValidateArguments()
        {
            if (string.IsNullOrWhiteSpace(ItemId)) throw new ParameterEmptyException("ItemId");
            Dictionary<string, object> categories;
            // If TryGetDictionary fails, Categories stays null and the next check throws, so a
            // readable categories dictionary is required.
            if (TryGetDictionary(CategoriesTmp, out categories))
            {
                Categories = categories;
            }

            if (Categories == null) throw new ParameterException("You should specify valid input dictionary");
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

        protected override async Task<UpdateCalendarItemAdvancedPropertiesOutput> ActionBody()
        {
            ValidateArguments();
            var exchangeDestination = ExchangeDestinationHelper.GetExchangeDestination(this, EwsUrl, LoginPassExchange, TokenExchange);
            var exchangeService = ExchangeServiceHelper.GetExchangeService(exchangeDestination);
            // Only the dictionary values are kept; the keys are dropped.
            var categories = Categories.Values.ToList();
            var culture = CultureHelper.GetCultureInfo(PreferredCulture);

            // Reminder and Importance pass through as raw integers. The two flags become booleans
            // by comparison with 1, and the category values are turned into a single string by
            // ToSemiColonString.
            var appointmentModel = new ExchangeAppointmentModel()
            {
                Reminder = Reminder,
                Importance = Importance,
                IsResponseRequested = IsResponseRequested == 1,
                AllowNewTimeProposal = AllowNewTimeProposal == 1,
                Categories = categories.ToSemiColonString()
            };

            await Operations.Appointment.UpdateAppointment(exchangeDestination, ItemId, appointmentModel);
            
            return new UpdateCalendarItemAdvancedPropertiesOutput() { Succeded = true };
        }

        #endregion
    }
}
