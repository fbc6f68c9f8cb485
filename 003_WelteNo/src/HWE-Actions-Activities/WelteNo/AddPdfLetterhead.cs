/*
 * Stamps one PDF, the letterhead, onto selected pages of another PDF stored in SharePoint and
 * uploads the result into the source file's folder under the source file's name. ActionBody
 * validates the two URLs and loads and downloads both files. It turns the letterhead into an
 * XPdfForm and opens the target in Modify mode. AddLetterheadIntoDocument then picks the pages and
 * DrawLetterheadOnPage draws on each one. Every setting is a read-only property that the
 * constructor copies from the input, so every chosen page gets the same placement, scale, layer
 * and rotation.
 */
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using System;
using System.IO;
using FenmeBex.Activities.Common;
using WelteNo.Common.Pdf;
using System.Threading.Tasks;
using File = Microsoft.SharePoint.Client.File;

namespace WelteNo
{
	[WFAction(ID = "{A283E2C5-2457-43EF-B16F-9E90E49E14BD}")]
	public class AddPdfLetterhead : DirectActionWF<AddPdfLetterheadInput, AddPdfLetterheadOutput>, ISPWF
	{
		public AddPdfLetterhead(AddPdfLetterheadInput input) : base(input)
		{
			this.LetterheadUrl = input.LetterheadUrl;
			this.PdfFileUrl = input.PdfFileUrl;
			this.StartPage = input.StartPage;
			this.EndPage = input.EndPage;
			this.IntervalPage = input.IntervalPage;
			this.TokenOrLoginPass = input.TokenOrLoginPass;
			// Position and Layer arrive as integers, and the enum casts do not check their range.
			// An unknown number becomes an undefined enum value instead of an error, and any Layer
			// other than OnTop draws beneath the page.
			this.Position = (Position)input.Position;
			this.Layer = (Layer)input.Layer;
			this.Rotation = input.Rotation;
			this.Scale = input.Scale;
			this.XCoordinate = input.XCoordinate;
			this.YCoordinate = input.YCoordinate;
		}

		protected void ValidateArguments()
		{
			if (string.IsNullOrWhiteSpace(LetterheadUrl))
				throw new ParameterEmptyException(nameof(LetterheadUrl));

			if (string.IsNullOrWhiteSpace(PdfFileUrl))
				throw new ParameterEmptyException(nameof(PdfFileUrl));
		}

    protected async override Task<AddPdfLetterheadOutput> ActionBody()
    {
			// Validation runs before the SharePoint client is created, so an empty or whitespace
			// URL fails first.
			ValidateArguments();
			//Download PDF document
			var SP = new SharePoint(SharePoint.Client(this));
			var letterheadFile = await SP.LoadFileAsync(this.LetterheadUrl, throwExceptionOnAbsent: true).ConfigureAwait(false);
			var documentFile = await SP.LoadFileAsync(this.PdfFileUrl, throwExceptionOnAbsent: true).ConfigureAwait(false);


			using (var letterheadStream = (await SP.DownloadFileAsync(letterheadFile).ConfigureAwait(false)).ToDownloadStream())
			{
				var pdfForm = CreatePdfFormFromStream(letterheadStream);

				// Both downloaded streams stay open until the upload returns, because drawing,
				// saving and uploading all happen inside these nested using blocks.
				using (var documentContent = (await SP.DownloadFileAsync(documentFile).ConfigureAwait(false)).ToDownloadStream())
				{
					var inputDocument = OpenDocument(documentContent);
					//Add a letterhead specified interval, beginning from the specified page
					AddLetterheadIntoDocument(inputDocument, pdfForm);

					//Save the result to the output stream
					using (var outputStream = new MemoryStream())
					{
						inputDocument.Save(outputStream);

						//Upload the file to SharePoint
						UploadDocument(SP, documentFile, outputStream);
					}
				}
			}

			return new AddPdfLetterheadOutput();
		}


