using FenmeBex.Activities.Common;
using System.Management.Automation;
using System.Management.Automation.Runspaces;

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
    }
}
