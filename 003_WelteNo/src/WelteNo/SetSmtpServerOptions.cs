/*
 * Stores SMTP settings for later email actions. The constructor keeps the whole input. ActionBody
 * serializes the server, secure-connection flag and plain-text flag into one JSON string, copies
 * it into the SmtpOptions store property and saves the store properties.
 */
using FenmeBex.Activities.Common;
using System.Threading.Tasks;
using System.Web.Helpers;

namespace WelteNo
{
    public class SetSmtpServerOptionsInput : WFActionInput
    {
        public string Server { get; set; }
        public int SecureConnection { get; set; }
        public int ConvertToPlainText { get; set; }        
    }

    public class SetSmtpServerOptionsOutput : WFActionOutput
    {
    }

    [WFAction(ID = "{98D4A431-DE92-4DDA-92A5-5567AF3A1E48}")]
    public class SetSmtpServerOptions : DirectActionWF<SetSmtpServerOptionsInput , SetSmtpServerOptionsOutput>
	{
		public string Options { get; protected set; }
        [WFStoreProperty]
        public string SmtpOptions { get; protected set; }
        public SetSmtpServerOptionsInput input { get; protected set; }

        public SetSmtpServerOptions(SetSmtpServerOptionsInput input)
           : base(input)
        {
            this.input = input;
        }

        protected override async Task<SetSmtpServerOptionsOutput> ActionBody()
        {
            // Produces JSON such as
            // {"SmtpServer":"host","SecureConnection":1,"ConvertToPlainText":0}, in which the
            // flags stay integers.
            Options = Json.Encode(new
            {
                SmtpServer = input.Server,
                SecureConnection = input.SecureConnection,
                ConvertToPlainText = input.ConvertToPlainText
            });

            // Options has no store attribute, so the value reaches the store through SmtpOptions.
            SmtpOptions = Options;

            SaveStoreProperties();

            WriteToLog("SMTP options have been saved.");
            return new SetSmtpServerOptionsOutput() { Succeded = true };
        }
    }
}
