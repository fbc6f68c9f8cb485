/*
 * Places a signature image on pages of a Word document held in SharePoint, then uploads the edited
 * document to the same folder under the same name. The constructor copies the input, and
 * ValidateArguments requires both URLs. ActionBody loads and downloads the document and hands the
 * stream to DocxDocumentSigner. It then asks the signer for the result stream and uploads it. The
 * signer fetches the image itself: it receives the image URL and the SharePoint wrapper, not image
 * bytes.
 */
using Microsoft.SharePoint.Client;
using System;
using System.IO;
using FenmeBex.Activities.Common;
using WelteNo.Common.Office.DocumentSignatures;
using Help = WelteNo.Common.Office.DocumentSignatures;
using EditDocument = WelteNo.Common.Office.DocumentSignatures.Word.DocxDocumentSigner;
using System.Threading.Tasks;
using File = Microsoft.SharePoint.Client.File;

namespace WelteNo
{
	public class AddSignatureImageInput : WFActionInput
	{
		public string DocumentUrl { get; set; }
		public string ImageUrl { get; set; }
		public int ImagePosition { get; set; }
		public double LeftIndent { get; set; }
		public double TopIndent { get; set; }
		public int Scale { get; set; }
		public int StartPage { get; set; }
		public int EndPage { get; set; }
		public int PageInterval { get; set; }
		public string TokenOrLoginPass { get; set; }
	}
	public class AddSignatureImageOutput : WFActionOutput
	{
	}

	[WFAction(ID = "{570532B7-C33A-4A0D-852A-A54D28BB5EA5}")]
	public class AddSignatureImage : DirectActionWF<AddSignatureImageInput, AddSignatureImageOutput>, ISPWF
	{
		public AddSignatureImage(AddSignatureImageInput input) : base(input)
		{
			this.DocumentUrl = input.DocumentUrl;
			this.ImageUrl = input.ImageUrl;
			// The integer is cast to the signer's Position enum from the DocumentSignatures
			// namespace. A value outside the enum stays an undefined value, because the cast does
			// not check it.
			this.ImagePosition = (Position)input.ImagePosition;
			this.LeftIndent = input.LeftIndent;
			this.TopIndent = input.TopIndent;
			this.Scale = input.Scale;
			this.StartPage = input.StartPage;
			this.EndPage = input.EndPage;
			this.PageInterval = input.PageInterval;
			this.TokenOrLoginPass = input.TokenOrLoginPass;
		}

		protected void ValidateArguments()
		{
			if (string.IsNullOrWhiteSpace(this.DocumentUrl))
				throw new ParameterEmptyException(nameof(DocumentUrl));
			if (string.IsNullOrWhiteSpace(this.ImageUrl))
				throw new ParameterEmptyException(nameof(ImageUrl));
		}

		protected override async Task<AddSignatureImageOutput> ActionBody()
		{
			ValidateArguments();
			//Download documents
			var SP = new SharePoint(SharePoint.Client(this));
			// Only the document is loaded here. The image is resolved later by the signer through
			// the SP instance passed to SignDocument.
			var documentFile = await SP.LoadFileAsync(this.DocumentUrl, true).ConfigureAwait(false);
			IDocumentSigner signer;

			using (var documentContent = (await SP.DownloadFileAsync(documentFile).ConfigureAwait(false)).ToDownloadStream())
			{
				signer = new EditDocument(documentContent);

				//Sign all specified page launching from the specified page
				signer.SignDocument(this.ImageUrl, this.ImagePosition, this.LeftIndent, this.TopIndent, this.Scale, this.PageInterval, this.StartPage, this.EndPage, SP);
			}

			//Save the document content into the output stream
			using (var resultDocumentContent = await signer.GetResultDocumentAsync().ConfigureAwait(false))
			{
				//Upload the result file to SharePoint
				UploadDocument(SP, documentFile, resultDocumentContent);
			}

			return new AddSignatureImageOutput();

		}

		/// <summary>
		/// Static because it uses no instance state. It writes into the source file's FileDirRef
		/// folder under the source file's name.
		/// </summary>
		private static void UploadDocument(SharePoint SP, File documentFile, Stream outputStream)
		{
			string folderUrl = (string)documentFile.ListItemAllFields["FileDirRef"];
			var folder = SP.GetFolderByServerRelativeUrl(folderUrl);
			SP.AddFile(folder, documentFile.Name, outputStream, true);
		}

		public string DocumentUrl { get; }
		public string ImageUrl { get; }
		public Help.Position ImagePosition { get; }
		public double LeftIndent { get; }
		public double TopIndent { get; }
		public int Scale { get; }
		public int StartPage { get; }
		public int EndPage { get; }
		public int PageInterval { get; }
		public string TokenOrLoginPass { get; }
		[WFStoreProperty]
		public string TokenSharePoint { get; protected set; }
		[WFStoreProperty]
		public string TokenSPAutoLogon { get; protected set; }
		[WFStoreProperty]
		public string LoginPassSharePoint { get; protected set; }

	}
}
