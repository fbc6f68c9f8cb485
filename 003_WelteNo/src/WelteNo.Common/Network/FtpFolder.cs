namespace WelteNo.Common.Network
{
    /// <summary>
    /// A folder found below the remote folder of an FTP client, by its path relative to the remote folder.
    /// </summary>
    public class FtpFolder : FtpItem
    {
        public FtpFolder(string path) : base(path)
        {
        }
    }
}
