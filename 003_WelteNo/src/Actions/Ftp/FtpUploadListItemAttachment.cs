/*
 * Uploads every attachment of one SharePoint list item to an FTP directory as a workflow action.
 * ActionBody resolves the item from its URL and loads its attachment collection in one query. It
 * then opens a single FTP client. For each attachment in turn, it downloads the content into a
 * stream, uploads it under the attachment's own file name with the chosen file-exists mode, and
 * logs it. An item with no attachments still connects, uploads nothing and reports success.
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
	[WFAction(ID = "{DC2B91BF-18BE-4421-98F4-7DC8C59E5A30}")]
	public class FtpUploadListItemAttachment : DirectActionWF<FtpUploadListItemAttachmentInput, FtpUploadListItemAttachmentOutput>
	{
		public string ItemUrl { get; protected set; }
		public string RemotePath { get; protected set; }
		public int FileExistsOption { get; protected set; }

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

		public FtpUploadListItemAttachment(FtpUploadListItemAttachmentInput input) : base(input)
		{
			ItemUrl = input.ItemUrl;
			RemotePath = input.RemotePath;
			FileExistsOption = input.FileExistsOption;
		}

		protected void ValidateArguments()
		{
			if (String.IsNullOrWhiteSpace(ItemUrl))
			{
				throw new ParameterEmptyException("ItemUrl");
			}
			if (String.IsNullOrWhiteSpace(RemotePath))
			{
				RemotePath = "/";
			}
		}

		protected override async Task<FtpUploadListItemAttachmentOutput> ActionBody()
		{
			ValidateArguments();
			SharePoint sp = SharePoint.Create(ItemUrl, null);
			var item = sp.web.GetListItemByUrl(ItemUrl);
			// The attachment collection has to be requested and the query executed before the loop
			// can enumerate item.AttachmentFiles.
			sp.Load(item, i => i.AttachmentFiles);
			await sp.ExecuteQueryAsync();
			using (IFtpClient client = FtpClientFactory.Create(FtpOptions, LoginPassFTP, RemotePath))
			{
				foreach (Attachment attachment in item.AttachmentFiles)
				{
					// Each attachment is fetched by its server-relative URL. Its stream is
					// disposed before the next download starts, so only one attachment's content
					// is open at a time.
					using (Stream content = (await sp.DownloadFileAsync(attachment.ServerRelativeUrl)).ToDownloadStream())
					{
						client.UploadFile(attachment.FileName, content, (Common.Network.FileExistsOption)FileExistsOption);
					}
					// One log line per attachment. If an upload throws, later attachments are not
					// attempted, and earlier ones stay on the server.
					WriteToLog(String.Format("The attachment '{0}' has been uploaded to '{1}'.", attachment.FileName, RemotePath));
				}
			}
			return new FtpUploadListItemAttachmentOutput { Succeded = true };
		}
	}
}
