/*
 * Runs a script under either the process identity or the Windows credentials stored by
 * SetCredentials. ExecuteScript logs the identity and impersonates when a login is set. It then
 * creates a new pipeline from the factory, forwards that pipeline's log events to this object's,
 * and runs the script. While impersonating, identity flow is suppressed for the run. Credentials
 * must be set before ExecuteScript to take effect and then apply to every later call.
 */
using System;
using System.Security.Principal;
using System.Threading;
using FenmeBex.Activities.Common;

namespace WelteNo.Common.Development.PowerShell
{
  internal class PowerShellRuntime : IPowerShellRuntime, ICanWriteToLog
  {
    private readonly IPipelineFactory _pipelineFactory;

    /// <summary>
    /// Can impersonate ?
    /// </summary>
    protected bool IsImpersonate => !string.IsNullOrWhiteSpace(loginName);

    #region Fields

    private string loginName;
    private string password;

    #endregion

    #region Constructors

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="pipelineFactory">Pipeline factory</param>
    public PowerShellRuntime(IPipelineFactory pipelineFactory)
    {
      _pipelineFactory = pipelineFactory ?? throw new ArgumentNullException(nameof(pipelineFactory));
    }

    #endregion

    /// <summary>
    /// Execute PowerShell Script
    /// </summary>
    /// <param name="script">Script</param>
    /// <param name="context">Context</param>
    /// <returns></returns>
    public ScriptExecutionResult ExecuteScript(string script, IPowerShellContext context)
    {
      // Logging the identity before and after Impersonate shows in the log whether the switch took
      // effect.
      OnWriteToLog("Identity: " + WindowsIdentity.GetCurrent().Name);
      // Impersonate returns null when no login is set, and a using statement on null skips
      // disposal, so that path needs no special case.
      using (Impersonate())
      {
        OnWriteToLog("Identity: " + WindowsIdentity.GetCurrent().Name);
        using (IPowerShellPipeline pipeline = _pipelineFactory.CreatePipeline())
        {
          pipeline.WriteToLog += (e, a) => OnWriteToLog(a.Message);
          pipeline.WriteToServerLog += (e, a) => OnWriteToServerLog(a.Message);

          // Starts as a default control; Undo is called on it only when flow is reported
          // suppressed.
          AsyncFlowControl flowControl = default(AsyncFlowControl);
          if (IsImpersonate)
          {
            // Stops the impersonated Windows identity from flowing to asynchronous work started
            // during the script.
            flowControl = System.Security.SecurityContext.SuppressFlowWindowsIdentity();
          }

          try
          {
            return pipeline.ExecuteScript(script, context);
          }
          finally
          {
            // Undo runs only when flow is suppressed, because Undo on a control that never
            // suppressed flow throws.
            if (System.Security.SecurityContext.IsFlowSuppressed())
            {
              flowControl.Undo();
            }
          }
        }
      }
    }

    /// <summary>
    /// Sets a custom credentials
    /// </summary>
    /// <param name="loginName">Login name</param>
    /// <param name="password">Password</param>
    public void SetCredentials(string loginName, string password)
    {
      // Both values must be non-blank; a valid pair replaces any earlier one.
      if (string.IsNullOrWhiteSpace(loginName))
      {
        throw new ArgumentException("The loginName cannot be empty.");
      }

      if (string.IsNullOrWhiteSpace(password))
      {
        throw new ArgumentException("The password cannot be empty.");
      }

      this.loginName = loginName;
      this.password = password;
    }

    /// <summary>
    /// Impersonate
    /// </summary>
    /// <returns></returns>
    protected ImpersonationContext Impersonate()
    {
      if (IsImpersonate)
      {
        WindowsImpersonation wimp = new WindowsImpersonation(loginName, password);
        // The impersonated token is obtained with a batch logon.
        return wimp.Impersonate(Interop.LogonType.LOGON32_LOGON_BATCH);
      }

      return null;
    }

    #region ICanWriteToLog Implementation

    public event EventHandler<WriteToLogEventArgs> WriteToLog;
    public event EventHandler<WriteToLogEventArgs> WriteToServerLog;

    public void OnWriteToLog(string message)
    {
      WriteToLog?.Invoke(this, new WriteToLogEventArgs(message));
    }

    public void OnWriteToServerLog(string message)
    {
      WriteToServerLog?.Invoke(this, new WriteToLogEventArgs(message));
    }

    #endregion
  }
}
