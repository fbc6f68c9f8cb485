using FenmeBex.Activities.Common;

// ReSharper disable once CheckNamespace
namespace WelteNo
{
	/// <summary>
	/// Input for the attachment upload: list item URL, target FTP directory and integer file-exists
	/// mode.
	/// </summary>
	public class FtpUploadListItemAttachmentInput : WFActionInput
	{
		public string ItemUrl { get; set; }
		public string RemotePath { get; set; }
		public int FileExistsOption { get; set; }
	}
}
