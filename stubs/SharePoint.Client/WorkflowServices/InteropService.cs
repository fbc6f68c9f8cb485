// Stand-in for Microsoft.SharePoint.Client.WorkflowServices (CSOM): the SharePoint 2010 workflows of the in-memory
// farm, which share its instances.
using System;

namespace Microsoft.SharePoint.Client.WorkflowServices
{
    public class InteropService : ClientObject
    {
        internal InteropService(ClientRuntimeContext context) : base(context)
        {
        }

        public void CancelWorkflow(Guid instanceId)
        {
            Context.AddQuery(() => WorkflowInstance.Find(instanceId).SetState(WorkflowStatus.Canceled));
        }
    }
}
