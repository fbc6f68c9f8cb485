/*
 * Deletes the FTP directory given as the remote path, which defaults to the root when empty.
 * ActionBody opens a client rooted at that path. Under option 0 it checks first that the directory
 * is empty and fails with an error naming the path if it is not. After deletion it logs the path.
 */
using FenmeBex.Activities.Common;
using WelteNo.Common.Network;
using System;
using System.Threading.Tasks;

// ReSharper disable once CheckNamespace
namespace WelteNo
{
	[WFAction(ID = "{AF97ACB6-82D8-4EE7-8190-7E6B7F8840FD}")]
	public class FtpDeleteFolder : DirectActionWF<FtpDeleteFolderInput, FtpDeleteFolderOutput>
	{
		public string RemotePath { get; protected set; }

		/// <summary>
		/// With 0, a non-empty directory is refused. Any other value skips the emptiness check and
		/// calls DeleteDirectory directly.
		/// </summary>
		public int DirectoryNotEmptyOption { get; protected set; }

		[WFStoreProperty]
		public string FtpOptions { get; protected set; }

		[WFStoreProperty]
		public string TokenFTP { get; protected set; }

		[WFStoreProperty]
		public string LoginPassFTP { get; protected set; }

		public FtpDeleteFolder(FtpDeleteFolderInput input) : base(input)
		{
			RemotePath = input.RemotePath;
			DirectoryNotEmptyOption = input.DirectoryNotEmptyOption;
		}

		protected void ValidateArguments()
		{
			if (String.IsNullOrWhiteSpace(RemotePath))
			{
				RemotePath = "/";
			}
		}

		protected override async Task<FtpDeleteFolderOutput> ActionBody()
		{
			ValidateArguments();
			using (IFtpClient client = FtpClientFactory.Create(FtpOptions, LoginPassFTP, RemotePath))
			{
				// The emptiness query runs only for option 0, so other values never list the
				// directory contents here.
				if (DirectoryNotEmptyOption == 0 && !client.IsDirectoryEmpty())
				{
					throw new HweException(String.Format("The directory '{0}' is not empty.", RemotePath));
				}
				client.DeleteDirectory();
			}
			WriteToLog(String.Format("The directory '{0}' has been deleted.", RemotePath));
			return new FtpDeleteFolderOutput { Succeded = true };
		}
	}
}
