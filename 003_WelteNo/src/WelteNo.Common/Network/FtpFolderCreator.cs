using System;
using System.Collections.Generic;
using System.Linq;

namespace WelteNo.Common.Network
{
    /// <summary>
    /// Makes folders on an FTP server with the folders above them, each once.
    /// </summary>
    public class FtpFolderCreator
    {
        private readonly IFtpClient client;
        private readonly HashSet<string> knownFolders = new HashSet<string>(StringComparer.Ordinal) { "", "/" };

        public FtpFolderCreator(IFtpClient client)
        {
            this.client = client;
        }

        /// <summary>
        /// Makes the folder at a path (relative paths are taken below the client's remote folder) unless it exists.
        /// </summary>
        public void CreateFolder(string folderPath)
        {
            folderPath = folderPath.TrimEnd('/');
            if (knownFolders.Contains(folderPath))
            {
                return;
            }

            var separator = folderPath.LastIndexOf('/');
            var parent = separator < 0 ? "" : separator == 0 ? "/" : folderPath.Substring(0, separator);
            CreateFolder(parent);
            if (!client.GetDirectoryNames(parent).Contains(folderPath.Substring(separator + 1)))
            {
                client.CreateDirectory(folderPath);
            }
            knownFolders.Add(folderPath);
        }
    }
}
