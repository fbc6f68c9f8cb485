// Stand-in for Microsoft.SharePoint.Client.WorkflowServices (CSOM): the workflow instances of the in-memory farm.
using System;
using System.Collections.Concurrent;

namespace Microsoft.SharePoint.Client.WorkflowServices
{
    public partial class WorkflowInstanceService : ClientObject
    {
        internal static readonly ConcurrentDictionary<Guid, WorkflowInstance> Instances = new ConcurrentDictionary<Guid, WorkflowInstance>();

        public WorkflowInstance GetInstance(Guid instanceId)
        {
            return new WorkflowInstance(Context, instanceId);
        }

        /// <summary>
        /// The in-memory farm runs no workflow that waits for an event: the instance must be there, the event goes nowhere.
        /// </summary>
        public void PublishCustomEvent(WorkflowInstance instance, string eventName, string payload)
        {
            Context.AddQuery(() => WorkflowInstance.Find(instance.Id));
        }
    }
}
