/*
 * Creates one directory on an FTP server as a workflow action. The constructor copies the
 * directory name and remote path from the input. ActionBody validates them, and that step also
 * calls RestoreStoreProperties before the stored FTP options are read. It then opens a client
 * rooted at the remote path, creates the directory, disposes the client and logs the result.
 */
using FenmeBex.Activities.Common;
using WelteNo.Common.Network;
using System;
using System.Threading.Tasks;

// ReSharper disable once CheckNamespace
namespace WelteNo
{
	[WFAction(ID = "{C38B2A47-46AB-4C61-9286-97008D8B4E52}")]
	public class FtpCreateDirectory : DirectActionWF<FtpCreateDirectoryInput, FtpCreateDirectoryOutput>
	{
		public string DirectoryName { get; protected set; }
		public string RemotePath { get; protected set; }

		[WFStoreProperty]
		public string FtpOptions { get; protected set; }

		[WFStoreProperty]
		public string TokenFTP { get; protected set; }

		[WFStoreProperty]
		public string LoginPassFTP { get; protected set; }

		public FtpCreateDirectory(FtpCreateDirectoryInput input) : base(input)
		{
			DirectoryName = input.DirectoryName;
			RemotePath = input.RemotePath;
		}

		protected void ValidateArguments()
		{
			// Runs before ActionBody reads FtpOptions and LoginPassFTP, which carry
			// WFStoreProperty and are never set by the constructor.
			RestoreStoreProperties();
			if (String.IsNullOrWhiteSpace(DirectoryName))
			{
				throw new ParameterEmptyException("DirectoryName");
			}
			if (String.IsNullOrWhiteSpace(RemotePath))
			{
				// An empty or whitespace path falls back to the server root, so the directory is
				// created there.
				RemotePath = "/";
			}
		}

		protected override async Task<FtpCreateDirectoryOutput> ActionBody()
		{
			ValidateArguments();
			// The using block disposes the client even if CreateDirectory throws. The log line and
			// the success result are reached only when creation did not throw.
			using (IFtpClient client = FtpClientFactory.Create(FtpOptions, LoginPassFTP, RemotePath))
			{
				client.CreateDirectory(DirectoryName);
			}
			WriteToLog(String.Format("The directory '{0}' has been created in '{1}'.", DirectoryName, RemotePath));
			return new FtpCreateDirectoryOutput { Succeded = true };
		}
	}
}
