using FenmeBex.Activities.Common;

// ReSharper disable once CheckNamespace
namespace WelteNo
{
	public class FtpDeleteFolderInput : WFActionInput
	{
		public string RemotePath { get; set; }

		/// <summary>
		/// 0 means fail when the directory has contents; any other value skips that check.
		/// </summary>
		public int DirectoryNotEmptyOption { get; set; }
	}
}
