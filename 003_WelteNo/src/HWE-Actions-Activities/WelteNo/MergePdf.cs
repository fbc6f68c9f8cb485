/*
 * Joins several PDFs stored in SharePoint into one new PDF, keeps their bookmarks, and uploads it
 * to the server-relative path in OutputFile. ActionBody turns InputFiles into a dictionary and
 * treats each value as a file URL. For each file it calls MergeFileToDocumentAsync, which imports
 * every page and then rebuilds the outlines through a map from source pages to their copies. The
 * combined document is saved and uploaded only after all files are merged, so a failure in any
 * file ends the action before anything is written.
 */
using Microsoft.SharePoint.Client;
using Newtonsoft.Json.Linq;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using System;
using System.Collections.Generic;
using System.IO;
using FenmeBex.Activities.Common;
using System.Threading.Tasks;
using File = Microsoft.SharePoint.Client.File;

namespace WelteNo
{
	public class MergePdfInput : WFActionInput
	{
		public JContainer InputFiles { get; set; }
		public string OutputFile { get; set; }
		public string TokenOrLoginPass { get; set; }
	}
	public class MergePdfOutput : WFActionOutput
	{
	}

	[WFAction(ID = "{120616E0-BA31-406E-8B1C-6F38D7B9E09F}")]
	public class MergePdf : DirectActionWF<MergePdfInput, MergePdfOutput>, ISPWF
	{
		public MergePdf(MergePdfInput input) : base(input)
		{
			this.InputFiles = input.InputFiles;
			this.OutputFile = input.OutputFile;
			this.TokenOrLoginPass = input.TokenOrLoginPass;
		}

		protected void ValidateArguments()
		{
			if (this.InputFiles == null)
				throw new ParameterEmptyException(nameof(InputFiles));

			if (string.IsNullOrWhiteSpace(this.OutputFile))
				throw new ParameterEmptyException(nameof(OutputFile));
		}

		protected async override Task<MergePdfOutput> ActionBody()
		{
			ValidateArguments();
			// Only the dictionary's values are used, each turned into a file URL with ToString.
			// The keys are ignored, and files are appended in the dictionary's enumeration order.
			var inputFiles = this.InputFiles.ToObject<Dictionary<string, object>>();
			var SP = new SharePoint(SharePoint.Client(this));
			using (PdfDocument outputDocument = new PdfDocument())
			{
				foreach (var f in inputFiles.Values)
				{
					var inputFile = await SP.LoadFileAsync(f.ToString(), true).ConfigureAwait(false);

					//Merge input file into the output document
					await MergeFileToDocumentAsync(SP, inputFile, outputDocument).ConfigureAwait(false);
				}

				//Save the result to the output stream
				using (var outputStream = new MemoryStream())
				{
					outputDocument.Save(outputStream);

					//Upload the file to SharePoint
					string folderUrl = this.GetFolderUrl(this.OutputFile);
					string fileName = this.GetFileName(this.OutputFile);
					var folder = SP.GetFolderByServerRelativeUrl(folderUrl);
					SP.AddFile(folder, fileName, outputStream, true);
				}
			}

			return new MergePdfOutput();
		}

		private async Task MergeFileToDocumentAsync(SharePoint SP, File inputFile, PdfDocument outputDocument)
		{
			try
			{
				//Download merging file
				var fileDownload = await SP.DownloadFileAsync(inputFile).ConfigureAwait(false);
				var documentContent = await fileDownload.ToDownloadStreamAsync().ConfigureAwait(false);

				//Add all pages of the downloaded into a output document
				using (var inputDocument = this.OpenDocument(documentContent))
				{
					// AddPage imports a copy of each page, so the map records each source page
					// against its copy. Outline destinations point at source pages and are
					// translated through this map.
					var pageMapping = new Dictionary<PdfPage, PdfPage>();

					foreach (PdfPage page in inputDocument.Pages)
					{
						var outputPage = outputDocument.AddPage(page);
						pageMapping.Add(page, outputPage);
					}

					CopyOutlinesInLevel(inputDocument.Outlines, outputDocument.Outlines, pageMapping);
				}
			}
			catch (Exception)
			{
				// The source URL is logged, and the exception is rethrown unchanged so the action
				// still fails.
				base.WriteToLog("Error merging PDF file '" + inputFile.ServerRelativeUrl + "' into the output document.");
				throw;
			}
		}

		private string GetFolderUrl(string url)
		{
			int lastIndex = url.LastIndexOf('/');
			// A slash at index 0, or no slash at all, is rejected, so both "/out.pdf" and
			// "out.pdf" throw.
			if (lastIndex <= 0)
			{
				throw new ArgumentException("The file url is invalid.");
			}
			return url.Substring(0, lastIndex);
		}

		private string GetFileName(string url)
		{
			int lastIndex = url.LastIndexOf('/');
			// A trailing slash is also rejected, because it would give an empty file name.
			if (lastIndex <= 0 || lastIndex == url.Length - 1)
			{
				throw new ArgumentException("The file url is invalid.");
			}
			return url.Substring(lastIndex + 1);
		}

		private static void CopyOutlinesInLevel(PdfOutlineCollection oldOutline, PdfOutlineCollection newOutlines, Dictionary<PdfPage, PdfPage> assocDic)
		{

			foreach (PdfOutline pdfOutline in oldOutline)
			{
				PdfPage destPage;
				// An outline with no destination, or one pointing at a page that was not imported,
				// is dropped. Its children are still copied, but one level up. For example, an
				// untargeted "Part 1" holding "Intro" leaves "Intro" beside the siblings of "Part
				// 1".
				if (pdfOutline.DestinationPage == null || !assocDic.TryGetValue(pdfOutline.DestinationPage, out destPage))
				{
					CopyOutlinesInLevel(pdfOutline.Outlines, newOutlines, assocDic);
					continue;
				}
				// The copy keeps the title, points at the imported page, and takes the recursively
				// copied children under it.
				PdfOutline oLine = newOutlines.Add(pdfOutline.Title, destPage);
				CopyOutlinesInLevel(pdfOutline.Outlines, oLine.Outlines, assocDic);
			}
		}

		/// <summary>
		/// Create PdfDocument
		/// </summary>
		/// <param name="documentContent">Content PDF document</param>
		/// <returns> PdfDocument </returns>
		private PdfDocument OpenDocument(Stream documentContent)
		{
			// Import mode is the mode PdfSharp requires before a document's pages can be added to
			// another document.
			return PdfReader.Open(documentContent, PdfDocumentOpenMode.Import);
		}

		public JContainer InputFiles { get; }
		public string OutputFile { get; }
		public string TokenOrLoginPass { get; set; }
		[WFStoreProperty]
		public string TokenSharePoint { get; protected set; }
		[WFStoreProperty]
		public string TokenSPAutoLogon { get; protected set; }
		[WFStoreProperty]
		public string LoginPassSharePoint { get; protected set; }
	}
}
