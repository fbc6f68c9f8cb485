/*
 * Outcome of one script run: the output objects as strings, plus an error flag.
 */
using System.Collections.Generic;

namespace WelteNo.Common.Development.PowerShell
{
    public class ScriptExecutionResult
    {
        public ScriptExecutionResult()
        {
            Result = new List<string>();
        }
        public bool WasError { get; set; }

        public List<string> Result { get; }
    }
}
