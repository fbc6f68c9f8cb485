/*
 * Supplies a PowerShell host user interface that never touches a console. Text a script writes is
 * raised as WriteToLog events, debug lines as WriteToServerLog events. Prompts throw
 * NotImplementedException, ReadLine returns an empty string, and progress records are dropped. A
 * subscriber, such as the pipeline that creates this UI, forwards the events further; with no
 * subscriber, messages are discarded. The colours passed to the coloured overloads are ignored.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Host;
using System.Security;
using FenmeBex.Activities.Common;

namespace WelteNo.Common.Development.PowerShell
{
    internal class CustomPowerShellHostUserInterface : PSHostUserInterface, ICanWriteToLog
    {
        /// <summary>
        /// One raw UI instance is created with this object and returned by every RawUI read.
        /// </summary>
        private PSHostRawUserInterface _raw = new CustomPowerShellHostRawUserInterface();

        public override PSHostRawUserInterface RawUI
        {
            get { return _raw; }
        }

        #region Writing functions

        public event EventHandler<WriteToLogEventArgs> WriteToLog;

        public event EventHandler<WriteToLogEventArgs> WriteToServerLog;

        /// <summary>
        /// The null check drops messages written before any handler is attached, so writes never
        /// fail for lack of a subscriber.
        /// </summary>
        public void OnWriteToLog(string message)
        {
            if (WriteToLog != null) { WriteToLog(this, new WriteToLogEventArgs(message)); }
        }

        public void OnWriteToServerLog(string message)
        {
            if (WriteToServerLog != null) { WriteToServerLog(this, new WriteToLogEventArgs(message)); }
        }

        #region Methods implemented here:

        public override Dictionary<string, PSObject> Prompt(string caption, string message, Collection<FieldDescription> descriptions)
        {
            throw new NotImplementedException("The method or operation is not implemented 1.");
        }

        public override int PromptForChoice(string caption, string message, Collection<ChoiceDescription> choices, int defaultChoice)
        {
            throw new NotImplementedException("The method or operation is not implemented 2.");
        }

        public override PSCredential PromptForCredential(string caption, string message, string userName, string targetName)
        {
            throw new NotImplementedException("The method or operation is not implemented 3.");
        }

        public override PSCredential PromptForCredential(string caption, string message, string userName, string targetName, PSCredentialTypes allowedCredentialTypes, PSCredentialUIOptions options)
        {
            throw new NotImplementedException("The method or operation is not implemented 4.");
        }

        /// <summary>
        /// Returns empty instead of throwing, so a script that calls Read-Host continues with an
        /// empty answer rather than failing.
        /// </summary>
        public override string ReadLine()
        {
            return "";
        }

        public override SecureString ReadLineAsSecureString()
        {
            throw new NotImplementedException("The method or operation is not implemented 5.");
        }

        public override void Write(string value)
        {
            // Null is replaced with an empty string so the event always carries a non-null
            // message.
            if (value == null) { value = String.Empty; }
            OnWriteToLog(value);
        }

        public override void Write(ConsoleColor foregroundColor, ConsoleColor backgroundColor, string value)
        {
            if (value == null) { value = String.Empty; }
            OnWriteToLog(value);
        }

        public override void WriteDebugLine(string message)
        {
            if (message == null) { message = String.Empty; }
            // Debug output is the only stream routed to the server log; verbose, warning and error
            // lines go to the normal log.
            OnWriteToServerLog(message);
        }

        public override void WriteErrorLine(string value)
        {
            if (value == null) { value = String.Empty; }
            // Error lines are logged with no prefix, so in the log they look the same as ordinary
            // output.
            OnWriteToLog(value);
        }

        public override void WriteLine()
        {
            // A bare WriteLine still raises an event, logging an empty message.
            OnWriteToLog("");
        }

        public override void WriteLine(string value)
        {
            if (value == null) { value = String.Empty; }
            OnWriteToLog(value);
        }

        public override void WriteLine(ConsoleColor foregroundColor, ConsoleColor backgroundColor, string value)
        {
            if (value == null) { value = String.Empty; }
            OnWriteToLog(value);
        }

        /// <summary>
        /// Progress records are dropped.
        /// </summary>
        public override void WriteProgress(long sourceId, ProgressRecord record)
        {
        }

        public override void WriteVerboseLine(string message)
        {
            if (message == null) { message = String.Empty; }
            OnWriteToLog(message);
        }

        public override void WriteWarningLine(string message)
        {
            if (message == null) { message = String.Empty; }
            OnWriteToLog(message);
        }

        #endregion

        #endregion
    }
}
