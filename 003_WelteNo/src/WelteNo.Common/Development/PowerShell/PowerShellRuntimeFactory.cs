/*
 * Public entry point that builds a PowerShell runtime on a pipeline factory, so each script run
 * gets a new runspace; the runtime starts without credentials.
 */
using System.Management.Automation;
using System.Security;
using FenmeBex.Activities.Common;
using System.Security.Principal;

namespace WelteNo.Common.Development.PowerShell
{
    public static class PowerShellRuntimeFactory
    {
        /// <summary>
        /// Creates PowerShell Runtime.
        /// </summary>
        /// <returns>IPowerShellRuntime</returns>
        public static IPowerShellRuntime CreateRuntime()
        {
            return new PowerShellRuntime(new PipelineFactory());
        }
    }
}
