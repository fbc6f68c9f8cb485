/*
 * Returns the text of one named content control in a Word document stored in SharePoint.
 * ActionBody resolves the file and opens it read-only. It searches the main body for the first
 * content-control alias whose value matches ContentControlName, ignoring case, and returns the
 * inner text of the control that owns that alias. When no alias matches, it throws instead of
 * returning an empty value.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

using FenmeBex.Activities.Common;

using WelteNo.Common;

using Microsoft.SharePoint.Client;

namespace WelteNo
{
    public class ReadWordDocumentInput : WFActionInput
    {
        public string ItemUrl { get; set; }
        /// <summary>
        /// Compared with the control's alias element (its display name), not with its tag.
        /// </summary>
        public string ContentControlName { get; set; }
    }

    public class ReadWordDocumentOutput : WFActionOutput
    {
        public string OutputValue { get; set; }
    }

    [WFAction(ID = "{A71E183A-BC71-4E67-9F06-FB4D3330415B}")]
    public class ReadWordDocument : DirectActionWF<ReadWordDocumentInput, ReadWordDocumentOutput>
    {
        public string ItemUrl { get; protected set; }
        public string ContentControlName { get; protected set; }

        [WFStoreProperty]
        public string TokenSharePoint { get; protected set; }
        [WFStoreProperty]
        public string TokenSPAutoLogon { get; protected set; }
        [WFStoreProperty]
        public string LoginPassSharePoint { get; protected set; }

        public ReadWordDocument(ReadWordDocumentInput input) : base(input)
        {
            ItemUrl = input.ItemUrl;
            ContentControlName = input.ContentControlName;
        }

        protected async override Task<ReadWordDocumentOutput> ActionBody()
        {
            ValidateArguments();

            SharePoint sp = EnsureSharePoint();
                            
            try
            {
                // Null means "not found" and is kept apart from a control whose text is empty.
                string docText = null;

                var file = await sp.cnt.Web.GetFileByUrlAsync(ItemUrl).ConfigureAwait(false);
                if (file == null)
                {
                    throw new FileNotFoundException(ItemUrl);
                }

                var fileInfo = await sp.GetFileFromFileUrlAsync(file).ConfigureAwait(false);
                using (var fileStream = await fileInfo.GetStreamAsync())
                {
                    using (WordprocessingDocument wordDoc = WordprocessingDocument.Open(fileStream, false))
                    {
                        // Only Body descendants are searched, so controls in headers, footers or
                        // footnotes are not found. When several controls share a name, the first
                        // in document order wins. The comparison uses the current culture.
                        SdtAlias contentControlAlias = wordDoc.MainDocumentPart.Document.Body.Descendants<SdtAlias>()
                                                         .FirstOrDefault(a => a.Val.Value.Equals(ContentControlName, StringComparison.CurrentCultureIgnoreCase));

                        if (contentControlAlias != null)
                        {
                            // The alias sits in the control's properties element, whose parent is
                            // the content control itself, so two Parent steps reach the whole
                            // control. InnerText joins all of its text with no separators between
                            // paragraphs.
                            docText = contentControlAlias.Parent.Parent.InnerText;
                        }
                    }
                }

                // Checked after the package is disposed; a control that was not found raises an
                // HweException naming both the file and the control.
                if (docText == null)
                {
                    throw new HweException($"Error: In file {ItemUrl}, could not identify content control named {ContentControlName}");
                }

                return new ReadWordDocumentOutput
                {
                    OutputValue = docText
                };
            }
            catch (Exception)
            {
                throw;
            }

        }

        private void ValidateArguments()
        {
            if (string.IsNullOrWhiteSpace(ItemUrl))
            {
                throw new ParameterEmptyException(nameof(ItemUrl));
            }
        }

    }
}
