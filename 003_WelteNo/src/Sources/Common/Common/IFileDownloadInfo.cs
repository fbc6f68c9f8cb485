/*
 * Disposable contract for downloaded file content, exposing it as a general or in-memory stream,
 * synchronously or through tasks, plus Content and Stream properties.
 */
using System.IO;
using System.Threading.Tasks;

namespace WelteNo.Common
{
    public interface IFileDownloadInfo : System.IDisposable
    {
        Stream ToDownloadStream();
        Task<Stream> ToDownloadStreamAsync();
        MemoryStream ToMemoryStream();
        Task<MemoryStream> ToMemoryStreamAsync();
        Stream Content { get; }
        Stream Stream { get; }
        Task<Stream> GetStream();
        Task<Stream> GetStreamAsync();
        Task<MemoryStream> GetMemoryStreamAsync();
    }
}
