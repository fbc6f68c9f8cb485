namespace WelteNo.Common.Network
{
    /// <summary>
    /// A file found below the remote folder of an FTP client.
    /// </summary>
    public class FtpFile : FtpItem
    {
        public FtpFile(string containingFolder, string name) : base(containingFolder)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// The file's path relative to the remote folder.
        /// </summary>
        public string Url
        {
            get { return string.IsNullOrEmpty(ContainingFolder) ? Name : ContainingFolder + "/" + Name; }
        }
    }
}
