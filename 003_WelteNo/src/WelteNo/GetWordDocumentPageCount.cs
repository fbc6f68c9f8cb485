/*
 * Returns the page count of a Word document stored in SharePoint. The count is the "Pages" value
 * in the document's extended properties, not a count made by laying out the pages. ActionBody
 * checks the URL, resolves the file, opens its content read-only and reads that value. A file
 * whose name does not mark it as a Word document is rejected with the unsupported-format error.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

using FenmeBex.Activities.Common;
using HarePoint.ServiceHost;
using HarePoint.Workflow;

using WelteNo.Common;
using WelteNo.Common.Office;

using Microsoft.SharePoint.Client;

namespace WelteNo
{
    public class GetWordDocumentPageCountInput : WFActionInput
    {
        public string ItemUrl { get; set; }
    }

    public class GetWordDocumentPageCountOutput : WFActionOutput
    {
        /// <summary>
        /// The page count, or 0 when the extended properties yield no Pages text.
        /// </summary>
        public int OutputVariable { get; set; }
    }

    [WFAction(ID = "{7B460851-4484-455E-8CB0-EC580A820E2A}")]
    public class GetWordDocumentPageCount : DirectActionWF<GetWordDocumentPageCountInput, GetWordDocumentPageCountOutput>
    {
        public string ItemUrl { get; protected set; }
        private SharePoint SP { get; set; }

        [WFStoreProperty]
        public string TokenSharePoint { get; protected set; }
        [WFStoreProperty]
        public string TokenSPAutoLogon { get; protected set; }
        [WFStoreProperty]
        public string LoginPassSharePoint { get; protected set; }

        public GetWordDocumentPageCount(GetWordDocumentPageCountInput input) : base(input)
        {
            ItemUrl = input.ItemUrl;
        }

        protected override async Task<GetWordDocumentPageCountOutput> ActionBody()
        {
            ValidateArguments();

            var SPSite = EnsureSharePoint();

            var file = await SPSite.cnt.Web.GetFileByUrlAsync(ItemUrl).ConfigureAwait(false);
            if (file == null)
            {
                throw new FileNotFoundException(ItemUrl);
            }

            var fileInfo = await SPSite.GetFileFromFileUrlAsync(file).ConfigureAwait(false);
            using (var officeDocument = await fileInfo.GetMemoryStreamAsync().ConfigureAwait(false))
            {
                // The kind is judged from the file name alone, and only Wordprocessing has a
                // branch.
                OfficeDocumentKind documentKind = OfficeDocumentKindHelper.FromFileName(file.Name);
                // Stays 0 unless the Wordprocessing branch finds a Pages value.
                int pagesCount = 0;

                switch (documentKind)
                {
                    case OfficeDocumentKind.Wordprocessing:

                        using (var wordprocessingDocument = WordprocessingDocument.Open(officeDocument, false))
                        {
                            // The figure is whatever the saving application stored in the file.
                            // When the lookup gives no string, for example null, the pattern fails
                            // and 0 is used. Text such as "12" becomes 12, and non-numeric text
                            // makes Convert.ToInt32 throw a FormatException.
                            pagesCount = wordprocessingDocument.ExtendedFilePropertiesPart.GetXDocument()
                                                .GetExtentedPropertyValue("Pages") is String pagesText 
                                            ? Convert.ToInt32(pagesText) 
                                            : 0;
                        }

                        break;

                    default:
                        throw new HweException(OfficeHelper.LogErrorFormatUnsupportedOffice());
                }

                GetWordDocumentPageCountOutput Output = new GetWordDocumentPageCountOutput();
                Output.OutputVariable = pagesCount;
                return Output;
            }
        }

        /// <summary>
        /// ActionBody calls this first, so a blank or whitespace URL throws ParameterEmptyException
        /// before any SharePoint call.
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
