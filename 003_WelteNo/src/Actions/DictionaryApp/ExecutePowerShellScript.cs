/*
 * Runs a PowerShell script through a runtime from PowerShellRuntimeFactory and returns its output
 * as one string. The runtime's log events are wired to this action's logs before anything runs.
 * Optional credentials come from the stored LoginPassPowerShell JSON, and the script executes in a
 * new PowerShellContext.
 */
using FenmeBex.Activities.Common;
using System;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Threading.Tasks;
using WelteNo.Common.Development.PowerShell;

namespace WelteNo
{
    public class ExecutePowerShellScriptInput : WFActionInput
    {
        public string Script { get; set; }
    }

    public class ExecutePowerShellScriptOutput : WFActionOutput
    {
        public string RunResult { get; set; }
    }

    [WFAction(ID = "{E92188A9-EC4E-4438-A544-929930D6C160}")]
    public class ExecutePowerShellScript : DirectActionWF<ExecutePowerShellScriptInput, ExecutePowerShellScriptOutput>
    {
        public string Script { get; set; }
        [WFStoreProperty]
        public string LoginPassPowerShell { get; protected set; }

        public ExecutePowerShellScript(ExecutePowerShellScriptInput input)
            : base(input)
        {
            Script = input.Script;
        }

        protected override async Task<ExecutePowerShellScriptOutput> ActionBody()
        {
            // Whitespace-only scripts are rejected, as well as null or empty ones.
            if (string.IsNullOrWhiteSpace(Script))
            {
                throw new ParameterEmptyException("Script");
            }

            IPowerShellRuntime runtime = PowerShellRuntimeFactory.CreateRuntime();
            runtime.WriteToLog += WriteToLog;
            runtime.WriteToServerLog += WriteToServerLog;
            if (!string.IsNullOrWhiteSpace(LoginPassPowerShell))
            {
                // Credentials are set only when the stored value is not blank, and that value is
                // read as a JSON object with Login and Password members.
                dynamic loginPass = Newtonsoft.Json.JsonConvert.DeserializeObject(LoginPassPowerShell);
                runtime.SetCredentials((string)loginPass.Login, (string)loginPass.Password);
            }

            ScriptExecutionResult result = runtime.ExecuteScript(Script, new PowerShellContext());
            WriteToLog("The script has been executed.");
            return new ExecutePowerShellScriptOutput
            {
                Succeded = true,
                RunResult = string.Join(Environment.NewLine, result.Result)
            };
        }
    }
}
