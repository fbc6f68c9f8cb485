/*
 * Declares input and output data classes. The input carries a SharePoint item URL, a pattern, its
 * replacement text and three integer settings; the output adds no members.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;
using File = Microsoft.SharePoint.Client.File;
using Run = DocumentFormat.OpenXml.Wordprocessing.Run;

namespace WelteNo
{
    public class WordTextReplaceInput : WFActionInput
    {
        public string ItemUrl { get; set; }
        public string ReplacePattern { get; set; }
        public string ReplaceText { get; set; }
        public int MatchCase { get; set; }
        public int SearchMode { get; set; }
        public int InputValueFormat { get; set; }
    }

    public class WordTextReplaceOutput : WFActionOutput
    {
        
    }  
}
