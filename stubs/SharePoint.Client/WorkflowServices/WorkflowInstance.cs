// Stand-in for Microsoft.SharePoint.Client.WorkflowServices (CSOM): a running workflow of an in-memory web.
using System;

namespace Microsoft.SharePoint.Client.WorkflowServices
{
    public partial class WorkflowInstance : ClientObject
    {
        internal WorkflowInstance(ClientRuntimeContext context, Guid id) : base(context)
        {
            Id = id;
        }

        public Guid Id { get; private set; }
    }
}
