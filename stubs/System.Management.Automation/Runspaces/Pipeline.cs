// Stand-in for System.Management.Automation.Runspaces.Pipeline (PowerShell; it does not run on Mono): it takes the
// scripts of a runspace and hands them on to the PowerShell global tool `pwsh` (found on PATH), run as
// `pwsh -NoProfile -NonInteractive -Command -` with the scripts, as one block, on its standard input. Each line of
// its output becomes a PSObject, its standard error an ErrorRecord, and a non-zero exit a failed pipeline. The
// script runs in another process: the runspace's variables (the workflow's $Context) do not cross into it.
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace System.Management.Automation.Runspaces
{
    public class Pipeline : IDisposable
    {
        internal Pipeline(Runspace runspace)
        {
            Runspace = runspace;
            Commands = new CommandCollection();
            Output = new PipelineReader<PSObject>();
            Error = new PipelineReader<object>();
            PipelineStateInfo = new PipelineStateInfo(PipelineState.NotStarted, null);
        }

        public Runspace Runspace { get; private set; }

        public CommandCollection Commands { get; private set; }

        public PipelineReader<PSObject> Output { get; private set; }

        public PipelineReader<object> Error { get; private set; }

        public PipelineStateInfo PipelineStateInfo { get; private set; }

        public Collection<PSObject> Invoke()
        {
            var start = new ProcessStartInfo("pwsh", "-NoProfile -NonInteractive -Command -")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // pwsh writes to this program, not to a terminal: no escape codes in the text.
            start.EnvironmentVariables["TERM"] = "dumb";
            var result = new Collection<PSObject>();
            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEndAsync();
                // One block, so that a terminating error ends the script; the empty line ends the input.
                process.StandardInput.Write("& {" + string.Join("\n", Commands) + "\n}\n\n");
                process.StandardInput.Close();
                process.WaitForExit();
                foreach (var line in output.Result.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var item = new PSObject(line.TrimEnd('\r'));
                    result.Add(item);
                    Output.Write(item);
                }

                var errors = error.Result.Trim();
                if (errors.Length > 0)
                {
                    Error.Write(new ErrorRecord(new RuntimeException(errors)));
                }

                PipelineStateInfo = process.ExitCode == 0
                    ? new PipelineStateInfo(PipelineState.Completed, null)
                    : new PipelineStateInfo(PipelineState.Failed, new RuntimeException(errors.Length > 0 ? errors : "pwsh exited with code " + process.ExitCode + "."));
            }

            return result;
        }

        public void Dispose()
        {
        }
    }
}
