// Stand-in for Microsoft.SharePoint.Client.WorkflowServices (CSOM): the state of a running workflow of the in-memory
// farm, kept by the instance the farm holds.
using System;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client.WorkflowServices
{
    public partial class WorkflowInstance
    {
        private WorkflowStatus status;
        private DateTime lastUpdated;

        public WorkflowStatus Status
        {
            get { return Find(Id).status; }
        }

        public DateTime LastUpdated
        {
            get { return Find(Id).lastUpdated; }
        }

        internal static WorkflowInstance Start(ClientRuntimeContext context)
        {
            var instance = new WorkflowInstance(context, Guid.NewGuid());
            instance.SetState(WorkflowStatus.Started);
            WorkflowInstanceService.Instances[instance.Id] = instance;
            return instance;
        }

        internal static WorkflowInstance Find(Guid id)
        {
            WorkflowInstance running;
            if (!WorkflowInstanceService.Instances.TryGetValue(id, out running))
                throw ServerErrors.Argument(string.Format("The workflow instance {0} was not found.", id));
            return running;
        }

        /// <summary>
        /// Puts the instance in a state (started, canceled, terminated), now.
        /// </summary>
        internal void SetState(WorkflowStatus state)
        {
            status = state;
            lastUpdated = DateTime.UtcNow;
        }
    }
}
