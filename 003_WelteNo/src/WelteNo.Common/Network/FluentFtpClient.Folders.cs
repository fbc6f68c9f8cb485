using System.Collections.Generic;
using System.Linq;
using FluentFTP;

namespace WelteNo.Common.Network
{
    public partial class FluentFtpClient
    {
        public IEnumerable<string> GetFileNames(string path)
        {
            return Connected().GetListing(FtpServerAddress.Combine(remotePath, path)).Where(i => i.Type == FtpObjectType.File).Select(i => i.Name).ToList();
        }

        public IEnumerable<string> GetDirectoryNames(string path)
        {
            return Connected().GetListing(FtpServerAddress.Combine(remotePath, path)).Where(i => i.Type == FtpObjectType.Directory).Select(i => i.Name).ToList();
        }
    }
}
