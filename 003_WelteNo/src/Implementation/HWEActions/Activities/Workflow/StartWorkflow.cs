/*
 * Starts a SharePoint workflow for an action, taking the workflow name, target URL, engine type,
 * optional JSON parameters and credentials from the input. ActionBody first validates and
 * normalizes these values, then restores stored properties and opens a client context. It loads
 * the list item at the URL, lists the site's workflow subscriptions and picks one by name with an
 * engine-specific filter. The start call is wrapped in a delegate and run through a retrying
 * query, and the new instance ID is returned as OutputVariable.
 */
using FenmeBex.Activities.Common;
using FenmeBex.Activities.Common.Factories;
using WelteNo.Helpers;
using Microsoft.SharePoint.Client.WorkflowServices;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;

namespace WelteNo
{
    /// <summary>
    /// The output of Start workflow.
    /// </summary>
    public class StartWorkflowOutput : WFActionOutput
    {
        /// <summary>
        /// Gets or sets the output variable.
        /// </summary>
        public string OutputVariable { get; set; }
    }

    /// <summary>
    /// The caller HWE SQL task uses to start a SharePoint workflow.
    /// </summary>
    [WFActionAttribute(ID = "{80117DE3-95CB-4C4B-BAFD-B7B63CB3183D}")]
    public class StartWorkflow : DirectActionWF<StartWorkflowInput, StartWorkflowOutput>, ISPWF
    {
        /// <summary>
        /// Matched against subscription names ignoring case, and required to be non-blank by
        /// ValidateArguments.
        /// </summary>
        public string WorkflowName;

        /// <summary>
        /// The url of the SharePoint web.
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Type of the workflow. Available values:  2010, 2013.
        /// </summary>
        public WorkflowEngine Type { get; set; }

        /// <summary>
        /// The temporary workflow  variable, which is used to feed into the main, public variable later.
        /// </summary>
        public JContainer WorkflowParametersTmp { get; set; }

        /// <summary>
        /// The token used for the access to SharePoint.
        /// </summary>
        public string TokenOrLoginPass { get; protected set; }

        /// <summary>
        /// The workflow variable
        /// </summary>
        public Dictionary<string, object> WorkflowParameters { get; set; }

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
        /// Initializes a new instance of the <see cref="StartWorkflow" /> class.
        /// </summary>
        /// <param name="input">The input.</param>
        public StartWorkflow(StartWorkflowInput input) : base(input)
        {
            WorkflowName = input.WorkflowName;
            Url = input.Url;
            Type = input.Type;
            // A null value passes through the cast unchanged and becomes an empty parameter
            // dictionary in ValidateArguments.
            WorkflowParametersTmp = (JContainer)input.WorkflowParameters;
            TokenOrLoginPass = input.TokenOrLoginPass;
        }

        /// <summary>
        /// Validates the arguments of the action.
        /// </summary>
        public void ValidateArguments()
        {
            if (string.IsNullOrWhiteSpace(WorkflowName))
                throw new ParameterEmptyException(nameof(WorkflowName));
            // A blank Url falls back to the base action's TargetUri, so the list item lookup uses
            // that address instead.
            if (string.IsNullOrWhiteSpace(Url))
                Url = TargetUri.ToString();
            try
            {
                // The Uri is built only to check the format; any exception from the constructor is
                // replaced by a ParameterException.
                new Uri(Url);
            }
            catch (Exception)
            {
                throw new ParameterException("The specified Url has wrong format.");
            }

            // Starting from an empty dictionary means that, with no parameters given, the workflow
            // still gets an empty, non-null WorkflowParameters.
            Dictionary<string, object> dic = new Dictionary<string, object>();
            if (WorkflowParametersTmp == null || TryGetDictionary(WorkflowParametersTmp, out dic))
                WorkflowParameters = dic;
            else
            {
                throw new ParameterException("The specified WorkflowParameters variable has wrong format.");
            }

        }
        
