/*
 * Output model whose result is a dictionary mapping strings to strings.
 */
using System.Collections.Generic;
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class CaptureAllTextOutput : WFActionOutput
    {
        public Dictionary<string, string> Output { get; set; }
    }
}
