using System.IO;
using System.Threading.Tasks;

namespace WelteNo.Common
{
    public interface IFileDownloadInfo
    {
        Stream ToDownloadStream();
        Task<Stream> ToDownloadStreamAsync();
        MemoryStream ToMemoryStream();
        Task<MemoryStream> ToMemoryStreamAsync();
    }
}
