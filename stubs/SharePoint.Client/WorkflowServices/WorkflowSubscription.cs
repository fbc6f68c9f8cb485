// Stand-in for Microsoft.SharePoint.Client.WorkflowServices (CSOM): an association of a workflow definition with a web
// or list of the in-memory farm.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Client.WorkflowServices
{
    public class WorkflowSubscription : ClientObject
    {
        public WorkflowSubscription(ClientRuntimeContext context) : base(context)
        {
        }

        public Guid Id { get; set; }
        public string Name { get; set; }
        public Guid DefinitionId { get; set; }
        public IDictionary<string, string> PropertyDefinitions { get; } = new Dictionary<string, string>();
    }
}
