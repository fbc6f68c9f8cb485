using System.IO;
using System.Threading.Tasks;

namespace WelteNo.Common
{
    public static class StreamExtensions
    {
        /// <summary>
        /// A writable copy of the stream's content (from its start, where it can seek), positioned at its start.
        /// </summary>
        public static async Task<MemoryStream> ToMemoryStreamAsync(this Stream stream)
        {
            if (stream.CanSeek)
            {
                stream.Position = 0;
            }
            var copy = new MemoryStream();
            await stream.CopyToAsync(copy).ConfigureAwait(false);
            copy.Position = 0;
            return copy;
        }
    }
}
