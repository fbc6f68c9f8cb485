/*
 * Runs PowerShell scripts in a dedicated runspace and reports what happens through log events. The
 * constructor relays the custom host UI's events through this object, builds a runspace on that
 * host and opens it on the calling thread. Each ExecuteScript builds a pipeline with a handler
 * that drains output into the log as data arrives. It then sets the caller's context as $Context,
 * runs the script synchronously and collects the output as strings. Any error record or failed
 * state makes the run throw after the errors are logged. Dispose closes the runspace, so the
 * instance cannot run scripts afterwards.
 */
using System;
using System.Management.Automation.Runspaces;
using FenmeBex.Activities.Common;

namespace WelteNo.Common.Development.PowerShell
{
    using System.Collections.ObjectModel;
    using System.Management.Automation;

    internal class PowerShellPipeline : IPowerShellPipeline, ICanWriteToLog, IDisposable
    {
        protected readonly Runspace _runspace;

        #region Constructors

        /// <summary>
        ///   This constructor will create an empty Runspace.
        /// </summary>
        public PowerShellPipeline()
        {
            var powerShellHostUserInterface = new CustomPowerShellHostUserInterface();
            // Host UI writes are relayed through this object's events, so pipeline subscribers
            // receive both streamed output and host messages.
            powerShellHostUserInterface.WriteToLog += (e, a) => { OnWriteToLog(a.Message); };
            powerShellHostUserInterface.WriteToServerLog += (e, a) => { OnWriteToServerLog(a.Message); };

            CustomPowerShellHost powershellHost = new CustomPowerShellHost(powerShellHostUserInterface);
            _runspace = RunspaceFactory.CreateRunspace(powershellHost);
            // UseCurrentThread runs scripts on the thread that calls Invoke, so an identity
            // impersonated on that thread applies to the script.
            _runspace.ThreadOptions = PSThreadOptions.UseCurrentThread;
            _runspace.Open();
        }

        /// <summary>
        ///   Creates and returns a Pipeline that is associated with the this runspace and contains no commands
        /// </summary>
        /// <returns></returns>
        protected Pipeline CreatePipeline()
        {
            Pipeline pipeline = _runspace.CreatePipeline();

            // One handler is attached to both streams, but only a sender that is a
            // PipelineReader<PSObject> is drained; any other sender is ignored.
            EventHandler dataEvent = (e, a) =>
            {
                try
                {
                    // write output to the log
                    if (e is PipelineReader<PSObject> reader)
                    {
                        // Reads until the buffer is empty, so each DataReady logs everything
                        // queued so far, one line per object via ToString.
                        while (reader.Count > 0)
                        {
                            OnWriteToLog(reader.Read().ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure while draining is logged rather than thrown, so it does not escape
                    // from the event handler.
                    OnWriteToLog("Could not get data from the output, " + ex.ToString());
                }
            };

            pipeline.Output.DataReady += dataEvent;
            pipeline.Error.DataReady += dataEvent;

            return pipeline;
        }

        #endregion

        #region ICanWriteToLog Implementation

        public event EventHandler<WriteToLogEventArgs> WriteToLog;

        public event EventHandler<WriteToLogEventArgs> WriteToServerLog;

        protected void OnWriteToLog(string message)
        {
            WriteToLog?.Invoke(this, new WriteToLogEventArgs(message));
        }

        protected void OnWriteToServerLog(string message)
        {
            WriteToServerLog?.Invoke(this, new WriteToLogEventArgs(message));
        }

        #endregion

        #region IDisposable Implementation

        /// <summary>
        /// Only the disposing path releases the runspace, and there is no finalizer, so the
        /// runspace is closed only by an explicit Dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _runspace.Close();
                _runspace.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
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
            using (Pipeline pipeline = CreatePipeline())
            {
                // The variable is set on the runspace this instance owns, so it stays there after
                // the script and is replaced by the next call.
                pipeline.Runspace.SessionStateProxy.SetVariable("Context", context);
                pipeline.Commands.AddScript(script);
                // Invoke runs inside the using block, so the pipeline is disposed even when Invoke
                // throws.
                return Invoke(pipeline);
            }
        }

        protected ScriptExecutionResult Invoke(Pipeline pipeline)
        {
            ScriptExecutionResult result = new ScriptExecutionResult();
            OnWriteToLog("Executing script...");

            Collection<PSObject> output = null;
            try
            {
                output = pipeline.Invoke();
            }
            catch (RuntimeException)
            {
                // A terminating error logs any queued error records and then rethrows the original
                // exception with its stack intact.
                if (pipeline.Error.Count > 0)
                {
                    DumpErrors(pipeline);
                }

                throw;
            }

            // check for state and presence of errors
            if (pipeline.PipelineStateInfo.State == PipelineState.Failed || pipeline.Error.Count > 0)
            {
                // Non-terminating errors reach here too: any record in the error stream counts as
                // failure, even when the state is Completed.
                result.WasError = true;
                DumpErrors(pipeline);
                // Reason is null unless the state is Failed, so when only error records caused
                // this branch the message ends after the period.
                throw new HweException(
                    $"Script was executed with errors. {pipeline.PipelineStateInfo.Reason}");
            }

            foreach (var psObject in output)
            {
                // Each output object becomes its ToString text, so structured objects lose their
                // properties here.
                result.Result.Add(psObject.ToString());
            }

            return result;
        }

        private void DumpErrors(Pipeline pipeline)
        {
            OnWriteToLog("Script failed.");
            // ReadToEnd empties the error stream, so a second DumpErrors on the same pipeline
            // would log nothing.
            foreach (var err in pipeline.Error.ReadToEnd())
            {
                if (err is ErrorRecord errRecord)
                {
                    OnWriteToLog(errRecord.ToString());
                    if (errRecord.InvocationInfo != null)
                    {
                        // PositionMessage points at the failing script text; leading and trailing
                        // newline characters are trimmed so the log gets no blank lines around it.
                        OnWriteToLog(errRecord.InvocationInfo.PositionMessage.Trim(Environment.NewLine.ToCharArray()));
                    }
                }
                else if (err is PSObject obj)
                {
                    OnWriteToLog(obj.ToString());
                }
                else
                {
                    OnWriteToLog(err.ToString());
                }
            }
        }
    }
}
