using System.Collections.Generic;

namespace WelteNo.Common.Network
{
    /// <summary>
    /// Reading the folders below the remote folder, for the actions that copy whole folders.
    /// </summary>
    public partial interface IFtpClient
    {
        /// <summary>
        /// The names of the files (not folders) in a folder; a relative path is taken below the remote folder.
        /// </summary>
        IEnumerable<string> GetFileNames(string path);

        /// <summary>
        /// The names of the folders in a folder; a relative path is taken below the remote folder.
        /// </summary>
        IEnumerable<string> GetDirectoryNames(string path);
    }
}
