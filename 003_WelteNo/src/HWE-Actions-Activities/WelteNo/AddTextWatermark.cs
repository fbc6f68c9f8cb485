/*
 * Draws a text watermark onto selected pages of a PDF in SharePoint and uploads the result into
 * the source file's folder under its name. ActionBody validates the URL and the text, downloads
 * the file and opens it in Modify mode. AddWatermarkIntoDocument chooses the pages, and
 * CreateWatermark draws the text on each one. Text, font, colour, opacity, position, layer and
 * rotation are all read from properties filled once by the constructor, so every stamped page gets
 * the same watermark.
 */
using Microsoft.SharePoint.Client;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using System;
using System.IO;
using FenmeBex.Activities.Common;
using WelteNo.Common.Pdf;
using System.Drawing;
using PdfSharp.Drawing.Layout;
using System.Linq;
using System.Threading.Tasks;
using File = Microsoft.SharePoint.Client.File;

namespace WelteNo
{
	public class AddTextWatermarkInput : WFActionInput
	{
		public string DocumentUrl { get; set; }
		public string WatermarkText { get; set; }
		public string FontFamily { get; set; }
		public int FontSize { get; set; }
		public string FontColor { get; set; }
		public int Position { get; set; }
		public int Layer { get; set; }
		public int Rotation { get; set; }
		public int Opacity { get; set; }
		public int StartPage { get; set; }
		public int EndPage { get; set; }
		public int IntervalPage { get; set; }
		public string TokenOrLoginPass { get; set; }
		public int XCoordinate { get; set; }
		public int YCoordinate { get; set; }
	}
	public class AddTextWatermarkOutput : WFActionOutput
	{
	}

	[WFAction(ID = "{DD9FF77C-F7A1-4EC6-BD79-0E064F3E2205}")]
	public class AddTextWatermark : DirectActionWF<AddTextWatermarkInput, AddTextWatermarkOutput>, ISPWF
	{
		public AddTextWatermark(AddTextWatermarkInput input) : base(input)
		{
			this.DocumentUrl = input.DocumentUrl;
			this.WatermarkText = input.WatermarkText;
			this.FontFamily = input.FontFamily;
			this.FontSize = input.FontSize;
			this.FontColor = input.FontColor;
			// Position and Layer are cast from integers without range checks. Any Layer other than
			// OnTop draws beneath the existing page content.
			this.Position = (Position)input.Position;
			this.Layer = (Layer)input.Layer;
			this.Rotation = input.Rotation;
			this.Opacity = input.Opacity;
			this.StartPage = input.StartPage;
			this.EndPage = input.EndPage;
			this.IntervalPage = input.IntervalPage;
			this.TokenOrLoginPass = input.TokenOrLoginPass;
			this.XCoordinate = input.XCoordinate;
			this.YCoordinate = input.YCoordinate;
		}

		protected void ValidateArguments()
		{
			if (string.IsNullOrWhiteSpace(DocumentUrl))
				throw new ParameterEmptyException(nameof(DocumentUrl));

			// FontFamily, FontSize and FontColor are not checked here. They are first used when
			// the font and brush are built for a page.
			if (string.IsNullOrWhiteSpace(WatermarkText))
				throw new ParameterEmptyException(nameof(WatermarkText));
		}

		protected async override Task<AddTextWatermarkOutput> ActionBody()
		{
			ValidateArguments();
			//Download PDF document
			var SP = new SharePoint(SharePoint.Client(this));
			var documentFile = await SP.LoadFileAsync(this.DocumentUrl, true).ConfigureAwait(false);

			using (var documentContent = (await SP.DownloadFileAsync(documentFile).ConfigureAwait(false)).ToDownloadStream())
			{
				var inputDocument = OpenDocument(documentContent);

				//Add a watermark specified interval, beginning from the specified page
				AddWatermarkIntoDocument(inputDocument);

				//Save the result to the output stream
				using (var outputStream = new MemoryStream())
				{
					inputDocument.Save(outputStream);

					//Upload the file to SharePoint
					UploadDocument(SP, documentFile, outputStream);
				}
			}

			return new AddTextWatermarkOutput();
		}

		private static void UploadDocument(SharePoint SP, File documentFile, MemoryStream outputStream)
		{
			string folderUrl = (string)documentFile.ListItemAllFields["FileDirRef"];
			var folder = SP.GetFolderByServerRelativeUrl(folderUrl);
			SP.AddFile(folder, documentFile.Name, outputStream, true);
		}

