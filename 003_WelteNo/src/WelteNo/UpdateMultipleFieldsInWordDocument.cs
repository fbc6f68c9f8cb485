/*
 * Defines the workflow input for updating several fields of a Word document: the document URL, the
 * values as one string, and two integer settings for the value format and the search mode.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

using FenmeBex.Activities.Common;
using HarePoint.ServiceHost;
using HarePoint.Workflow;

using WelteNo.Common;

using Microsoft.SharePoint.Client;
using Newtonsoft.Json;

using System.Web;

namespace WelteNo
{
    public class UpdateMultipleFieldsInWordDocumentInput : WFActionInput
    {
        public string ItemUrl { get; set; }
        public string InputValues { get; set; }
        public int InputValueFormat { get; set; }
        public int SearchMode { get; set; }
    }
}