        protected override async Task<StartWorkflowOutput> ActionBody()
        {
            ValidateArguments();
            // Runs after validation and before the context is created, because this instance is
            // passed to the context factory together with TokenOrLoginPass.
            RestoreStoreProperties();
            using (var SP = await GetContextCreateFactory(new Uri(Url), this, TokenOrLoginPass))
            {
                WorkflowServicesManager wfServicesManager = new WorkflowServicesManager(SP.cnt, SP.cnt.Web);

                // The Url is used as the list item's address, so it must point at an item and not
                // only at the web.
                ListItem item = SP.cnt.Web.GetListItem(Url);
                // The item and its parent list are loaded in one round trip; item.Id is needed by
                // the 2010 branch.
                RetryableClientQuery.ExecuteQuery(SP.cnt, () => { SP.cnt.Load(item); SP.cnt.Load(item.ParentList); });

                ClientResult<Guid> result = null;

                Func<ClientResult<Guid>> resultFunc;

                // Any Type other than V2010 takes the 2013 branch.
                if (Type == WorkflowEngine.V2010)
                {
                    WorkflowSubscriptionService wfSubscriptionService = null;
                    WorkflowSubscriptionCollection wfSubscriptions = null;
                    // The service lookup and enumeration are queued and executed together, so
                    // wfSubscriptions is filled before the filter below reads it.
                    RetryableClientQuery.ExecuteQuery(SP.cnt, () =>
                    {
                        wfSubscriptionService = wfServicesManager.GetWorkflowSubscriptionService();
                        wfSubscriptions = wfSubscriptionService.EnumerateSubscriptions();
                        SP.cnt.Load(wfSubscriptions);
                    });

                    // Only subscriptions that have a non-null SharePointWorkflowContext property
                    // are considered; the name comparison ignores case, so "Approval" matches
                    // "approval", and the first match wins.
                    WorkflowSubscription wfSubscription = wfSubscriptions.Where(sub => sub.PropertyDefinitions.ContainsKey("SharePointWorkflowContext") && sub.PropertyDefinitions["SharePointWorkflowContext"] != null && sub.Name.Equals(WorkflowName, System.StringComparison.OrdinalIgnoreCase))?.FirstOrDefault();

                    WorkflowInstanceService wfInstanceService = wfServicesManager.GetWorkflowInstanceService();
                    // Wrapped in a delegate so the start request is queued inside the retrying
                    // query below instead of being sent here.
                    resultFunc = () => wfInstanceService.StartWorkflowOnListItem(wfSubscription, item.Id, WorkflowParameters);
                    
                }
                else
                {
                    WorkflowSubscriptionService wfSubscriptionService = null;
                    WorkflowSubscriptionCollection wfSubscriptions = null;
                    RetryableClientQuery.ExecuteQuery(SP.cnt, () =>
                    {
                        wfSubscriptionService = wfServicesManager.GetWorkflowSubscriptionService();
                        wfSubscriptions = wfSubscriptionService.EnumerateSubscriptions();
                        SP.cnt.Load(wfSubscriptions);
                    });

                    // Here subscriptions qualify by having a non-empty DefinitionId rather than by
                    // the context property used in the 2010 branch.
                    WorkflowSubscription wfSubscription = wfSubscriptions.Where(sub => sub.DefinitionId != default(Guid) && sub.Name.Equals(WorkflowName, System.StringComparison.OrdinalIgnoreCase))?.FirstOrDefault();

                    WorkflowInstanceService wfInstanceService = wfServicesManager.GetWorkflowInstanceService();
                    resultFunc = () => wfInstanceService.StartWorkflow(wfSubscription, WorkflowParameters);

                }

                // result is assigned inside the query delegate, and its Value can be read only
                // after this query has executed.
                RetryableClientQuery.ExecuteQuery(SP.cnt, () => result = resultFunc.Invoke());

                WriteToLog($"The SharePoint workflow '{WorkflowName}' has been initiated successfully. Instance ID: {result.Value}");

                // OutputVariable holds the new instance GUID in the default hyphenated text form.
                return new StartWorkflowOutput
                {
                    Succeded = true,
                    OutputVariable = result.Value.ToString()
                };
            }

        }
    }
}
