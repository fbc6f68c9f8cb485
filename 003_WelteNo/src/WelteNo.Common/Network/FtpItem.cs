namespace WelteNo.Common.Network
{
    /// <summary>
    /// A file or folder found below the remote folder of an FTP client.
    /// </summary>
    public abstract class FtpItem
    {
        protected FtpItem(string containingFolder)
        {
            ContainingFolder = containingFolder;
        }

        /// <summary>
        /// The folder, relative to the remote folder ("" for the remote folder itself), that holds the item's content:
        /// a file's folder, or the folder itself.
        /// </summary>
        public string ContainingFolder { get; }
    }
}
