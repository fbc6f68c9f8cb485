/*
 * Accepts tracked insertions and deletions in the body of a Word document stored in SharePoint and
 * uploads the result over the original file. ActionBody downloads the file into a memory stream
 * and opens it for editing. AcceptInsertionsAndDeletions then drops deleted runs and unwraps
 * inserted runs. The revision view's formatting flag is turned off when that setting is present.
 * Finally the document is saved, the stream rewound, and the file uploaded with overwrite.
 */
using DocumentFormat.OpenXml.Packaging;
using FenmeBex.Activities.Common;
using WelteNo.Common;
using Microsoft.SharePoint.Client;
using System;
using System.Linq;
using System.Threading.Tasks;
using File = Microsoft.SharePoint.Client.File;

namespace WelteNo {
	public class WordRevisionAcceptInput : WFActionInput {
		public string Url { get; set; }
		public string TokenOrLoginPass { get; set; }
	}

	public class WordRevisionAcceptOutput : WFActionOutput {
	}

	[WFAction(ID = "{ADB3DA4E-BF31-46CA-AE3C-0BA9CA562AB2}")]
	public class WordRevisionAccept : DirectActionWF<WordRevisionAcceptInput, WordRevisionAcceptOutput>, ISPWF {

		public string Url { get; protected set; }
		public string TokenOrLoginPass { get; protected set; }
		[WFStoreProperty] public string TokenSharePoint { get; protected set; }
		[WFStoreProperty] public string TokenSPAutoLogon { get; protected set; }
		[WFStoreProperty] public string LoginPassSharePoint { get; protected set; }

		public WordRevisionAccept(WordRevisionAcceptInput input)
			: base(input) {
			Url = input.Url;
			TokenOrLoginPass = input.TokenOrLoginPass;
		}

		protected void ValidateArguments() {
			if (string.IsNullOrWhiteSpace(Url))
				throw new ParameterEmptyException("Url");
		}

		/// <summary>
		/// Deleted runs are removed entirely. Inserted runs are replaced by copies of their
		/// children in the same position, so an insertion wrapping one run becomes that run. Both
		/// lists are built with ToList because the tree changes during iteration. A null root is a
		/// no-op.
		/// </summary>
		private static void AcceptInsertionsAndDeletions(DocumentFormat.OpenXml.OpenXmlElement root) {
			if (root == null)
				return;
			foreach (var deleted in root.Descendants<DocumentFormat.OpenXml.Wordprocessing.DeletedRun>().ToList())
				deleted.Remove();
			foreach (var inserted in root.Descendants<DocumentFormat.OpenXml.Wordprocessing.InsertedRun>().ToList()) {
				foreach (var child in inserted.ChildElements.ToList())
					inserted.InsertBeforeSelf(child.CloneNode(true));
				inserted.Remove();
			}
		}

		protected override async Task<WordRevisionAcceptOutput> ActionBody() {
			ValidateArguments();
			using (var SP = new SharePoint(SharePointSession))
			{
				Microsoft.SharePoint.Client.File file = await SP.Web.GetFileByServerRelativeUrlAsync(Url);

				using (var wordDocument = new System.IO.MemoryStream() )
				{
					var fileDownloadInfo = await ActivityFunctions.DownloadFileAsync(file, await CreateCredentialsAsync());

					(await fileDownloadInfo.GetStream()).CopyTo(wordDocument);

					wordDocument.Flush();

					using (WordprocessingDocument wordDoc = WordprocessingDocument.Open(wordDocument, true)) {
						// Only the main body is processed, so revisions in headers, footers or
						// notes stay as they are.
						AcceptInsertionsAndDeletions(wordDoc.MainDocumentPart.Document.Body);
						DocumentFormat.OpenXml.Wordprocessing.RevisionView revisionView = wordDoc.MainDocumentPart.DocumentSettingsPart?.Settings?.GetFirstChild<DocumentFormat.OpenXml.Wordprocessing.RevisionView>();
						// Formatting is set to false only when a RevisionView element already
						// exists in the settings part.
						if (revisionView != null)
							revisionView.Formatting = false;

						wordDoc.MainDocumentPart.Document.Save();
					}
					// Rewinds so the upload reads the saved package from its start.
					wordDocument.Seek(0, System.IO.SeekOrigin.Begin);

					FileCreationInformation fileCreateInfo = new FileCreationInformation()
					{
						Url = file.ServerRelativeUrl,
						Overwrite = true,
						ContentStream = new NoCloseStreamDecorator(wordDocument)
					};
					wordDocument.Position = 0;
					SP.Web.RootFolder.Files.Add(fileCreateInfo);
					SP.cnt.ExecuteQuery();


				}//using wordDocument
			}

				return new WordRevisionAcceptOutput { };
			}
	}
}