		private void UploadDocument(SharePoint SP, File documentFile, MemoryStream outputStream)
		{
			// FileDirRef holds the server-relative folder of the file's list item, so the result
			// goes to the same folder, under the same name as the source.
			string folderUrl = (string)documentFile.ListItemAllFields["FileDirRef"];
			var folder = SP.GetFolderByServerRelativeUrl(folderUrl);
			SP.AddFile(folder, documentFile.Name, outputStream, true);
		}

		private XPdfForm CreatePdfFormFromStream(Stream stream)
		{
			return XPdfForm.FromStream(stream);
		}

		private void AddLetterheadIntoDocument(PdfDocument inputDocument, XPdfForm pdfForm)
		{
			//adjust interval (it cannot be less than 1)
			var interval = Math.Max(1, this.IntervalPage);

			//adjust start page (page numbers in input arguments begin from 1)
			var startPageIndex = Math.Max(0, this.StartPage - 1);

			//adjust end page (page numbers in input arguments begin from 1)
			var endPageIndex = (this.EndPage < 1) ? inputDocument.Pages.Count : Math.Min(Math.Max(startPageIndex, this.EndPage), inputDocument.Pages.Count);

			// A page is stamped when its 1-based number is a multiple of the interval, counted
			// from page 1 and not from StartPage. With 10 pages, StartPage 3, EndPage 0 and
			// IntervalPage 2, indices 2 to 9 are scanned and pages 4, 6, 8 and 10 are stamped.
			// EndPage is an inclusive page number used as an exclusive index bound. If EndPage is
			// below StartPage, the range is empty.
			for (int i = startPageIndex; i < endPageIndex; i++)
			{
				//if the current page must be edited
				if ((i + 1) % interval == 0)
				{
					var page = inputDocument.Pages[i];
					DrawLetterheadOnPage(page, pdfForm);
				}
			}
		}

		private void DrawLetterheadOnPage(PdfPage page, XPdfForm pdfForm)
		{
			// Append draws after the page's existing content, so the letterhead covers it. Prepend
			// puts the letterhead underneath.
			var pageLayout = this.Layer == Layer.OnTop ? XGraphicsPdfPageOptions.Append : XGraphicsPdfPageOptions.Prepend;
			using (XGraphics content = XGraphics.FromPdfPage(page, pageLayout))
			{
				// Scale is a percentage of the letterhead's own size. A 595 by 842 point form at
				// Scale 50 becomes 297.5 by 421 points.
				var fittedSize = new XSize(pdfForm.PointWidth * this.Scale / 100, pdfForm.PointHeight * this.Scale / 100);
				var pageLocation = new PdfPosition(this.Position, this.XCoordinate, this.YCoordinate);
				// The point returned here becomes the location of the drawing rectangle for this
				// fitted size on this page.
				var coords = pageLocation.CalculatePositionForPage(page, fittedSize);


				//rotation
				content.TranslateTransform(page.Width / 2, page.Height / 2);
				content.RotateTransform(-1 * this.Rotation);
				content.TranslateTransform(-page.Width / 2, -page.Height / 2);

				//preserve graphic state
				var graphicsState = content.Save();

				//draw the letterhead
				content.DrawImage(pdfForm, new XRect(coords, fittedSize));

				//restore the graphic state
				content.Restore(graphicsState);
			}
		}

		/// <summary>
		/// Modify mode opens the document for editing in place, so pages can be drawn on and the
		/// whole document saved.
		/// </summary>
		private PdfDocument OpenDocument(Stream documentContent)
		{
			return PdfReader.Open(documentContent, PdfDocumentOpenMode.Modify);
		}

		public string LetterheadUrl { get; }

		public string PdfFileUrl { get; }

		public Position Position { get; }

		public Layer Layer { get; }

		public int Rotation { get; }

		public int Scale { get; } = 100;

		public int StartPage { get; }

		public int EndPage { get; }

		public int IntervalPage { get; }

		public string TokenOrLoginPass { get; }

		[WFStoreProperty]
		public string TokenSharePoint { get; protected set; }

		[WFStoreProperty]
		public string TokenSPAutoLogon { get; protected set; }

		[WFStoreProperty]
		public string LoginPassSharePoint { get; protected set; }

		public int XCoordinate { get; }
		public int YCoordinate { get; }
	}
}
