/*
 * Workflow action that deletes a MailChimp campaign by id, using the API key given in the input.
 * Both values come straight from the input and no stored property is restored. The awaited delete
 * runs before the log line, so a failing delete throws and nothing is logged.
 */
using FenmeBex.Activities.Common;
using WelteNo.Common.Social;
using System;
using System.Threading.Tasks;

namespace WelteNo
{
  public class DeleteMailChimpCampaignInput : WFActionInput
  {
    public string CampaignId { get; set; }
    public string ApiKey { get; set; }
  }

  public class DeleteMailChimpCampaignOutput : WFActionOutput
  {
  }

  [WFAction(ID = "{1FA5B265-D8B9-4F90-A177-DA6B9C002EF1}")]
  public class DeleteMailChimpCampaign : DirectActionWF<DeleteMailChimpCampaignInput, DeleteMailChimpCampaignOutput>
  {
    public string CampaignId { get; protected set; }
    public string ApiKey { get; protected set; }

    public DeleteMailChimpCampaign(DeleteMailChimpCampaignInput input)
      : base(input)
    {
      CampaignId = input.CampaignId;
      ApiKey = input.ApiKey;
    }

    protected void ValidateArguments()
    {
      // IsNullOrEmpty, so a whitespace-only id or key passes validation and reaches the client.
      if (string.IsNullOrEmpty(CampaignId))
        throw new ParameterEmptyException("CampaignId");

      if (string.IsNullOrEmpty(ApiKey))
        throw new ParameterEmptyException("ApiKey");
    }

    protected override async Task<DeleteMailChimpCampaignOutput> ActionBody()
    {
      ValidateArguments();

      // Any exception from the client propagates unchanged, and no Succeded output is built.
      await MailChimpClient.DeleteCampaignAsync(CampaignId, ApiKey);

      WriteToLog("Campaign '" + CampaignId + "' has been deleted.");

      return new DeleteMailChimpCampaignOutput() { Succeded = true, };
    }
  }
}
