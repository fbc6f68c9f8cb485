using FenmeBex.Activities.Common;

// ReSharper disable once CheckNamespace
namespace WelteNo
{
	/// <summary>
	/// Input for the document upload: SharePoint item URL, integer file-exists mode and target FTP
	/// directory.
	/// </summary>
	public class FtpUploadDocumentInput : WFActionInput
	{
		public string ItemUrl { get; set; }
		public int FileExistsOption { get; set; }
		public string RemotePath { get; set; }
	}
}
