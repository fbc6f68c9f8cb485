/*
 * Replaces the image inside a named picture content control of a Word document stored in
 * SharePoint with the bytes of another SharePoint file, then writes the document back over the
 * original. ActionBody validates the two URLs and downloads the document into a memory stream. It
 * opens the stream as an editable WordprocessingDocument, finds the control through
 * IsPictureControl, and overwrites the image part behind each picture element the control holds.
 * The image file at Url is fetched again for each referenced image. The saved package in the
 * memory stream is then uploaded to the document's own server-relative URL with overwrite enabled.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Microsoft.SharePoint.Client;
using FenmeBex.Activities.Common;
using WelteNo.Common;
using HWEActions.Properties;
using File = Microsoft.SharePoint.Client.File;
using Picture = DocumentFormat.OpenXml.Wordprocessing.Picture;
using V = DocumentFormat.OpenXml.Vml;

namespace WelteNo
{
    [WFAction(ID = "{39445E6B-8BF6-4DC4-94F5-8E263C237F4D}")]
    public class UpdatePictureInWordDocument : DirectActionWF<UpdatePictureInWordDocumentInput, UpdatePictureInWordDocumentOutput>
    {
        public string ItemUrl { get; protected set; }
        public string Url { get; protected set; }
        public string ContentControlName { get; protected set; }
        [WFStoreProperty] public string TokenSharePoint { get; protected set; }
        [WFStoreProperty] public string TokenSPAutoLogon { get; protected set; }
        [WFStoreProperty] public string LoginPassSharePoint { get; protected set; }

        public UpdatePictureInWordDocument(UpdatePictureInWordDocumentInput input)
            : base(input)
        {
            ItemUrl = input.ItemUrl;
            Url = input.Url;
            ContentControlName = input.ContentControlName;
        }

        /// <summary>
        /// Both URLs must contain a non-whitespace character. ContentControlName is not checked
        /// here, so a null name simply matches no control in IsPictureControl.
        /// </summary>
        protected void ValidateArguments()
        {
            if (string.IsNullOrWhiteSpace(Url))
                throw new ParameterEmptyException("Url");

            if (string.IsNullOrWhiteSpace(ItemUrl))
                throw new ParameterEmptyException("ItemUrl");
        }

        protected override async Task<UpdatePictureInWordDocumentOutput> ActionBody()
        {
            ValidateArguments();

            using (var SP = new SharePoint(SharePointSession))
            {
                // The document to modify is resolved from ItemUrl, and its ServerRelativeUrl is
                // reused later as the upload target.
                Microsoft.SharePoint.Client.File file = await SP.Web.GetFileByServerRelativeUrlAsync(ItemUrl);
                using (var documentToUpdateStream = new MemoryStream())
                {

                    var fileDownloadInfo = await ActivityFunctions.DownloadFileAsync(file, await CreateCredentialsAsync());


                    (await fileDownloadInfo.GetStream()).CopyTo(documentToUpdateStream);

                    documentToUpdateStream.Flush();

                    // Opened with write access on the in-memory copy, so edits change only the
                    // stream and reach SharePoint through the upload below.
                    using (var wordDocument = WordprocessingDocument.Open(documentToUpdateStream, true))
                    {
                        var document = wordDocument.MainDocumentPart.Document;
                        if (document.Body == null)
                            throw new Exception(string.Format(Resources.DocumentWithoutBodyContent, ContentControlName));
                        // Only inline (run-level) content controls are searched. When several
                        // match the name, the first one in document order is used.
                        var pictureControls = document.Body.Descendants<SdtRun>().Where(c => IsPictureControl(c));
                        var sdtRun = !pictureControls.Any() ? null : pictureControls.First();
                        // With no matching control the action throws before any upload, so the
                        // stored file is left as it was.
                        if (sdtRun == null)
                            throw new NullReferenceException(string.Format(Resources.ContentControlNotFound, ContentControlName));

                        // First() throws if the matched control has no run content element.
                        var children = sdtRun.Descendants<SdtContentRun>().First();
                        var picture = children.Descendants<Picture>().FirstOrDefault();
                        // A VML picture takes this branch; otherwise DrawingML drawings inside the
                        // content are handled below. Both branches only swap image bytes, and the
                        // XML describing size and position is left untouched.
                        if (picture != null)
                        {
                            var pictures = picture.Descendants<V.ImageData>();

                            foreach (DocumentFormat.OpenXml.Vml.ImageData imageData in pictures)
                            {


                                // The ImageData relationship id names the image part; First()
                                // throws if no part of the main document has that id.
                                ImagePart imagePart = (ImagePart)wordDocument.MainDocumentPart.Parts.Where(d => d.RelationshipId == imageData.RelationshipId).First().OpenXmlPart;

                                File imageFile = await SP.Web.GetFileByServerRelativeUrlAsync(Url);

                                // The downloaded image is copied into a part stream opened with
                                // FileMode.Create, which discards the previous image bytes first.
                                // The part's content type is not changed.
                                var imageDownloadInfo = await ActivityFunctions.DownloadFileAsync(imageFile, await CreateCredentialsAsync());

                                (await imageDownloadInfo.GetStream()).CopyTo(imagePart.GetStream(System.IO.FileMode.Create));


                            }

                        }
                        else
                        {
                            var drawings = children.Descendants<Drawing>();
                            foreach (DocumentFormat.OpenXml.Wordprocessing.Drawing drawing in drawings)
                            {

                                var pictures = drawing.Descendants<DocumentFormat.OpenXml.Drawing.Pictures.Picture>();

                                foreach (DocumentFormat.OpenXml.Drawing.Pictures.Picture pic in pictures)
                                {

                                    var blipFill = pic.Descendants<DocumentFormat.OpenXml.Drawing.Pictures.BlipFill>().FirstOrDefault();

                                    var blip = blipFill.Descendants<DocumentFormat.OpenXml.Drawing.Blip>().FirstOrDefault();

                                    // In DrawingML, blip.Embed holds the relationship id of the
                                    // embedded image, the counterpart of ImageData's id in the VML
                                    // branch.
                                    ImagePart imagePart = (ImagePart)wordDocument.MainDocumentPart.Parts.Where(d => d.RelationshipId == blip.Embed.Value).First().OpenXmlPart;

                                    File imageFile = await SP.Web.GetFileByServerRelativeUrlAsync(Url);
                                    var imageDownloadInfo = await ActivityFunctions.OpenFileAsync(imageFile, await CreateCredentialsAsync());

                                    (await imageDownloadInfo.GetStream()).CopyTo(imagePart.GetStream(System.IO.FileMode.Create));

                                }
                            }
                        }

                        // Saving writes the main part's XML; the image parts were already written
                        // directly through their own streams.
                        wordDocument.MainDocumentPart.Document.Save();


                    }//using wordDocument

                    // Rewinds the stream so the upload reads the package from its first byte.
                    documentToUpdateStream.Seek(0, System.IO.SeekOrigin.Begin);

                    // Overwrite replaces the existing file at the same server-relative URL instead
                    // of failing.
                    FileCreationInformation fileCreateInfo = new FileCreationInformation()
                    {
                        Url = file.ServerRelativeUrl,
                        Overwrite = true,
                        ContentStream = new NoCloseStreamDecorator(documentToUpdateStream)
                    };
                    documentToUpdateStream.Position = 0;
                    SP.Web.RootFolder.Files.Add(fileCreateInfo);
                    // Sends the queued Files.Add to the server; the upload happens only at this
                    // call.
                    SP.cnt.ExecuteQuery();

                }

            }




            return new UpdatePictureInWordDocumentOutput { };
        }


        /// <summary>
        /// Returns true only for a control whose properties contain a picture marker and whose
        /// alias equals ContentControlName under current-culture case-insensitive comparison, e.g.
        /// alias "Logo" matches name "logo". A control without properties, picture marker or alias
        /// value returns false.
        /// </summary>
        private bool IsPictureControl(SdtElement c)
        {
            var prop = c.Elements<SdtProperties>().FirstOrDefault();
            if (prop != null)
            {
                var picController = prop.Elements<SdtContentPicture>().FirstOrDefault();
                var alias = prop.Elements<SdtAlias>().FirstOrDefault();
                if (picController != null && alias?.Val?.Value != null &&
                    alias.Val.Value.Equals(ContentControlName, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
