// Stand-in for MailChimp.Net (MailChimp API 3.0 client; not served): the entry point: campaigns, their content, audiences and members of the account the API key opens.
using MailChimp.Net.Core;

namespace MailChimp.Net
{
    public class MailChimpManager
    {
        public MailChimpManager(string apiKey)
        {
            var api = new ApiConnection(apiKey);
            Campaigns = new CampaignLogic(api);
            Content = new ContentLogic(api);
            Lists = new ListLogic(api);
            Members = new MemberLogic(api);
        }

        public CampaignLogic Campaigns { get; private set; }

        public ContentLogic Content { get; private set; }

        public ListLogic Lists { get; private set; }

        public MemberLogic Members { get; private set; }
    }
}
