// Stand-in for Microsoft.SharePoint.Workflow.ClientEventService (SharePoint server object model): 002 imports the namespace but uses none of its types.
namespace Microsoft.SharePoint.Workflow.ClientEventService
{
    internal static class WorkflowClientEventServiceNamespace
    {
    }
}
