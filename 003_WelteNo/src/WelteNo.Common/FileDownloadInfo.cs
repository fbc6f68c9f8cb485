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

        /// <summary>
        /// The content as a new stream, read from its start.
        /// </summary>
        public Stream Content
        {
            get { return ToMemoryStream(); }
        }

        public Stream Stream
        {
            get { return ToMemoryStream(); }
        }

        public async Task<Stream> GetStream()
        {
            return await GetMemoryStreamAsync().ConfigureAwait(false);
        }

        public async Task<Stream> GetStreamAsync()
        {
            return await GetMemoryStreamAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// A writable copy of the content, for documents that are changed and uploaded again.
        /// </summary>
        public Task<MemoryStream> GetMemoryStreamAsync()
        {
            var copy = new MemoryStream();
            copy.Write(content, 0, content.Length);
            copy.Position = 0;
            return Task.FromResult(copy);
        }

        public void Dispose()
        {
        }
    }
}