		/// <summary>
		/// Merge PdfDocument with watermarked
		/// </summary>
		/// <param name="inputDocument"></param>
		private void AddWatermarkIntoDocument(PdfDocument inputDocument)
		{
			//adjust interval (it cannot be less than 1)
			var interval = Math.Max(1, this.IntervalPage);

			//adjust start page (page numbers in input arguments begin from 1)
			var startPageIndex = Math.Max(0, this.StartPage - 1);

			//adjust end page (page numbers in input arguments begin from 1)
			var endPageIndex = (this.EndPage < 1) ? inputDocument.Pages.Count : Math.Min(Math.Max(startPageIndex, this.EndPage), inputDocument.Pages.Count);

			// A page is watermarked when its 1-based number is a multiple of the interval, within
			// StartPage to EndPage inclusive. With 7 pages, StartPage 1, EndPage 6 and
			// IntervalPage 3, pages 3 and 6 are watermarked. An IntervalPage of 0 or less becomes
			// 1, so every page in the range is watermarked.
			for (int i = startPageIndex; i < endPageIndex; i++)
			{
				//if the current page must be edited
				if ((i + 1) % interval == 0)
				{
					var page = inputDocument.Pages[i];
					CreateWatermark(page);
				}
			}
		}

		/// <summary>
		/// Create watermark
		/// </summary>
		/// <param name="page"></param>
		private void CreateWatermark(PdfPage page)
		{
			var pageLayout = this.Layer == Layer.OnTop ? XGraphicsPdfPageOptions.Append : XGraphicsPdfPageOptions.Prepend;
			using (XGraphics content = XGraphics.FromPdfPage(page, pageLayout))
			{
				//get dimension of the watermark text
				double maxWidth = 0;
				double maxHeight = 0;
				// The font is built again for each page. Each '\n'-separated line is measured on
				// this page's graphics, so the box is as wide as the widest line.
				var font = new XFont(FontFamily, this.FontSize);
				foreach (string line in WatermarkText.Split('\n'))
				{
					var size = content.MeasureString(line, font);
					if (size.Width > maxWidth)
					{
						maxWidth = size.Width;
					}
					if (size.Height > maxHeight)
					{
						maxHeight = size.Height;
					}
				}
				// The drawing is rotated about the page centre by Rotation degrees, with the sign
				// negated. This happens after measuring, so the sizes are not affected, and before
				// drawing, so the box placed at coords is drawn rotated.
				content.TranslateTransform(page.Width / 2, page.Height / 2);
				content.RotateTransform(-1 * this.Rotation);
				content.TranslateTransform(-page.Width / 2, -page.Height / 2);

				var linesCount = WatermarkText.Split('\n').Count();
				// Each line gets the tallest measured line height plus 2 points. For example, 3
				// lines whose tallest height is 14 give a box 48 points high.
				var fittedSize = new XSize(maxWidth, (maxHeight + 2) * linesCount);
				var pageLocation = new PdfPosition(this.Position, this.XCoordinate, this.YCoordinate);
				var coords = pageLocation.CalculatePositionForPage(page, fittedSize);

				//draw the watermark
				int alpha = (100 - Opacity) * 255 / 100;
				// FontColor is parsed as an HTML colour, such as "#FF0000" or a named colour. Only
				// its R, G and B parts are kept, and the alpha comes from Opacity.
				Color c = System.Drawing.ColorTranslator.FromHtml(this.FontColor);
				var color = new XSolidBrush(XColor.FromArgb(alpha, c.R, c.G, c.B));
				var format = XStringFormats.TopLeft;

				// XTextFormatter lays the text out inside the rectangle from coords to coords plus
				// the fitted size, breaking at the newlines. It supports only the TopLeft format.
				new XTextFormatter(content).DrawString(WatermarkText, font, color, new XRect(coords, new XPoint(coords.X + fittedSize.Width, coords.Y + fittedSize.Height)), format);
			}
		}

		private PdfDocument OpenDocument(Stream documentContent)
		{
			return PdfReader.Open(documentContent, PdfDocumentOpenMode.Modify);
		}


		public string DocumentUrl { get; set; }
		public string WatermarkText { get; set; }
		public string FontFamily { get; set; }
		public int FontSize { get; set; }
		public string FontColor { get; set; }
		public Position Position { get; set; }
		public Layer Layer { get; set; }
		public int Rotation { get; set; }
		public int Opacity { get; set; }
		public int StartPage { get; set; }
		public int EndPage { get; set; }
		public int IntervalPage { get; set; }
		public string TokenOrLoginPass { get; protected set; }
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
