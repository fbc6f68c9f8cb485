/*
 * Runs three MailChimp campaign calls: delete, replicate and schedule. Each call builds a new
 * MailChimpApi for the given key and returns that object's task without awaiting it. The replicate
 * call's task yields a string.
 */
using System.Threading.Tasks;

namespace WelteNo.Common.Social
{
    /// <summary>
    /// The MailChimp campaign calls of the actions, each with the account's API key.
    /// </summary>
    public static class MailChimpClient
    {
        public static Task DeleteCampaignAsync(string campaignId, string apiKey)
        {
            return new MailChimpApi(apiKey).DeleteMailChimpCampaign(campaignId);
        }

        public static Task<string> ReplicateCampaignAsync(string campaignId, string apiKey)
        {
            return new MailChimpApi(apiKey).ReplicateMailChimpCampaign(campaignId);
        }

        public static Task ScheduleCampaignAsync(string campaignId, string apiKey, string scheduleTime)
        {
            return new MailChimpApi(apiKey).ScheduleMailChimpCampaign(campaignId, scheduleTime);
        }
    }
}
