/*
 * Stamps a PNG picture as a watermark into the default header of a Word document stored in
 * SharePoint, then uploads the changed document over the original. The constructor copies the two
 * server-relative URLs from the input. ActionBody trims both URLs and loads both files, and
 * rejects images whose name does not end in .png. It then opens the document stream for editing
 * and attaches the image to the header part. GenerateHeaderPartContent adds a VML shape that
 * points at the image, and finally the package is saved and the stream uploaded back to the same
 * URL.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using FenmeBex.Activities.Common;
using WelteNo.Common;
using Microsoft.SharePoint.Client;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace WelteNo {
    [WFAction(ID = "{C98EBCDF-BE83-48F0-86A4-C49972E77F18}")]
    public class AddWatermarkWordDocument : DirectActionWF<AddWatermarkWordDocumentInput, AddWatermarkWordDocumentOutput> {
        /// <summary>
        /// Server-relative URL of the Word document; after trimming it is both the download source
        /// and the upload target, so the result replaces the original file.
        /// </summary>
        public string ItemUrl { get; protected set; }
        public string ImageUrl { get; protected set; }

        /// <summary>
        /// Access token for SharePoint.
        /// </summary>
        [WFStoreProperty]
        public string TokenSharePoint { get; protected set; }

        /// <summary>
        /// Access token for SharePoint using app autologon.
        /// </summary>
        [WFStoreProperty]
        public string TokenSPAutoLogon { get; protected set; }

        [WFStoreProperty]
        public string LoginPassSharePoint { get; protected set; }


        public AddWatermarkWordDocument(AddWatermarkWordDocumentInput input)
            : base(input) {
            ItemUrl = input.ItemUrl;
            ImageUrl = input.ImageUrl;

        }

        protected override async Task<AddWatermarkWordDocumentOutput> ActionBody() {
            string itemurl = ItemUrl.Trim();
            string imageurl = ImageUrl.Trim();

            using (var SP = new SharePoint()) {
                //Validation subRoutine
                var item = await SP.cnt.Web.GetFileByServerRelativeUrl(itemurl).ExecuteQueryAsync().ConfigureAwait(false);
                var img = await SP.cnt.Web.GetFileByServerRelativeUrl(imageurl).ExecuteQueryAsync().ConfigureAwait(false);
                // The extension is the text from the last dot in the file name, compared
                // upper-case, so "Logo.png" passes. A name with no dot makes LastIndexOf return
                // -1, and Substring then throws ArgumentOutOfRangeException.
                if (img.Name.Substring(img.Name.LastIndexOf('.')).ToUpper() != ".PNG") throw new Exception("Image isn't PNG.");

                var image = (await SP.cnt.Web.GetFileByServerRelativeUrl(imageurl).OpenBinaryStreamAsync()).Value;

                var wordDocument = (await SP.cnt.Web.GetFileByServerRelativeUrl(itemurl).OpenBinaryStreamAsync()).Value;

                // Wrapped so that the stream stays usable after the package is closed, because it
                // is rewound and uploaded afterwards.
                var wordDocumentNoClose = new NoCloseStreamDecorator(wordDocument);
                using (var wordprocessingDocument = WordprocessingDocument.Open(wordDocumentNoClose, true)) {
                    var mainDocumentPart = wordprocessingDocument.MainDocumentPart;
                    // Only the first SectionProperties in the body gets the watermark; First
                    // throws InvalidOperationException when the body has none.
                    var sectionProperties = mainDocumentPart.Document.Body.Descendants<SectionProperties>().First();
                    // A header reference with no Type counts as the default header, because in
                    // Open XML a missing type means default.
                    var existingReference = sectionProperties.Elements<HeaderReference>().FirstOrDefault(r => r.Type == null || r.Type.Value == HeaderFooterValues.Default);
                    // An existing default header is reused so the watermark is added to its
                    // content; otherwise a new empty header part is created and linked further
                    // down.
                    var headerPart = existingReference != null ? (HeaderPart)mainDocumentPart.GetPartById(existingReference.Id) : mainDocumentPart.AddNewPart<HeaderPart>();
                    OpenXmlPart imagePart;

                    // The content type comes from the text after the last dot of the image URL,
                    // e.g. ".../logo.png" gives "image/png". The relationship id "rId99" must
                    // match the id passed to GenerateHeaderPartContent, so that the VML image data
                    // resolves to this part.
                    imagePart = headerPart.AddNewPart<ImagePart>("image/" + imageurl.Substring(imageurl.LastIndexOf('.') + 1), "rId99");
                    // The image stream is rewound so that FeedData copies the picture from its
                    // first byte.
                    image.Seek(0, System.IO.SeekOrigin.Begin);
                    imagePart.FeedData(image);
                    GenerateHeaderPartContent(headerPart, "rId99");

                    // The id is the main part's relationship id for the header, so it is valid
                    // whether the header was reused or newly created.
                    var headerReference = new HeaderReference() { Type = HeaderFooterValues.Default, Id = mainDocumentPart.GetIdOfPart(headerPart) };

                    // Only a new header part needs a reference; an existing one is already linked
                    // from the section.
                    if (existingReference == null)
                        sectionProperties.PrependChild(headerReference);
                    headerPart.Header.Save();

                    // Saving and closing flush the package into the stream; the position is then
                    // reset to 0 so the upload reads the whole document.
                    mainDocumentPart.Document.Save();
                    wordprocessingDocument.Close();
                    wordDocumentNoClose.Position = 0;
                    var info = new FileCreationInformation {
                        ContentStream = wordDocumentNoClose,
                        Url = itemurl,
                        Overwrite = true
                    };
                    // Url is the source path and Overwrite is true, so the upload replaces the
                    // original document in place.
                    var file = SP.cnt.Web.RootFolder.Files.Add(info);
                    SP.cnt.Load(file);
                    SP.cnt.ExecuteQuery();
                }
            }
            return new AddWatermarkWordDocumentOutput() { Succeded = true, ItemUrl = itemurl };
        }

        /// <summary>
        /// Appends one paragraph holding a VML picture shape to the header, creating a Header
        /// element when the part has none. The shape style positions it absolutely and centres it
        /// both ways relative to the margin. Its negative z-index places it behind the text.
        /// ImageData links to the picture through imageId.
        /// </summary>
        private static void GenerateHeaderPartContent(HeaderPart headerPart, string imageId) {
            var header = headerPart.Header ?? new Header();

            var paragraph = new Paragraph();

            var run = new Run();

            var picture = new Picture();

            var shape = new DocumentFormat.OpenXml.Vml.Shape() { Id = "WordPictureWatermark75517470", Style = "position:absolute;left:0;text-align:left;margin-left:0;margin-top:0;width:415.2pt;height:456.15pt;z-index:-251656192;mso-position-horizontal:center;mso-position-horizontal-relative:margin;mso-position-vertical:center;mso-position-vertical-relative:margin", OptionalString = "_x0000_s2051", AllowInCell = false, Type = "#_x0000_t75" };
            var imageData = new DocumentFormat.OpenXml.Vml.ImageData() { Gain = "19661f", BlackLevel = "22938f", Title = "??", RelationshipId = imageId };

            shape.Append(imageData);

            picture.Append(shape);

            run.Append(picture);

            paragraph.Append(run);

            header.Append(paragraph);

            // A new Header is attached only after the paragraph is built; an existing header keeps
            // its content and just gains the extra paragraph.
            if (headerPart.Header == null)
                headerPart.Header = header;
        }
    }
}
