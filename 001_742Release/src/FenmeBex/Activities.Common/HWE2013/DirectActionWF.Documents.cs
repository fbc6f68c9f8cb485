using System;

namespace FenmeBex.Activities.Common.HWE2013
{
    /// <summary>
    /// What the document, folder and copy actions take from their base: the credentials to connect with, the logger
    /// they hand to helpers, and the hand-back of a long action to the workflow.
    /// </summary>
    public abstract partial class DirectActionWF<T, V>
    {
        private ActionLogger logger;

        /// <summary>
        /// The input the action was made from.
        /// </summary>
        protected T Input { get; private set; }

        /// <summary>
        /// The credentials the workflow saved with SetAuthentication (the action's TokenSharePoint,
        /// LoginPassSharePoint and TokenSPAutoLogon), for WelteNo.SharePoint.Connect.
        /// </summary>
        protected ISPWF AuthFromWF
        {
            get { return this as ISPWF; }
        }

        /// <summary>
        /// The service principal (SPN) that Kerberos delegation to SharePoint would name; the actions web application
        /// acts with the workflow's credentials and has none.
        /// </summary>
        protected string ServicePrincipalName
        {
            get { return null; }
        }

        /// <summary>
        /// The key of this run in the logs: the workflow instance it belongs to.
        /// </summary>
        protected Guid Key
        {
            get { return InstanceWFId; }
        }

        /// <summary>
        /// Writes what helpers report to this action's server log.
        /// </summary>
        protected ActionLogger Logger
        {
            get { return logger ?? (logger = new ActionLogger(WriteToServerLog)); }
        }

        /// <summary>
        /// Saves the action's store properties (how far it got) and hands it back to the workflow, which runs its next
        /// stage.
        /// </summary>
        protected V ResumeInTimeouts(int itemsDone)
        {
            SaveStoreProperties();
            WriteToLog(string.Format("{0} item(s) done in stage {1}; the action goes on in its next stage.", itemsDone, Stage));
            return new V { State = State.Waiting };
        }
    }
}
