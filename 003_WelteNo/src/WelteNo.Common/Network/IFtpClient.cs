using System;
using System.Collections.Generic;
using System.IO;

namespace WelteNo.Common.Network
{
    /// <summary>
    /// A connection to an FTP, FTPS or SFTP server that works in a remote folder: relative paths are taken below it.
    /// </summary>
    public interface IFtpClient : IDisposable
    {
        string Host { get; }

        void CreateDirectory(string path);

        /// <summary>
        /// The names of the files (not folders) in a folder (null: the remote folder); a relative path is taken below
        /// the remote folder.
        /// </summary>
        IEnumerable<string> GetFileNames(string path = null);

        /// <summary>
        /// The names of the folders in a folder; a relative path is taken below the remote folder.
        /// </summary>
        IEnumerable<string> GetDirectoryNames(string path);

        bool IsDirectoryEmpty();

        /// <summary>
        /// Deletes the remote folder with all it holds.
        /// </summary>
        void DeleteDirectory();

        void DeleteFile(string path);

        void UploadFile(string path, Stream content, FileExistsOption fileExistsOption);

        Stream DownloadFile(string path);
    }
}
