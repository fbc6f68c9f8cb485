// Stand-in for Microsoft.SharePoint.Client.WorkflowServices (CSOM): a running workflow of an in-memory web.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Client.WorkflowServices
{
    public partial class WorkflowInstance : ClientObject
    {
        internal WorkflowInstance(ClientRuntimeContext context, Guid id) : base(context)
        {
            Id = id;
        }

        public Guid Id { get; private set; }

        /// <summary>
        /// Custom events published to this instance, name and payload.
        /// </summary>
        internal List<KeyValuePair<string, string>> Events { get; } = new List<KeyValuePair<string, string>>();
    }
}
