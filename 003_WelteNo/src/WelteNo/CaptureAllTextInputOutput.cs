/*
 * Data carriers for the text-capture action: the input holds the text and the pattern to match,
 * and the output holds the matches keyed by their zero-based position written as a string.
 */
using FenmeBex.Activities.Common;
using System.Collections.Generic;

namespace WelteNo
{
    #region CaptureAllTextInput
    public class CaptureAllTextInput : WFActionInput
    {
        #region Input Parameters

        public string InputText { get; set; }

        public string Pattern { get; set; }

        #endregion
    }
    #endregion

    #region CaptureAllTextOutput
    public class CaptureAllTextOutput : WFActionOutput
    {        
        public Dictionary<string,string> Output { get; set; }
    }
    #endregion
}
