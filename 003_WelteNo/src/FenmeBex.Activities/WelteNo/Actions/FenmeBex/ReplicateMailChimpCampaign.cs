/*
 * Workflow action that copies a MailChimp campaign and returns the new campaign's id in Variable.
 * It checks that the id and API key are non-empty, then awaits the client's replicate call. It
 * logs the old and new ids and builds the output. Any failure from the client propagates before
 * the log and output.
 */
using FenmeBex.Activities.Common;
using WelteNo.Common.Social;
using System;
using System.Threading.Tasks;

namespace WelteNo
{
  public class ReplicateMailChimpCampaignInput : WFActionInput
  {
    public string CampaignId { get; set; }
    public string ApiKey { get; set; }
  }

  public class ReplicateMailChimpCampaignOutput : WFActionOutput
  {
    /// <summary>
    /// Receives the id returned by ReplicateCampaignAsync for the copy.
    /// </summary>
    public string Variable { get; set; }
  }

  [WFAction(ID = "{4904DD93-F71B-416D-B03F-4D135D2B9DA9}")]
  public class ReplicateMailChimpCampaign : DirectActionWF<ReplicateMailChimpCampaignInput, ReplicateMailChimpCampaignOutput>
  {
    public string CampaignId { get; protected set; }
    public string ApiKey { get; protected set; }

    public ReplicateMailChimpCampaign(ReplicateMailChimpCampaignInput input)
      : base(input)
    {
      CampaignId = input.CampaignId;
      ApiKey = input.ApiKey;
    }

    protected void ValidateArguments()
    {
      // IsNullOrEmpty, so whitespace-only values pass validation.
      if (string.IsNullOrEmpty(CampaignId))
        throw new ParameterEmptyException("CampaignId");

      if (string.IsNullOrEmpty(ApiKey))
        throw new ParameterEmptyException("ApiKey");
    }

    protected override async Task<ReplicateMailChimpCampaignOutput> ActionBody()
    {
      ValidateArguments();

      // The source CampaignId is left unchanged; only the returned id identifies the copy.
      var newCampaignId = await MailChimpClient.ReplicateCampaignAsync(CampaignId, ApiKey);

      WriteToLog("Campaign '" + CampaignId + "' has been replicated to '" + newCampaignId + "'.");

      return new ReplicateMailChimpCampaignOutput() { Succeded = true, Variable = newCampaignId };
    }
  }
}
