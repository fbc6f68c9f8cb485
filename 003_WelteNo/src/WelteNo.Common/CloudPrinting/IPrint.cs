using System.Threading.Tasks;

namespace WelteNo.Common.CloudPrinting
{
    /// <summary>
    /// A cloud printing service (Google Cloud Print, PrintNode): printers and print jobs by id or name.
    /// </summary>
    public interface IPrint
    {
        Task<string> PrintDocument(Document document, string printerId, PrintOptions printOptions = null);

        Task<string> GetPrinterStatus(string printerId);

        Task<string> GetJobStatus(string jobId);

        Task DeleteJob(string jobId);
    }
}
