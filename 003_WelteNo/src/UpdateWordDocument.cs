/*
 * Declares input and output data classes. The input carries a SharePoint item URL, a content
 * control name, a value and two integer settings; the output has no members of its own.
 */
using System.IO;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;
using HWEActions.Properties;
using File = Microsoft.SharePoint.Client.File;

namespace WelteNo
{
    public class UpdateWordDocumentInput : WFActionInput
    {
        public string ItemUrl { get; set; }
        public string ContentControlName { get; set; }
        public string InputValue { get; set; }
        public int InputValueFormat { get; set; }
        public int SearchMode { get; set; }
    } 
    
    public class UpdateWordDocumentOutput : WFActionOutput
    {
    }
}
