// Stand-in for Microsoft.SharePoint.Client.WorkflowServices (CSOM): the workflow subscriptions of the in-memory farm,
// kept by each web.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Client.WorkflowServices
{
    public class WorkflowSubscriptionService : ClientObject
    {
        private readonly Web web;

        internal WorkflowSubscriptionService(ClientRuntimeContext context, Web web) : base(context)
        {
            this.web = web;
        }

        private List<WorkflowSubscription> OfWeb()
        {
            return web.Node.WorkflowSubscriptions;
        }

        public WorkflowSubscriptionCollection EnumerateSubscriptions()
        {
            return new WorkflowSubscriptionCollection(Context, () => OfWeb().ToList());
        }

        /// <summary>
        /// Associates a workflow definition with the web: a new subscription, or the one with the same id again.
        /// </summary>
        public ClientResult<Guid> PublishSubscription(WorkflowSubscription subscription)
        {
            var result = new ClientResult<Guid>();
            Context.AddQuery(() =>
            {
                if (subscription.Id == Guid.Empty) subscription.Id = Guid.NewGuid();
                var list = OfWeb();
                list.RemoveAll(s => s.Id == subscription.Id);
                list.Add(subscription);
                result.Value = subscription.Id;
            });
            return result;
        }
    }
}
