/*
 * Wraps MailChimp.Net calls that create, send, schedule, replicate and delete campaigns, and that
 * subscribe or unsubscribe list members. Every public operation first resolves its list or
 * campaign through GetListAsync or GetCampaignAsync. Those helpers accept either an id or a name
 * (a title for campaigns) and throw HweException when neither matches. The operation then acts on
 * the resolved id through the manager built in the constructor from the API key. A missing member
 * on unsubscribe is reported through the WriteToLog event rather than thrown.
 */
using FenmeBex.Activities.Common;
using WelteNo.Common.Strings;
using MailChimp.Net;
using MailChimp.Net.Core;
using MailChimp.Net.Models;
using System;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;


namespace WelteNo.Common.Social
{
    public class MailChimpApi : ICanWriteToLog
    {
        /// <summary>
        /// CreateMailChimpCampaign casts its int CampaignType to these values, so callers pass the
        /// numbers directly; 20, 21 and 22 all take the same template path.
        /// </summary>
        public enum CampaignTypeKind
        {
            Html = 0,
            PlainText = 1,
            BaseTemplate = 20,
            GalleryTemplate = 21,
            UserTemplate = 22
        };

        public event EventHandler<WriteToLogEventArgs> WriteToLog;

        public event EventHandler<WriteToLogEventArgs> WriteToServerLog;

        private string ApiKey;

        private MailChimpManager _manager;

        public MailChimpApi(string ApiKey)
        {
            // ServicePointManager is static, so this callback applies to every HTTPS connection in
            // the AppDomain, not only to MailChimp calls.
            ServicePointManager.ServerCertificateValidationCallback = CertificateValidationCallBack;
            this.ApiKey = ApiKey;
            this._manager = new MailChimpManager(ApiKey);
        }

        protected MailChimpManager Manager
        {
            get { return this._manager; }
        }

        /// <summary>
        /// Resolving first lets CampaignId be either an id or a campaign title.
        /// </summary>
        public async Task SendMailChimpCampaign(string CampaignId)
        {
            Campaign campaign = await this.GetCampaignAsync(CampaignId);
            await this.Manager.Campaigns.SendAsync(campaign.Id);
        }

        /// <summary>
        /// Sender name and reply-to address come from the target list's campaign defaults, so the
        /// list must have them set.
        /// </summary>
        public async Task<string> CreateMailChimpCampaign(string ToListName, string Subject, string ToName, 
            int CampaignType, string Body, int TemplateId)
        {
            List list = await this.GetListAsync(ToListName);

            Campaign campaign = new Campaign
            {
                Recipients = new Recipient
                {
                    ListId = list.Id
                },
                Settings = new Setting
                {
                    SubjectLine = Subject,
                    ToName = ToName,
                    FromName = list.CampaignDefaults.FromName,
                    ReplyTo = list.CampaignDefaults.FromEmail
                },
                Type = MailChimp.Net.Core.CampaignType.Regular
            };


            ContentRequest content = new ContentRequest();
            // Example: CampaignType 1 puts Body into PlainText and switches the campaign type to
            // Plaintext. CampaignType 21 sets TemplateId and parses Body into template sections
            // split on '='. Any other number leaves the content request empty and the campaign
            // Regular.
            switch ((CampaignTypeKind)CampaignType)
            {
                case CampaignTypeKind.Html:
                    content.Html = Body;
                    break;
                case CampaignTypeKind.PlainText:
                    content.PlainText = Body;
                    campaign.Type = MailChimp.Net.Core.CampaignType.Plaintext;
                    break;
                case CampaignTypeKind.BaseTemplate:
                case CampaignTypeKind.GalleryTemplate:
                case CampaignTypeKind.UserTemplate:
                    content.Template.Id = TemplateId;
                    content.Template.Sections = Body.ToObjectDictionary('=');
                    break;
            }
            
            // The campaign must exist before content can be attached to its id; if the content
            // call throws, the created campaign stays on the server and its id is not returned.
            Campaign result = await this.Manager.Campaigns.AddAsync(campaign);
            await this.Manager.Content.AddOrUpdateAsync(result.Id, content);
            return result.Id;
        }

        public async Task DeleteMailChimpCampaign(string CampaignId)
        {
            Campaign campaign = await this.GetCampaignAsync(CampaignId);
            await this.Manager.Campaigns.DeleteAsync(campaign.Id);
        }

        public async Task<string> ReplicateMailChimpCampaign(string CampaignId)
        {
            Campaign campaign = await this.GetCampaignAsync(CampaignId);
            Campaign result = await this.Manager.Campaigns.ReplicateCampaignAsync(campaign.Id);
            return result.Id;
        }

        /// <summary>
        /// ScheduleTime is passed through as the given string; no parsing or validation happens
        /// here.
        /// </summary>
        public async Task ScheduleMailChimpCampaign(string CampaignId, string ScheduleTime)
        {
            Campaign campaign = await this.GetCampaignAsync(CampaignId);
            await this.Manager.Campaigns.ScheduleAsync(campaign.Id, new CampaignScheduleRequest()
            {
                ScheduleTime = ScheduleTime
            });
        }

