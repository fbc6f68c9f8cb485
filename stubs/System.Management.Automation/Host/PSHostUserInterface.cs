// Stand-in for System.Management.Automation.Host.PSHostUserInterface (PowerShell; it does not run on Mono): what a
// host does with the text a script writes and the questions it asks.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Security;

namespace System.Management.Automation.Host
{
    /// <summary>
    /// A host must supply every prompt and every write. Only two WriteLine overloads have bodies:
    /// the one with no text passes an empty string on, and the coloured one calls the coloured
    /// Write with a newline added.
    /// </summary>
    public abstract class PSHostUserInterface
    {
        public abstract PSHostRawUserInterface RawUI { get; }

        public abstract Dictionary<string, PSObject> Prompt(string caption, string message, Collection<FieldDescription> descriptions);

        public abstract int PromptForChoice(string caption, string message, Collection<ChoiceDescription> choices, int defaultChoice);

        public abstract PSCredential PromptForCredential(string caption, string message, string userName, string targetName);

        public abstract PSCredential PromptForCredential(string caption, string message, string userName, string targetName, PSCredentialTypes allowedCredentialTypes, PSCredentialUIOptions options);

        public abstract string ReadLine();

        public abstract SecureString ReadLineAsSecureString();

        public abstract void Write(string value);

        public abstract void Write(ConsoleColor foregroundColor, ConsoleColor backgroundColor, string value);

        public abstract void WriteDebugLine(string message);

        public abstract void WriteErrorLine(string value);

        public virtual void WriteLine()
        {
            WriteLine(string.Empty);
        }

        public abstract void WriteLine(string value);

        public virtual void WriteLine(ConsoleColor foregroundColor, ConsoleColor backgroundColor, string value)
        {
            Write(foregroundColor, backgroundColor, value + Environment.NewLine);
        }

        public abstract void WriteProgress(long sourceId, ProgressRecord record);

        public abstract void WriteVerboseLine(string message);

        public abstract void WriteWarningLine(string message);
    }
}
