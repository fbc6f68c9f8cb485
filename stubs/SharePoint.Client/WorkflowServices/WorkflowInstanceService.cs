// Stand-in for Microsoft.SharePoint.Client.WorkflowServices (CSOM): the workflow instances of the in-memory farm.
using System;
using System.Collections.Concurrent;

namespace Microsoft.SharePoint.Client.WorkflowServices
{
    public partial class WorkflowInstanceService : ClientObject
    {
        internal static readonly ConcurrentDictionary<Guid, WorkflowInstance> Instances = new ConcurrentDictionary<Guid, WorkflowInstance>();

        internal WorkflowInstanceService(ClientRuntimeContext context, Web web) : base(context)
        {
        }

        public WorkflowInstance GetInstance(Guid instanceId)
        {
            return new WorkflowInstance(Context, instanceId);
        }

        public void PublishCustomEvent(WorkflowInstance instance, string eventName, string payload)
        {
            Context.AddQuery(() =>
            {
                WorkflowInstance running;
                if (!Instances.TryGetValue(instance.Id, out running))
                    throw new ServerException("The workflow instance was not found.", "System.ArgumentException", -2146233086);
                lock (running.Events)
                    running.Events.Add(new System.Collections.Generic.KeyValuePair<string, string>(eventName, payload));
            });
        }
    }
}
