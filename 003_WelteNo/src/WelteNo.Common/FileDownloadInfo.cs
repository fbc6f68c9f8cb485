using System.IO;
using System.Threading.Tasks;

namespace WelteNo.Common
{
    /// <summary>
    /// The content of a downloaded file, held in memory.
    /// </summary>
    public class FileDownloadInfo : IFileDownloadInfo
    {
        private readonly byte[] content;

        public FileDownloadInfo(byte[] content)
        {
            this.content = content;
        }

        public Stream ToDownloadStream()
        {
            return ToMemoryStream();
        }

        public Task<Stream> ToDownloadStreamAsync()
        {
            return Task.FromResult(ToDownloadStream());
        }

        public MemoryStream ToMemoryStream()
        {
            return new MemoryStream(content, false);
        }

        public Task<MemoryStream> ToMemoryStreamAsync()
        {
            return Task.FromResult(ToMemoryStream());
        }

        public void Dispose()
        {
        }
    }
}
