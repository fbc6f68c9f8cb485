/*
 * Lists, creates, deletes, uploads and downloads files and folders below one remote path through
 * FluentFTP. Every operation goes through Connected, which builds and connects the FluentFTP
 * client on first use. Credentials and IsSslEnabled must therefore be set before the first call;
 * later changes only take effect after Dispose clears the client. Paths are joined to the remote
 * path by FtpServerAddress.Combine, and a path starting with "/" is used as it stands.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using FluentFTP;

namespace WelteNo.Common.Network
{
    /// <summary>
    /// FTP, or FTPS with explicit TLS, over FluentFTP. It connects at its first operation.
    /// </summary>
    public class FluentFtpClient : IFtpClient
    {
        private readonly FtpServerAddress address;
        private readonly string remotePath;
        private FtpClient client;

        public FluentFtpClient(string serverName, string remotePath)
        {
            address = new FtpServerAddress(serverName, 21);
            this.remotePath = remotePath;
        }

        public bool IsSslEnabled { get; set; }

        public NetworkCredential Credentials { get; set; }

        public string Host
        {
            get { return address.Host; }
        }

        public void CreateDirectory(string path)
        {
            Connected().CreateDirectory(FtpServerAddress.Combine(remotePath, path));
        }

        public IEnumerable<string> GetFileNames(string path = null)
        {
            // A null or empty path lists the remote path itself, and only file entries are kept.
            return Connected().GetListing(FtpServerAddress.Combine(remotePath, path)).Where(i => i.Type == FtpObjectType.File).Select(i => i.Name).ToList();
        }

        public IEnumerable<string> GetDirectoryNames(string path)
        {
            return Connected().GetListing(FtpServerAddress.Combine(remotePath, path)).Where(i => i.Type == FtpObjectType.Directory).Select(i => i.Name).ToList();
        }

        public bool IsDirectoryEmpty()
        {
            // Checks only the remote path itself, and any entry, whether file or folder, makes it
            // non-empty.
            return Connected().GetListing(remotePath).Length == 0;
        }

        public void DeleteDirectory()
        {
            Connected().DeleteDirectory(remotePath);
        }

        public void DeleteFile(string path)
        {
            Connected().DeleteFile(FtpServerAddress.Combine(remotePath, path));
        }

        public void UploadFile(string path, Stream content, FileExistsOption fileExistsOption)
        {
            var fullPath = FtpServerAddress.Combine(remotePath, path);
            // With TreatAsError the upload skips an existing file, and the Skipped status below
            // becomes an IOException, so the remote file stays unchanged.
            var exists = fileExistsOption == FileExistsOption.Overwrite ? FtpRemoteExists.Overwrite : FtpRemoteExists.Skip;
            if (Connected().UploadStream(content, fullPath, exists) == FtpStatus.Skipped)
            {
                throw new IOException(string.Format("The file '{0}' already exists on the FTP server.", fullPath));
            }
        }

        public Stream DownloadFile(string path)
        {
            var fullPath = FtpServerAddress.Combine(remotePath, path);
            var content = new MemoryStream();
            if (!Connected().DownloadStream(content, fullPath))
            {
                throw new IOException(string.Format("The file '{0}' could not be downloaded from the FTP server.", fullPath));
            }
            // Rewound so the caller reads the content from its start; the caller owns the stream.
            content.Position = 0;
            return content;
        }

        public void Dispose()
        {
            if (client != null)
            {
                client.Dispose();
                // Cleared so a later operation connects again and a second Dispose does nothing.
                client = null;
            }
        }

        private FtpClient Connected()
        {
            if (client == null)
            {
                // Without Credentials the client logs in anonymously.
                client = new FtpClient(address.Host, Credentials ?? new NetworkCredential("anonymous", "anonymous"), address.Port);
                if (IsSslEnabled)
                {
                    client.Config.EncryptionMode = FtpEncryptionMode.Explicit;
                }
                client.Connect();
            }
            return client;
        }
    }
}
