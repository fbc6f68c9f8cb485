using System;
using System.Activities;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using FenmeBex.Activities.Common;
using FenmeBex.Activities.DTO;

using Microsoft.SharePoint.Client;
using File = Microsoft.SharePoint.Client.File;

using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

using WelteNo.Common;
using WelteNo.Common.Pdf;

namespace WelteNo
{
    /// <summary>
    /// "Add a watermark image to an input PDF file"
    /// </summary>
    [WFAction(ID = "{8404C1A7-8C85-4B22-B8AF-3F48571E2728}")]
    public class AddImageWatermark : DirectActionWF<AddImageWatermarkInput, AddImageWatermarkOutput>, ISPWF
    {
        #region Properties

        #region Input

        /// <summary>
        /// Gets the document URL.
        /// </summary>
        /// <value>The document URL.</value>
        public string DocumentUrl { get; }

        /// <summary>
        /// Gets the image file URL.
        /// </summary>
        /// <value>The image file URL.</value>
        public string ImageFileUrl { get; }

        /// <summary>
        /// Gets the position.
        /// </summary>
        /// <value>The position.</value>
        public Position Position { get; }

        /// <summary>
        /// Gets the layer.
        /// </summary>
        /// <value>The layer.</value>
        public Layer Layer { get; }

        /// <summary>
        /// Gets the rotation.
        /// </summary>
        /// <value>The rotation.</value>
        public int Rotation { get; }

        /// <summary>
        /// Gets the scale.
        /// </summary>
        /// <value>The scale.</value>
        public int Scale { get; }

        /// <summary>
        /// Gets the start page.
        /// </summary>
        /// <value>The start page.</value>
        public int StartPage { get; }

        /// <summary>
        /// Gets the end page.
        /// </summary>
        /// <value>The end page.</value>
        public int EndPage { get; }

        /// <summary>
        /// Gets the interval page.
        /// </summary>
        /// <value>The interval page.</value>
        public int IntervalPage { get; }


        public string TokenOrLoginPass { get; }

        /// <summary>
        /// Gets the horizontal position depends on the position.
        /// </summary>
        /// <value>The horizontal position.</value>
        public int XCoordinate { get; }
        /// <summary>
        /// Gets the vertical position depends on the position.
        /// </summary>
        /// <value>The vertical position.</value>
        public int YCoordinate { get; }

        #endregion

        #region Authentication

        /// <summary>
        /// Gets the token sharepoint.
        /// </summary>
        /// <value>The token sharepoint.</value>
        [WFStoreProperty]
        public string TokenSharePoint { get; protected set; }

        /// <summary>
        /// Gets the token SPAutoLogon.
        /// </summary>
        /// <value>The token SPAutoLogon.</value>
        [WFStoreProperty]
        public string TokenSPAutoLogon { get; protected set; }


        /// <summary>
        /// Gets the login and password for the SharePoint.
        /// </summary>
        /// <value>The login pass SharePoint.</value>
        [WFStoreProperty]
        public string LoginPassSharePoint { get; protected set; }
        #endregion
        #endregion

        #region Construction

