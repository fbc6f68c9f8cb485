using FenmeBex.Activities.Common;

// ReSharper disable once CheckNamespace
namespace WelteNo
{
	/// <summary>
	/// Input for the delete action: a required file mask and an optional remote directory.
	/// </summary>
	public class FtpDeleteFileInput : WFActionInput
	{
		public string FileMask { get; set; }
		public string RemotePath { get; set; }
	}
}
