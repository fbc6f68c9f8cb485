/*
 * Sends an existing MailChimp campaign, found by its id, through the MailChimpApi wrapper. The
 * input class carries the campaign id and the API key. The action copies both in its constructor
 * and checks both in ValidateArguments, then makes a single awaited send call before it logs and
 * reports success.
 */
namespace WelteNo {
    #region Using Directives

    using System;
    using System.Threading.Tasks;
    using FenmeBex.Activities.Common;
    using WelteNo.Common.Social;

    #endregion

    #region SendMailChimpCampaignInput
    public class SendMailChimpCampaignInput : WFActionInput {
        #region Input Parameters

        [WFInputParameter(
            "Campaign Id",
            "Unique id of the campaign for which report is to be retrieved.")]
        public string CampaignId { get; set; }

        [WFInputParameter(
            "API key",
            "MailChimp API Key, see how to generate it here http://kb.mailchimp.com/integrations/api-integrations/about-api-keys#Finding-or-generating-your-API-key.")]
        public string ApiKey { get; set; }

        #endregion
    }
    #endregion


    #region SendMailChimpCampaignOutput
    public class SendMailChimpCampaignOutput : WFActionOutput {

    }
    #endregion


    #region SendMailChimpCampaign
    [WFAction(ID = "{580D4995-1BB1-40F4-81A2-860A2F3E9CC1}")]
    public class SendMailChimpCampaign : DirectActionWF<SendMailChimpCampaignInput, SendMailChimpCampaignOutput>
    {

        public string CampaignId { get; protected set; }
        public string ApiKey { get; protected set; }

        public SendMailChimpCampaign(SendMailChimpCampaignInput input)
            : base(input) {
            this.CampaignId = input.CampaignId;
            this.ApiKey = input.ApiKey;
        }


        /// <summary>
        /// Null or empty values are rejected, but whitespace-only strings pass these checks and
        /// reach the API call.
        /// </summary>
        protected void ValidateArguments() {
            if( string.IsNullOrEmpty( CampaignId ) ) {
                throw new ParameterEmptyException( "CampaignId" );
            }
            if( string.IsNullOrEmpty( ApiKey ) ) {
                throw new ParameterEmptyException( "ApiKey" );
            }
        }

        protected override async Task<SendMailChimpCampaignOutput> ActionBody() {
            ValidateArguments();
            // The API key goes to the client constructor and the campaign id goes to the send
            // call. Exceptions from either are not caught here, so success is logged and returned
            // only after the send completes.
            await new MailChimpApi( ApiKey ).SendMailChimpCampaign( CampaignId );
            WriteToLog( "Campaign '" + CampaignId + "' has been sent." );
            var result = new SendMailChimpCampaignOutput() { Succeded = true };
            return await Task.FromResult(result);
        }
    }
    #endregion
}
