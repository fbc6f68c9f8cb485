/*
 * Declares the input and output types for a workflow action on a Word document. The input carries
 * the document's item URL, a second URL and a content control name, and the output carries no
 * values.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using FenmeBex.Activities.Common;
using DocumentFormat.OpenXml;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;
using Microsoft.SharePoint.Client;
using System.Drawing.Imaging;
using MetadataExtractor.Formats.Exif;
using WelteNo.Common.Office;
using A14 = DocumentFormat.OpenXml.Office2010.Drawing;

namespace WelteNo
{
    #region Input/output

    public class UpdatePictureInWordDocumentInput : WFActionInput
    {
        public string ItemUrl { get; set; }
        public string Url { get; set; }
        public string ContentControlName { get; set; }
    }

    public class UpdatePictureInWordDocumentOutput : WFActionOutput
    {
    }

    #endregion Input/output
}
