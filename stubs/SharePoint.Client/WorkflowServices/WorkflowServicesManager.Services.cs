// Stand-in for Microsoft.SharePoint.Client.WorkflowServices (CSOM): the subscription and SharePoint 2010 interop
// services of an in-memory web.
namespace Microsoft.SharePoint.Client.WorkflowServices
{
    public partial class WorkflowServicesManager
    {
        public WorkflowSubscriptionService GetWorkflowSubscriptionService()
        {
            return new WorkflowSubscriptionService(Context, web);
        }

        public InteropService GetWorkflowInteropService()
        {
            return new InteropService(Context);
        }
    }
}
