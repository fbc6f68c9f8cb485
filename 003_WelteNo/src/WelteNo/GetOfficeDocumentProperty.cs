/*
 * Reads one document property from a Word, Excel or PowerPoint file stored in SharePoint and
 * returns its value as a string. ActionBody resolves the file and its content stream.
 * GetCoreProperties picks the package type from the file name and loads the core and extended
 * property parts as XML. The value is looked up first among the core properties and then among the
 * extended ones. Nothing is written back.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Linq;

using DocumentFormat.OpenXml.Packaging;

using FenmeBex.Activities.Common;
using HarePoint.Algorithms;

using WelteNo.Common;
using WelteNo.Common.Office;

using Microsoft.SharePoint.Client;

namespace WelteNo
{
    /// <summary>
    /// ItemUrl locates the file and PropertyId names the property to read.
    /// </summary>
    public class GetOfficeDocumentPropertyInput : WFActionInput
    {
        public string ItemUrl { get; set; }
        public string PropertyId { get; set; }
    }
         
    public class GetOfficeDocumentPropertyOutput : WFActionOutput
    {
        /// <summary>
        /// Holds the property value, or null when neither property part returns one.
        /// </summary>
        public string OutputVariable { get; set; }
    }

    [WFAction(ID = "{EF8BDFC2-1CAE-42EF-A551-E3EF250DFA1F}")]
    public class GetOfficeDocumentProperty : DirectActionWF<GetOfficeDocumentPropertyInput, GetOfficeDocumentPropertyOutput>
    {
        public string ItemUrl { get; protected set; }
        public string PropertyId { get; protected set; }

        [WFStoreProperty]
        public string TokenSharePoint { get; protected set; }
        [WFStoreProperty]
        public string TokenSPAutoLogon { get; protected set; }
        [WFStoreProperty]
        public string LoginPassSharePoint { get; protected set; }

        public GetOfficeDocumentProperty(GetOfficeDocumentPropertyInput input) : base(input)
        {
            ItemUrl = input.ItemUrl;
            PropertyId = input.PropertyId;
        }

        /// <summary>
        /// Only ItemUrl is checked; PropertyId is passed to the lookups as it is.
        /// </summary>
        protected void ValidateArguments()
        {
            if (string.IsNullOrWhiteSpace(ItemUrl))
            {
                throw new ParameterEmptyException(nameof(ItemUrl));
            }
        }

        protected async override Task<GetOfficeDocumentPropertyOutput> ActionBody()
        {
            this.ValidateArguments();

            SharePoint sp = EnsureSharePoint();

            var file = await sp.cnt.Web.GetFileByUrlAsync(ItemUrl).ConfigureAwait(false);
            if ( file == null)
            {
                throw new FileNotFoundException(ItemUrl);
            }

            var fileInfo = await sp.GetFileFromFileUrlAsync(file).ConfigureAwait(false);
            using (var officeDocument = await fileInfo.GetStreamAsync().ConfigureAwait(false) )
            {
                // The helper opens and disposes the package itself; after it returns, only the two
                // XDocuments it loaded are used.
                var documentProperties = GetCoreProperties(file, officeDocument);

                GetOfficeDocumentPropertyOutput output = new GetOfficeDocumentPropertyOutput();
                // The ?? means the extended properties are consulted only when the core lookup
                // returns null. An empty string from the core part is not null, so it is returned
                // as the result.
                output.OutputVariable = documentProperties.coreProperties.GetPropertyValue(PropertyId) ?? documentProperties.extendedProperties.GetPropertyValue(PropertyId);
                return output;
            }
            
        }

        /// <summary>
        /// Returns both property parts as XDocuments for the package type that the file name
        /// indicates. The content is opened as that type, so the name alone decides which SDK class
        /// reads the stream.
        /// </summary>
        private static (XDocument coreProperties, XDocument extendedProperties) GetCoreProperties(Microsoft.SharePoint.Client.File file, Stream officeDocument)
        {
            XDocument coreProperties = null;
            XDocument extendedProperties = null;


            OfficeDocumentKind documentKind = OfficeDocumentKindHelper.FromFileName(file.Name);

            // Each supported kind opens the stream read-only with its matching SDK class; the
            // three branches differ only in that class.
            switch (documentKind)
            {
                case OfficeDocumentKind.Wordprocessing:
                    using (var wordprocessingDocument = WordprocessingDocument.Open(officeDocument, false))
                    {
                        coreProperties = wordprocessingDocument.CoreFilePropertiesPart.GetXDocument();
                        extendedProperties = wordprocessingDocument.ExtendedFilePropertiesPart.GetXDocument();
                    }

                    break;

                case OfficeDocumentKind.Spreadsheet:

                    using (var spreadsheetDocument = SpreadsheetDocument.Open(officeDocument, false))
                    {
                        coreProperties = spreadsheetDocument.CoreFilePropertiesPart.GetXDocument();
                        extendedProperties = spreadsheetDocument.ExtendedFilePropertiesPart.GetXDocument();
                    }

                    break;

                case OfficeDocumentKind.Presentation:

                    using (var presentationDocument = PresentationDocument.Open(officeDocument, false))
                    {
                        coreProperties = presentationDocument.CoreFilePropertiesPart.GetXDocument();
                        extendedProperties = presentationDocument.ExtendedFilePropertiesPart.GetXDocument();
                    }

                    break;

                default:
                    // Any other kind, including a file name the helper does not map to one of the
                    // three, ends here with the shared unsupported-format error.
                    throw new HweException(OfficeHelper.LogErrorFormatUnsupportedOffice());
            }

            return (coreProperties, extendedProperties);
        }
    }


}
