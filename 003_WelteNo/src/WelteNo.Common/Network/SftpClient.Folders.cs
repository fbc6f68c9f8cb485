using System.Collections.Generic;
using System.Linq;

namespace WelteNo.Common.Network
{
    public partial class SftpClient
    {
        public IEnumerable<string> GetFileNames(string path)
        {
            return Connected().ListDirectory(FtpServerAddress.Combine(remotePath, path)).Where(f => f.IsRegularFile).Select(f => f.Name).ToList();
        }

        public IEnumerable<string> GetDirectoryNames(string path)
        {
            return Connected().ListDirectory(FtpServerAddress.Combine(remotePath, path)).Where(f => f.IsDirectory && f.Name != "." && f.Name != "..").Select(f => f.Name).ToList();
        }
    }
}
