/*
 * Workflow action that schedules an existing MailChimp campaign at a given time, using an API key.
 * All three values come from the input and must be non-empty. The awaited client call receives the
 * time as the raw string, and the schedule is logged only after that call returns.
 */
using FenmeBex.Activities.Common;
using WelteNo.Common.Social;
using System;
using System.Threading.Tasks;

namespace WelteNo
{
  public class ScheduleMailChimpCampaignInput : WFActionInput
  {
    public string CampaignId { get; set; }
    public string ApiKey { get; set; }
    /// <summary>
    /// Passed to the client as a raw string; this class checks only that it is non-empty and never
    /// parses its format.
    /// </summary>
    public string ScheduleTime { get; set; }
  }

  public class ScheduleMailChimpCampaignOutput : WFActionOutput
  {
  }

  [WFAction(ID = "{D47A4FF8-53B2-4188-904E-7E90539C9565}")]
  public class ScheduleMailChimpCampaign : DirectActionWF<ScheduleMailChimpCampaignInput, ScheduleMailChimpCampaignOutput>
  {
    public string CampaignId { get; protected set; }
    public string ApiKey { get; protected set; }
    public string ScheduleTime { get; protected set; }

    public ScheduleMailChimpCampaign(ScheduleMailChimpCampaignInput input)
      : base(input)
    {
      CampaignId = input.CampaignId;
      ApiKey = input.ApiKey;
      ScheduleTime = input.ScheduleTime;
    }

    protected void ValidateArguments()
    {
      if (string.IsNullOrEmpty(CampaignId))
        throw new ParameterEmptyException("CampaignId");

      if (string.IsNullOrEmpty(ApiKey))
        throw new ParameterEmptyException("ApiKey");

      // A whitespace-only time passes this IsNullOrEmpty check and reaches the client.
      if (string.IsNullOrEmpty(ScheduleTime))
        throw new ParameterEmptyException("ScheduleTime");
    }

    protected override async Task<ScheduleMailChimpCampaignOutput> ActionBody()
    {
      ValidateArguments();


      // Exceptions from the client propagate, so the log and the output are skipped.
      await MailChimpClient.ScheduleCampaignAsync(CampaignId, ApiKey, ScheduleTime);

      WriteToLog("Campaign '" + CampaignId + "' has been scheduled at '" + ScheduleTime + "'.");

      return new ScheduleMailChimpCampaignOutput() { Succeded = true };
    }
  }
}
