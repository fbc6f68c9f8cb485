/*
 * Input and output types for sending a MailChimp campaign by id with an API key.
 */
using FenmeBex.Activities.Common;
using WelteNo.Common.Social;

namespace WelteNo
{
  public class SendMailChimpCampaignInput : WFActionInput
  {
    public string CampaignId { get; set; }
    public string ApiKey { get; set; }
  }

  public class SendMailChimpCampaignOutput : WFActionOutput
  {
  }
}
