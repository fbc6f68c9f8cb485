// Stand-in for Microsoft.SharePoint.Client.WorkflowServices (CSOM): the workflow services of an in-memory web.
namespace Microsoft.SharePoint.Client.WorkflowServices
{
    public partial class WorkflowServicesManager : ClientObject
    {
        private readonly Web web;

        public WorkflowServicesManager(ClientRuntimeContext context, Web web) : base(context)
        {
            this.web = web;
        }

        public WorkflowInstanceService GetWorkflowInstanceService()
        {
            return new WorkflowInstanceService(Context);
        }
    }
}
