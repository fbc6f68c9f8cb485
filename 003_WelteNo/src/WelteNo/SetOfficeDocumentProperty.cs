/*
 * Sets one document property of a Word file stored in SharePoint and uploads the changed file over
 * the original. ActionBody opens the content for editing and makes sure both property parts exist.
 * It sets the property through the package's PackageProperties when a matching member exists. It
 * then writes the value into the core properties XML or, failing that, the extended properties
 * XML, saves both parts, closes the package and uploads the stream to the file's server-relative
 * URL. Other kinds of file throw the unsupported-format error, and a property found in neither
 * part throws before anything is uploaded.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

using DocumentFormat.OpenXml.Packaging;

using FenmeBex.Activities.Common;
using HarePoint.Algorithms;

using WelteNo.Common;
using WelteNo.Common.Office;

using Microsoft.SharePoint.Client;

namespace WelteNo
{
    public class SetOfficeDocumentPropertyInput : WFActionInput
    {
        public string ItemUrl { get; set; }
        public string PropertyId { get; set; }
        public string Value { get; set; }
    }

    public class SetOfficeDocumentPropertyOutput : WFActionOutput
    {

    }

    [WFAction(ID = "{0C4EC7D1-B8D1-4A96-B5CA-3D613CEB0A0F}")]
    public class SetOfficeDocumentProperty : DirectActionWF<SetOfficeDocumentPropertyInput, SetOfficeDocumentPropertyOutput>
    {
        /// <summary>
        /// These are the XML namespaces of the Dublin Core elements, the core-properties part of
        /// the package and the Office extended-properties part, which are the vocabularies the two
        /// property parts use.
        /// </summary>
        private const string CoreNamespace = "http://purl.org/dc/elements/1.1/";
        private const string CorePropertiesNamespace = "http://schemas.openxmlformats.org/package/2006/metadata/core-properties";
        private const string ExtendedNamespace = "http://schemas.openxmlformats.org/officeDocument/2006/extended-properties";

        public string ItemUrl { get; protected set; }
        public string PropertyId { get; protected set; }
        public string Value { get; protected set; }

        [WFStoreProperty]
        public string TokenSharePoint { get; protected set; }
        [WFStoreProperty]
        public string TokenSPAutoLogon { get; protected set; }
        [WFStoreProperty]
        public string LoginPassSharePoint { get; protected set; }

        public SetOfficeDocumentProperty(SetOfficeDocumentPropertyInput input) : base(input)
        {
            ItemUrl = input.ItemUrl;
            PropertyId = input.PropertyId;
            // Value stays as text and is converted only where the reflection step needs a typed
            // value.
            Value = input.Value;
        }

        protected async override Task<SetOfficeDocumentPropertyOutput> ActionBody()
        {
            this.ValidateArguments();

            SharePoint SP = EnsureSharePoint();
                

            var file = await SP.cnt.Web.GetFileByUrlAsync(ItemUrl).ConfigureAwait(false);
            if (file == null)
            {
                throw new FileNotFoundException(ItemUrl);
            }

            var fileInfo = await SP.GetFileFromFileUrlAsync(file).ConfigureAwait(false);

            // This stream is edited in place, rewound and uploaded, so it must be writable and
            // seekable.
            using (var officeDocument = await fileInfo.GetMemoryStreamAsync().ConfigureAwait(false))
            {
                OfficeDocumentKind documentKind = OfficeDocumentKindHelper.FromFileName(file.Name);

                switch (documentKind)
                {
                    case OfficeDocumentKind.Wordprocessing:

                        using (var wordprocessingDocument = WordprocessingDocument.Open(officeDocument, true))
                        {
                            // A newly added core part is saved at once so that GetXDocument below
                            // has a part to read. In that case the reflection step is skipped, and
                            // only the XML path sets the value.
                            if (wordprocessingDocument.CoreFilePropertiesPart == null)
                            {
                                //Add core properties part if it is missing
                                wordprocessingDocument.AddCoreFilePropertiesPart();
                                wordprocessingDocument.Save();
                            }
                            else
                            {
                                //The package writes the core properties it loaded back on close
                                var packageProperty = typeof(System.IO.Packaging.PackageProperties).GetProperty(PropertyId, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);
                                // PropertyId is matched case-insensitively against public
                                // PackageProperties members, so "title" finds Title. The text is
                                // converted with the member type's converter in invariant culture,
                                // so a DateTime? member such as Created is parsed from an
                                // invariant date string. When no member matches, the ?. skips the
                                // call.
                                packageProperty?.SetValue(wordprocessingDocument.PackageProperties, TypeDescriptor.GetConverter(packageProperty.PropertyType).ConvertFromInvariantString(Value));
                            }

                            var coreProperties = wordprocessingDocument.CoreFilePropertiesPart.GetXDocument();


                            if (wordprocessingDocument.ExtendedFilePropertiesPart == null)
                            {
                                //Add extended properties part if it is missing
                                wordprocessingDocument.AddExtendedFilePropertiesPart();
                                wordprocessingDocument.Save();
                            }

                            var extendedProperties = wordprocessingDocument.ExtendedFilePropertiesPart.GetXDocument();

                            // Set property value
                            bool result = coreProperties.SetPropertyValue(PropertyId, Value) || extendedProperties.SetPropertyValue(PropertyId, Value);
                            // If neither part accepted the name, this throws before saving or
                            // uploading, and the stored file stays unchanged.
                            if (!result)
                            {
                                throw new HweException($"Error: Property {PropertyId} could not be found in file {ItemUrl}.");
                            }

                            // Save changes
                            wordprocessingDocument.CoreFilePropertiesPart.SaveXDocument(coreProperties);
                            wordprocessingDocument.ExtendedFilePropertiesPart.SaveXDocument(extendedProperties);
                            // Closing writes the edited package into officeDocument. It must come
                            // before the rewind and the upload, or the uploaded bytes would lack
                            // the change.
                            wordprocessingDocument.Close();


                            // Update file
                            officeDocument.Position = 0;

                            FileCreationInformation info = new FileCreationInformation()
                            {
                                Url = file.ServerRelativeUrl,
                                Overwrite = true,
                                ContentStream = officeDocument
                            };

                            // Files.Add with Overwrite set to true replaces the original at its
                            // own server-relative URL. Load and ExecuteQuery then send the
                            // request.
                            Microsoft.SharePoint.Client.File Uploadfile = SP.cnt.Web.RootFolder.Files.Add(info);
                            SP.cnt.Load(Uploadfile);
                            SP.cnt.ExecuteQuery();
                        }
                        break;

                    default:
                        throw new HweException(OfficeHelper.LogErrorFormatUnsupportedOffice());
                }
            }

            return new SetOfficeDocumentPropertyOutput();
        }


        /// <summary>
        /// Only ItemUrl is checked; PropertyId and Value are passed on as they are.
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
