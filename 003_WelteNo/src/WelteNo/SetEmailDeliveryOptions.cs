/*
 * Saves email delivery options as an encoded store property. The two integer inputs are cast to
 * enum kinds and turned into two booleans. These are encoded into EmailDeliveryOptions, the
 * property name that SendEmailWithWordBody decodes, and persisted with SaveStoreProperties.
 */
using FenmeBex.Activities.Common;
using WelteNo.Common.Email;
using System.Threading.Tasks;

namespace WelteNo
{
    public class SetEmailDeliveryOptionsInput : WFActionInput
    {
        public int SendPersonalEmail { get; set; }
        public int ExpandMacros { get; set; }
    }

    public class SetEmailDeliveryOptionsOutput : WFActionOutput
    {
    }

    [WFAction(ID = "{DD53E7E7-880C-4503-9736-7059E80275E4}")]
    public class SetEmailDeliveryOptions : DirectActionWF<SetEmailDeliveryOptionsInput, SetEmailDeliveryOptionsOutput>
    {
        private SendPersonalEmailKind SendPersonalEmail { get; set; }
        private ExpandMacrosKind ExpandMacros { get; set; }
        
        [WFStoreProperty]
        public string EmailDeliveryOptions { get; protected set; }
       
        public SetEmailDeliveryOptionsInput input { get; protected set; }        

        public SetEmailDeliveryOptions(SetEmailDeliveryOptionsInput input)
           : base(input)
        {
            // The casts do not check the values. An integer with no matching member simply
            // compares unequal in ActionBody and yields false.
            this.SendPersonalEmail = (SendPersonalEmailKind)input.SendPersonalEmail;
            this.ExpandMacros = (ExpandMacrosKind)input.ExpandMacros;
        }

        protected override async Task<SetEmailDeliveryOptionsOutput> ActionBody()
        {
            var options = new EmailDeliveryOptionsStoreProperty()
            {
                IsSendPersonalEmail = SendPersonalEmail == SendPersonalEmailKind.Personal,
                IsExpandMacros = ExpandMacros == ExpandMacrosKind.Expand
            };

            EmailDeliveryOptions = EmailStorePropertyEncoder.EncodeDeliveryOptions(options);
            
            // This call must follow the assignment above so that the new encoded value is the one
            // saved.
            SaveStoreProperties();

            WriteToLog("Email delivery and processing options have been saved.");
            return new SetEmailDeliveryOptionsOutput() { Succeded = true };
        }
    }
}
