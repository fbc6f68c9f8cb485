using FenmeBex.Activities.Common;
using FenmeBex.Activities.Common.Factories;
using WelteNo.Helpers;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.WorkflowServices;
using System;
using System.Threading.Tasks;

namespace WelteNo
{
    /// <summary>
    /// The variables that the HWE SQL workflow passes to the List Item Terminate Workflow activity.
    /// </summary>
    public class TerminateWorkflowInput : WFActionInput
    {
        /// <summary>
        /// Gets or sets the instance Id of a specific workflow.
        /// </summary>
        public string InstanceId { get; set; }

        /// <summary>
        /// Type of the workflow. Available values:  2010, 2013.
        /// </summary>
        public WorkflowEngine Type { get; set; }

        /// <summary>
        /// The URL of the list item the workflow action should be performed on.
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// The token for the access to SharePoint.
        /// </summary>
        public string TokenOrLoginPass { get; set; }
    }

    /// <summary>
    /// The output of Terminate Workflow.
    /// </summary>
    public class TerminateWorkflowOutput : WFActionOutput
    { }

    /// <summary>
    /// The caller HWE SQL task uses to terminate a SharePoint workflow.
    /// </summary>
    [WFActionAttribute(ID = "{CEADF995-116D-429C-A28C-F9290811474B}")]
    public class TerminateWorkflow : DirectActionWF<TerminateWorkflowInput, TerminateWorkflowOutput>, ISPWF
    {
        /// <summary>
        /// Filled only by ValidateArguments from InstanceIdStr; it stays Guid.Empty until
        /// validation has run.
        /// </summary>
        public Guid InstanceId;

        /// <summary>
        /// Gets or sets the instance Id of a specific workflow.
        /// </summary>
        public string InstanceIdStr { get; set; }

        /// <summary>
        /// Type of the workflow. Available values:  2010, 2013.
        /// </summary>
        public WorkflowEngine Type { get; set; }

        /// <summary>
        /// The URL of the list item the workflow action should be performed on.
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// The token for the access to SharePoint.
        /// </summary>
        public string TokenOrLoginPass { get; protected set; }

        /// <summary>
        /// The SharePoint Token.
        /// </summary>
        [WFStoreProperty]
        public string TokenSharePoint { get; protected set; }

        /// <summary>
        /// The token from SharePoint Auto Logon.
        /// </summary>
        [WFStoreProperty]
        public string TokenSPAutoLogon { get; protected set; }

        /// <summary>
        /// The login:password from SharePoint.
        /// </summary>
        [WFStoreProperty]
        public string LoginPassSharePoint { get; protected set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TerminateWorkflow" /> class.
        /// </summary>
        /// <param name="input">The input.</param>
        public TerminateWorkflow(TerminateWorkflowInput input) : base(input)
        {
            InstanceIdStr = input.InstanceId;
            Type = input.Type;
            Url = input.Url;
            TokenOrLoginPass = input.TokenOrLoginPass;
        }

        /// <summary>
        /// Validates the arguments of the action.
        /// </summary>
        public void ValidateArguments()
        {
            // A blank value and a non-GUID string both fail here with the same message.
            if (String.IsNullOrWhiteSpace(InstanceIdStr) || !Guid.TryParse(InstanceIdStr, out InstanceId))
                throw new ParameterException("The specified InstanceId has wrong format.");
            // Same fallback as in StartWorkflow: a blank Url is replaced by the target URI.
            if (String.IsNullOrWhiteSpace(Url))
                Url = TargetUri.ToString();
            try
            {
                new Uri(Url);
            }
            catch
            {
                throw new ParameterException("The specified Url has wrong format.");
            }
        }
        
        protected override async Task<TerminateWorkflowOutput> ActionBody()
        {
            ValidateArguments();
            RestoreStoreProperties();
            // Url only selects the site for the context. The list item is not loaded, because
            // termination works purely by instance ID.
            using (ClientContext clientContext = GetClientContextByTokenOrLoginPass(new Uri(Url), this, TokenOrLoginPass))
            {
                WorkflowServicesManager wfServicesManager = new WorkflowServicesManager(clientContext, clientContext.Web);
                
                Action terminateWF = null;

                // Only V2013 uses the instance service; every other Type goes through the interop
                // cancel path.
                if (Type == WorkflowEngine.V2013)
                {
                    WorkflowInstanceService wfInstanceService = wfServicesManager.GetWorkflowInstanceService();
                    // The instance is not fetched yet. The request is queued and goes to the
                    // server together with the terminate call when the query runs.
                    WorkflowInstance inst = wfInstanceService.GetInstance(InstanceId);
                    terminateWF = () =>
                    {
                        wfInstanceService.TerminateWorkflow(inst);
                    };
                }
                else
                {
                    InteropService interop = wfServicesManager.GetWorkflowInteropService();
                    terminateWF = () =>
                    {
                        interop.CancelWorkflow(InstanceId);
                    };
                }

                try
                {
                    RetryableClientQuery.ExecuteQuery(clientContext, () => terminateWF.Invoke(), null);

                    // The wording follows the path taken: the interop path cancels, the instance
                    // service terminates.
                    var act = Type == WorkflowEngine.V2010 ? "cancelled" : "terminated";
                    WriteToLog($"SharePoint workflow with '{InstanceId}' ID has been {act} successfully.");
                }
                catch (ServerException srvExc) when (srvExc.ServerErrorCode == -2147024809)
                {
                    // A server error with this code is reported as the instance not being found.
                    // Exceptions thrown here are not caught by the general handler below.
                    throw new HweException($"Could not terminate SharePoint {Type} workflow. Workflow with '{InstanceId}' ID not found.", srvExc);
                }
                catch (Exception ex)
                {
                    // Any other failure is wrapped with the server's message, so callers always
                    // receive an HweException.
                    throw new HweException($"Could not terminate SharePoint {Type} workflow. {ex.Message}", ex);
                }

                return new TerminateWorkflowOutput { Succeded = true };
            }
        }
    }
}