        /// <summary>
        /// Position and Layer are cast from plain ints without a range check, so an int outside the
        /// enums arrives as an unnamed enum value.
        /// </summary>
        public AddImageWatermark(AddImageWatermarkInput input)
          : base(input)
        {
            DocumentUrl = input.DocumentUrl;
            ImageFileUrl = input.ImageFileUrl;
            Position = (Position)input.Position;
            Layer = (Layer)input.Layer;
            Rotation = input.Rotation;
            Scale = input.Scale;
            StartPage = input.StartPage;
            EndPage = input.EndPage;
            IntervalPage = input.IntervalPage;
            TokenOrLoginPass = input.TokenOrLoginPass;            
            XCoordinate = input.XCoordinate;
            YCoordinate = input.YCoordinate;
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Validates the arguments.
        /// </summary>
        /// <exception cref="ParameterEmptyException">DocumentUrl</exception>
        protected void ValidateArguments()
        {
            if (string.IsNullOrWhiteSpace(DocumentUrl))
                throw new ParameterEmptyException("DocumentUrl");

            if (string.IsNullOrWhiteSpace(ImageFileUrl))
                throw new ParameterEmptyException("ImageFileUrl");
        }

        #endregion

        #region Execution

        /// <summary>
        /// Adds the watermark image to the document and saves it back.
        /// </summary>
        /// <returns></returns>
        protected override async Task<AddImageWatermarkOutput> ActionBody()
        {
            ValidateArguments();

            using (SharePoint SP = GetSharePointContext(TokenOrLoginPass))
            {
                // The image is fetched and decoded before the document is downloaded. A missing or
                // unreadable image therefore stops the action before the PDF is touched.
                File documentFile = await SP.cnt.Web.GetFileByUrlAsyncCached(ImageFileUrl);
                IFileDownloadInfo imageInfo = await SP.DownloadFileByServerRelativeUrlAsync(documentFile.ServerRelativeUrl);
                WriteToLog($"The source image file is downloaded. {imageInfo.Content.Length} bytes in length.");
                XImage image = CreateImageFromStream(imageInfo.Content);

                // The variable is reused, so from here on documentFile refers to the PDF.
                // UploadDocument relies on it for the folder and the file name.
                documentFile = await SP.cnt.Web.GetFileByUrlAsyncCached(DocumentUrl);
                IFileDownloadInfo documentInfo = await SP.DownloadFileByServerRelativeUrlAsync(documentFile.ServerRelativeUrl);
                WriteToLog($"The source document file is downloaded. {documentInfo.Content.Length} bytes in length.");

                using (MemoryStream outputStream = new MemoryStream())
                {
                    // The document is opened in Modify mode because its pages are drawn on and
                    // then saved again.
                    PdfDocument inputDocument = OpenDocument(documentInfo.Content);
                    AddWatermarkIntoDocument(inputDocument, image);
                    inputDocument.Save(outputStream);
                    // Save leaves the stream at its end. Rewinding lets the upload read the whole
                    // PDF instead of zero bytes.
                    outputStream.Position = 0L;

                    // Update source file.
                    UploadDocument(SP, documentFile, outputStream);
                    WriteToLog($"Saved new document file to the original location.");
                }
            }

            // This is reached only when every step above succeeded. Any failure surfaces as an
            // exception, never as Succeded = false.
            return await Task.Run(() => { return new AddImageWatermarkOutput { Succeded = true }; });
        }

        /// <summary>
        /// Uploads the document.
        /// </summary>
        /// <param name="SP">The Sharepoint Proxy instance.</param>
        /// <param name="documentFile">The document file.</param>
        /// <param name="outputStream">The output stream.</param>
        private static void UploadDocument(SharePoint SP, File documentFile, MemoryStream outputStream)
        {
            // FileDirRef is the folder holding the list item. The file is re-added there under its
            // own name with overwrite set, which replaces the source document in place.
            String folderPath = (string)documentFile.ListItemAllFields["FileDirRef"];

            Folder folder = SP.GetFolderByServerRelativeUrl(folderPath);

            SP.AddFile(folder, documentFile.Name, outputStream, true);
        }

        /// <summary>
        /// Creates the image from stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <returns></returns>
        private XImage CreateImageFromStream(Stream stream)
        {
            return XImage.FromStream(stream);
        }

        /// <summary>
        /// Adds the watermark into document.
        /// </summary>
        /// <param name="inputDocument">The input document.</param>
        /// <param name="image">The image.</param>
        private void AddWatermarkIntoDocument(PdfDocument inputDocument, XImage image)
        {
            // An interval of 0 or a negative value is treated as 1, so every page in range is
            // marked.
            int watermarkInterval = System.Math.Max(1, IntervalPage);

            // StartPage is 1-based and becomes a 0-based index here. A value of 0 or less starts
            // at the first page.
            int startPage = System.Math.Max(0, StartPage - 1);

            // An EndPage below 1 means the last page. Otherwise EndPage is an inclusive 1-based
            // page, capped at the page count. Example: 10 pages, StartPage 3, EndPage 7 gives
            // indexes 2..6, which are pages 3..7. If EndPage is below StartPage, the range is
            // empty.
            int endPage = EndPage < 1  ? 
                          inputDocument.Pages.Count :
                          System.Math.Min(System.Math.Max(startPage, EndPage), inputDocument.Pages.Count);

            for (int index = startPage; index < endPage; index++)
            {

                // The interval counts from page 1, not from StartPage. Example: interval 3 with
                // StartPage 2 marks pages 3, 6, 9.
                if ((index + 1) % watermarkInterval == 0)
                {
                    PdfPage page = inputDocument.Pages[index];
                    CreateWatermark(page, image); 
                }
            }
        }

        /// <summary>
        /// Creates the watermark.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <param name="image">The image.</param>
        private void CreateWatermark(PdfPage page, XImage image)
        {
            // Background prepends the drawing to the page content, so the existing content is
            // painted over the image. Any other layer appends it on top.
            XGraphicsPdfPageOptions graphicsOptions = (Layer == Layer.Background) ? 
                                                      XGraphicsPdfPageOptions.Prepend : 
                                                      XGraphicsPdfPageOptions.Append;

            using (XGraphics graphics = XGraphics.FromPdfPage(page, graphicsOptions))
            {
                // Scale is a percentage of the image's size in points. Example: a 200x100 pt image
                // at Scale 50 is drawn at 100x50 pt, and Scale 0 gives an empty rectangle.
                XSize imageSize = new XSize(image.PointWidth * Scale / 100.0d, image.PointHeight * Scale / 100.0d);
                PdfPosition position = new PdfPosition(this.Position, XCoordinate, YCoordinate);

                // The placement is computed on the unrotated page from the scaled size. The
                // rotation below is applied around it.
                XPoint positionPoint = position.CalculatePositionForPage(page, imageSize);

                // Rotation is in degrees. Translating to the page centre and back makes the turn
                // pivot on the centre instead of the page origin.
                graphics.TranslateTransform(page.Width / 2, page.Height / 2);
                graphics.RotateTransform(-1 * Rotation);
                graphics.TranslateTransform(-page.Width / 2, -page.Height / 2);

                XGraphicsState state = graphics.Save();
                graphics.DrawImage(image, new XRect(positionPoint, imageSize));
                graphics.Restore(state);
            }
        }

        /// <summary>
        /// Opens the document.
        /// </summary>
        /// <param name="documentContent">Content of the document.</param>
        /// <returns></returns>
        private PdfDocument OpenDocument(Stream documentContent)
        {
            return PdfReader.Open(documentContent, PdfDocumentOpenMode.Modify);
        }
        #endregion
    }
}
