// Stand-in for Microsoft.SharePoint.Client.WorkflowServices (CSOM): starting and terminating workflows of the
// in-memory farm.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Client.WorkflowServices
{
    public partial class WorkflowInstanceService
    {
        public WorkflowInstanceService(ClientRuntimeContext context) : base(context)
        {
        }

        public ClientResult<Guid> StartWorkflow(WorkflowSubscription subscription, IDictionary<string, object> payload)
        {
            return StartWorkflowOnListItem(subscription, 0, payload);
        }

        public ClientResult<Guid> StartWorkflowOnListItem(WorkflowSubscription subscription, int itemId, IDictionary<string, object> payload)
        {
            if (subscription == null) throw new ArgumentNullException("subscription");
            var result = new ClientResult<Guid>();
            // This stub starts an instance without using the subscription, item id or payload,
            // which the CSOM call hands to the workflow service.
            Context.AddQuery(() => result.Value = WorkflowInstance.Start(Context).Id);
            return result;
        }

        public void TerminateWorkflow(WorkflowInstance instance)
        {
            Context.AddQuery(() => WorkflowInstance.Find(instance.Id).SetState(WorkflowStatus.Terminated));
        }
    }
}
