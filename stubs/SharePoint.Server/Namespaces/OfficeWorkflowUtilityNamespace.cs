// Stand-in for Microsoft.Office.Workflow.Utility (SharePoint Server's workflow utilities): 002 imports the namespace but uses none of its types.
namespace Microsoft.Office.Workflow.Utility
{
    internal static class OfficeWorkflowUtilityNamespace
    {
    }
}
