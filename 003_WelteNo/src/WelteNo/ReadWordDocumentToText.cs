/*
 * Extracts the plain text of a Word document stored in SharePoint and starts a new line at each
 * paragraph. ActionBody resolves the file, opens it read-only and walks the main body's elements
 * in document order. It appends a line break for each Paragraph and the content of each Text
 * element, then returns the built string.
 */
using System;
using System.Threading.Tasks;

using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

using FenmeBex.Activities.Common;
using HarePoint.ServiceHost;
using HarePoint.Workflow;

using WelteNo.Common;

using Microsoft.SharePoint.Client;
using System.Linq;
using System.IO;
using System.Text;
using DocumentFormat.OpenXml;

namespace WelteNo
{
    public class ReadWordDocumentToTextInput : WFActionInput
    {
        public string ItemUrl { get; set; }
    }

    public class ReadWordDocumentToTextOutput : WFActionOutput
    {
        public string OutputValue { get; set; }
    }

    [WFAction(ID = "{861DDC3D-15C9-4F51-9431-79118E9EE1CF}")]
    public class ReadWordDocumentToText : DirectActionWF<ReadWordDocumentToTextInput, ReadWordDocumentToTextOutput>
    {
        public string ItemUrl { get; protected set; }

        [WFStoreProperty]
        public string TokenSharePoint { get; protected set; }
        [WFStoreProperty]
        public string TokenSPAutoLogon { get; protected set; }
        [WFStoreProperty]
        public string LoginPassSharePoint { get; protected set; }

        public ReadWordDocumentToText(ReadWordDocumentToTextInput input) : base(input)
        {
            ItemUrl = input.ItemUrl;
        }

        protected async override Task<ReadWordDocumentToTextOutput> ActionBody()
        {
            ValidateArguments();

            SharePoint SP = EnsureSharePoint();
                

            try
            {
                var file = await SP.cnt.Web.GetFileByUrlAsync(ItemUrl).ConfigureAwait(false);
                if (file == null)
                {
                    throw new FileNotFoundException(ItemUrl);
                }
           
                var fileInfo = await SP.GetFileFromFileUrlAsync(file).ConfigureAwait(false);
                using (var fileStream = await fileInfo.GetStreamAsync().ConfigureAwait(false))
                {
                    using (WordprocessingDocument wordDoc = WordprocessingDocument.Open(fileStream, false))
                    {
                        StringBuilder documentText = new StringBuilder();

                        // Descendants yields elements in document order, so a paragraph comes
                        // before the Text elements inside it. Tabs, breaks and other run content
                        // are neither Paragraph nor Text and add nothing. Headers and footers lie
                        // outside Body and are not read.
                        var paragraphs = wordDoc.MainDocumentPart.Document.Body.Descendants().Where(e => e is Paragraph || e is Text);

                        foreach (var element in paragraphs)
                        {
                            //Paragraphs
                            if (element is Paragraph)
                            {
                                // The break comes before the paragraph's text, so the result
                                // begins with a newline: paragraphs "Hi" and "there" give a
                                // newline, "Hi", a newline, then "there". Paragraphs inside table
                                // cells and empty paragraphs each add their own line too.
                                documentText.AppendLine();
                            }

                            //Text
                            if (element is Text)
                            {
                                // Text from consecutive runs is joined with no separator, so "Hel"
                                // and "lo" in two runs give "Hello".
                                documentText.Append(element.InnerText);
                            }

                        }

                        return new ReadWordDocumentToTextOutput
                        {
                            OutputValue = documentText.ToString()
                        };
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// A blank or whitespace URL throws ParameterEmptyException before any SharePoint call.
        /// </summary>
        private void ValidateArguments()
        {
            if (string.IsNullOrWhiteSpace(ItemUrl))
            {
                throw new ParameterEmptyException(nameof(ItemUrl));
            }
        }

    }
}