        public async Task SubscribeToMailChimpListAsync(string ListName, string Email)
        {
            List list = await this.GetListAsync(ListName);
            // AddOrUpdate also resets an existing member, including an unsubscribed one, to
            // Subscribed.
            await this.Manager.Members.AddOrUpdateAsync(list.Id, new Member
            {
                EmailAddress = Email,
                Status = Status.Subscribed
            });
        }

        public async Task UnsubscribeFromMailChimpListAsync(string ListName, string Email, int DeleteCompletely, int SendGoodbye, int Notify)
        {
            List list = await this.GetListAsync(ListName);
            // When the member is absent, the method only logs and returns instead of throwing.
            bool memberExists = await this.Manager.Members.ExistsAsync(list.Id, Email, null, true);
            if (memberExists)
            {
                // Only the value 1 deletes; any other value keeps the member and marks it
                // Unsubscribed.
                if (DeleteCompletely == 1)
                {
                    await this.Manager.Members.DeleteAsync(list.Id, Email);
                }
                else
                {
                    // The full member record is fetched and written back so that only the status
                    // changes.
                    Member info = await this.Manager.Members.GetAsync(list.Id, Email, null);
                    info.Status = Status.Unsubscribed;
                    await this.Manager.Members.AddOrUpdateAsync(list.Id, info);
                }
            }
            else
            {
                this.OnWriteToLog($"Member '{Email}' doesn't exist in list '{list.Name}'.");
            }
        }

        /// <summary>
        /// Unlike Manager, this returns a fresh manager on each call, sharing only the API key.
        /// </summary>
        protected MailChimpManager GetManager()
        {
            return new MailChimpManager(this.ApiKey);
        }

        protected bool CertificateValidationCallBack(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // The connection is accepted only when the certificate chain and host name validate
            // with no policy errors.
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Tries the argument as a list id first; a not-found response is swallowed so the name
        /// lookup can run.
        /// </summary>
        protected async Task<List> GetListAsync(string listNameOrId)
        {
            List list = null;
            try
            {
                list = (await this.Manager.Lists.GetAsync(listNameOrId));
            }
            catch (MailChimpNotFoundException)
            { }

            if (list == null)
            {
                ListRequest filter = null;
                // The name comparison is case-insensitive and takes the first match from the lists
                // returned by GetAllAsync with a null filter.
                list = (await this.Manager.Lists.GetAllAsync(filter)).FirstOrDefault(l => l.Name.Equals(listNameOrId, StringComparison.OrdinalIgnoreCase));
                if (list == null)
                {
                    throw new HweException("Could not find list '" + listNameOrId + "'.");
                }
            }
            return list;
        }

        protected async Task<Campaign> GetCampaignAsync(string campaignName)
        {
            // An empty string also raises ArgumentNullException, not only null.
            if (String.IsNullOrEmpty(campaignName))
            {
                throw new ArgumentNullException("campaignName");
            }

            Campaign campaign = null;
            try
            {
                campaign = (await this.Manager.Campaigns.GetAsync(campaignName));
            }
            catch (MailChimpNotFoundException)
            { }

            if (campaign == null)
            {
                // Falls back to matching campaign titles case-insensitively; the first match wins.
                campaign = (await this.Manager.Campaigns.GetAllAsync((CampaignRequest)null)).FirstOrDefault(c => c.Settings.Title.Equals(campaignName, StringComparison.OrdinalIgnoreCase));
                if (campaign == null)
                {
                    throw new HweException("Could not find campaign '" + campaignName + "'.");
                }
            }
            return campaign;
        }

        protected void OnWriteToLog(string message)
        {
            // With no subscribers the message is silently dropped.
            this.WriteToLog?.Invoke(this, new WriteToLogEventArgs(message));
        }

        protected void OnWriteToServerLog(string message)
        {
            this.WriteToServerLog?.Invoke(this, new WriteToLogEventArgs(message));
        }

        /// <summary>
        /// Maps Html and every template kind to "regular" and PlainText to "plaintext"; any other
        /// value throws ArgumentOutOfRangeException.
        /// </summary>
        protected static string ToCampaignTypeName(CampaignTypeKind campaignType)
        {
            // ReSharper disable once SwitchStatementMissingSomeCases
            switch (campaignType)
            {
                case CampaignTypeKind.Html:
                case CampaignTypeKind.BaseTemplate:
                case CampaignTypeKind.GalleryTemplate:
                case CampaignTypeKind.UserTemplate:
                    return "regular";
                case CampaignTypeKind.PlainText:
                    return "plaintext";
            }

            // ReSharper disable once NotResolvedInText
            throw new ArgumentOutOfRangeException("campaignType");
        }
    }
}
