// Stand-in for Microsoft.SharePoint.Client.WorkflowServices (CSOM): the states of a workflow instance the in-memory
// farm gives.
namespace Microsoft.SharePoint.Client.WorkflowServices
{
    public enum WorkflowStatus
    {
        Started = 1,
        Canceled = 4,
        Terminated = 5,
    }
}
