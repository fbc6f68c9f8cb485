// Stand-in for Microsoft.SharePoint.Client.Workflow (the SharePoint client object model): 002 imports the namespace but uses none of its types.
namespace Microsoft.SharePoint.Client.Workflow
{
    internal static class ClientWorkflowNamespace
    {
    }
}
