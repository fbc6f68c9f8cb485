// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data; Exchange is a server and no package is served):
// the properties of a task.
namespace Microsoft.Exchange.WebServices.Data
{
    public static class TaskSchema
    {
        public static readonly PropertyDefinition StartDate = new PropertyDefinition("StartDate");
    }
}
