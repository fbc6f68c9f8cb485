// Stand-in for Microsoft.SharePoint.Client.WorkflowServices (CSOM): the workflow subscriptions of an in-memory web.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Client.WorkflowServices
{
    public class WorkflowSubscriptionCollection : ClientObjectCollection<WorkflowSubscription>
    {
        internal WorkflowSubscriptionCollection(ClientRuntimeContext context, Func<IEnumerable<WorkflowSubscription>> subscriptions)
            : base(context, subscriptions)
        {
        }
    }
}
