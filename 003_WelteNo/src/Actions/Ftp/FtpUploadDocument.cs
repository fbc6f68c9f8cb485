/*
 * Copies one SharePoint document to an FTP directory as a workflow action. It takes the document
 * URL, the remote path and an integer file-exists mode. ActionBody validates these and loads the
 * file's name from SharePoint. It then downloads the content into a stream and uploads it under
 * the same name through an FTP client rooted at the remote path. The download stream and the
 * client are both disposed when the upload ends or throws.
 */
using FenmeBex.Activities.Common;
using WelteNo.Common.Network;
using Microsoft.SharePoint.Client;
using System;
using System.Threading.Tasks;
using System.IO;

// ReSharper disable once CheckNamespace
namespace WelteNo
{
	[WFAction(ID = "{A3678621-B91E-404E-AD19-07173A6CDBA2}")]
	public class FtpUploadDocument : DirectActionWF<FtpUploadDocumentInput, FtpUploadDocumentOutput>
	{
		public string ItemUrl { get; protected set; }
		/// <summary>
		/// Cast to Common.Network.FileExistsOption at upload time, so its integer is read with that
		/// enum's numbering.
		/// </summary>
		public int FileExistsOption { get; protected set; }
		public string RemotePath { get; protected set; }

		[WFStoreProperty]
		public string TokenSharePoint { get; protected set; }

		[WFStoreProperty]
		public string TokenSPAutoLogon { get; protected set; }

		[WFStoreProperty]
		public string LoginPassSharePoint { get; protected set; }

		[WFStoreProperty]
		public string FtpOptions { get; protected set; }

		[WFStoreProperty]
		public string TokenFTP { get; protected set; }

		[WFStoreProperty]
		public string LoginPassFTP { get; protected set; }

		public FtpUploadDocument(FtpUploadDocumentInput input) : base(input)
		{
			ItemUrl = input.ItemUrl;
			FileExistsOption = input.FileExistsOption;
			RemotePath = input.RemotePath;
		}

		protected void ValidateArguments()
		{
			if (String.IsNullOrWhiteSpace(RemotePath))
			{
				RemotePath = "/";
			}
			if (String.IsNullOrWhiteSpace(nameof(FtpOptions)))
			{
				throw new ParameterEmptyException("FtpOptions");
			}
			// The document URL is required, since it both locates the SharePoint site and names
			// the file to fetch.
			if (String.IsNullOrWhiteSpace(ItemUrl))
			{
				throw new ParameterEmptyException("ItemUrl");
			}
		}

		protected override async Task<FtpUploadDocumentOutput> ActionBody()
		{
			ValidateArguments();
			SharePoint sp = SharePoint.Create(ItemUrl, null);
			// Only the Name field is requested with the file, because it is the one used below for
			// the FTP file name and the log.
			var file = sp.GetFileByUrl(ItemUrl, f => f.Name);
			// The download is awaited before the FTP connection opens. The two using blocks
			// dispose the client first, then the stream.
			using (Stream content = (await sp.DownloadFileAsync(file)).ToDownloadStream())
			using (IFtpClient client = FtpClientFactory.Create(FtpOptions, LoginPassFTP, RemotePath))
			{
				client.UploadFile(file.Name, content, (Common.Network.FileExistsOption)FileExistsOption);
			}
			WriteToLog(String.Format("The document '{0}' has been uploaded to '{1}'.", file.Name, RemotePath));
			return new FtpUploadDocumentOutput { Succeded = true };
		}
	}
}
