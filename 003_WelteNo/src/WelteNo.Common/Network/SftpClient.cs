/*
 * Gives the file operations of the shared FTP interface over SFTP, keeping every path below one
 * remote folder set at construction. Each operation goes through Connected, which opens one SSH
 * session at the first call and reuses it until Dispose closes it; the next operation after
 * Dispose opens a new session. Listings are copied into lists, downloads are held in memory, and
 * deleting the remote folder walks its tree depth-first.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SshSftpClient = Renci.SshNet.SftpClient;

namespace WelteNo.Common.Network
{
    /// <summary>
    /// SFTP over SSH.NET, with a login and password. It connects at its first operation.
    /// </summary>
    public class SftpClient : IFtpClient
    {
        /// <summary>
        /// Always port 22, the standard SSH port, since the constructor takes no port.
        /// </summary>
        private readonly FtpServerAddress address;
        private readonly string remotePath;
        private readonly string userName;
        private readonly string password;
        /// <summary>
        /// Null until the first operation, and null again after Dispose.
        /// </summary>
        private SshSftpClient client;

        public SftpClient(string serverName, string remotePath, string userName, string password)
        {
            address = new FtpServerAddress(serverName, 22);
            this.remotePath = remotePath;
            this.userName = userName;
            this.password = password;
        }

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
            // ToList runs the listing now, while the session is open, rather than when the caller
            // enumerates the result.
            return Connected().ListDirectory(FtpServerAddress.Combine(remotePath, path)).Where(f => f.IsRegularFile).Select(f => f.Name).ToList();
        }

        public IEnumerable<string> GetDirectoryNames(string path)
        {
            // SFTP listings carry the . and .. entries for the folder and its parent, so they are
            // left out.
            return Connected().ListDirectory(FtpServerAddress.Combine(remotePath, path)).Where(f => f.IsDirectory && f.Name != "." && f.Name != "..").Select(f => f.Name).ToList();
        }

        public bool IsDirectoryEmpty()
        {
            // The remote folder counts as empty when its listing holds nothing besides . and ..
            // entries.
            return !Connected().ListDirectory(remotePath).Any(f => f.Name != "." && f.Name != "..");
        }

        public void DeleteDirectory()
        {
            DeleteDirectory(remotePath);
        }

        public void DeleteFile(string path)
        {
            Connected().DeleteFile(FtpServerAddress.Combine(remotePath, path));
        }

        public void UploadFile(string path, Stream content, FileExistsOption fileExistsOption)
        {
            var fullPath = FtpServerAddress.Combine(remotePath, path);
            if (fileExistsOption == FileExistsOption.TreatAsError && Connected().Exists(fullPath))
            {
                throw new IOException(string.Format("The file '{0}' already exists on the SFTP server.", fullPath));
            }
            // Only TreatAsError checks for an existing file; with any other option the upload
            // overwrites it.
            Connected().UploadFile(content, fullPath, true);
        }

        public Stream DownloadFile(string path)
        {
            var content = new MemoryStream();
            Connected().DownloadFile(FtpServerAddress.Combine(remotePath, path), content);
            // Rewound so the caller reads the file from its first byte.
            content.Position = 0;
            return content;
        }

        public void Dispose()
        {
            if (client != null)
            {
                client.Dispose();
                client = null;
            }
        }

        private void DeleteDirectory(string path)
        {
            // Subfolders and files go first, so each folder is empty by the time it is removed.
            foreach (var item in Connected().ListDirectory(path).Where(f => f.Name != "." && f.Name != ".."))
            {
                if (item.IsDirectory)
                {
                    DeleteDirectory(item.FullName);
                }
                else
                {
                    // client is already set here because Connected ran in the loop header.
                    client.DeleteFile(item.FullName);
                }
            }
            client.DeleteDirectory(path);
        }

        private SshSftpClient Connected()
        {
            if (client == null)
            {
                client = new SshSftpClient(address.Host, address.Port, userName, password);
                client.Connect();
            }
            return client;
        }
    }
}
