/*
 * Deletes every file in one FTP directory whose name matches a wildcard mask, as a workflow
 * action. The mask is required and the remote path defaults to the root. ActionBody turns the mask
 * into a regular expression and lists the file names through one client. It deletes each match and
 * logs how many were removed.
 */
using FenmeBex.Activities.Common;
using WelteNo.Common.Network;
using System;
using PecuniaCommunication.Data;
using System.Threading.Tasks;
using System.Linq;

// ReSharper disable once CheckNamespace
namespace WelteNo
{
	[WFAction(ID = "{DC2542BB-32CA-40E5-BC57-5042A3086C0A}")]
	public class FtpDeleteFile : DirectActionWF<FtpDeleteFileInput, FtpDeleteFileOutput>
	{
		public string FileMask { get; protected set; }
		public string RemotePath { get; protected set; }

		[WFStoreProperty]
		public string FtpOptions { get; protected set; }

		[WFStoreProperty]
		public string TokenFTP { get; protected set; }

		[WFStoreProperty]
		public string LoginPassFTP { get; protected set; }

		public FtpDeleteFile(FtpDeleteFileInput input) : base(input)
		{
			FileMask = input.FileMask;
			RemotePath = input.RemotePath;
		}

		protected void ValidateArguments()
		{
			if (String.IsNullOrWhiteSpace(FileMask))
			{
				throw new ParameterEmptyException("FileMask");
			}
			if (String.IsNullOrWhiteSpace(RemotePath))
			{
				RemotePath = "/";
			}
		}

		protected override async Task<FtpDeleteFileOutput> ActionBody()
		{
			ValidateArguments();
			// The mask is converted once, before connecting, so every listed name is tested
			// against the same Regex instance.
			var mask = Pattern.MaskToRegex(FileMask, Pattern.RxOptions);
			int deleted = 0;
			using (IFtpClient client = FtpClientFactory.Create(FtpOptions, LoginPassFTP, RemotePath))
			{
				// A mask that matches nothing leaves the count at 0 and still reports success.
				// With 3 matches the log reads "3 file(s) matching ...".
				foreach (string name in client.GetFileNames().Where(n => mask.IsMatch(n)))
				{
					client.DeleteFile(name);
					deleted++;
				}
			}
			WriteToLog(String.Format("{0} file(s) matching '{1}' have been deleted from '{2}'.", deleted, FileMask, RemotePath));
			return new FtpDeleteFileOutput { Succeded = true };
		}
	}
}
