using System.ComponentModel;
using System.Threading.Tasks;

namespace WelteNo.Common.CloudPrinting
{
    /// <summary>
    /// Represents a Google Cloud Print printer.
    /// </summary>
    public class Printer
    {
        /// <summary>
        /// Gets or sets the printer's id.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the printer's name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the printer's display name.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the printer's status.
        /// </summary>
        public PrinterState State { get; set; }

        /// <summary>
        /// Gets or sets the printer's connection status to the google cloud.
        /// </summary>
        public PrinterConnectionState ConnectionState { get; set; }

        /// <summary>
        /// Gets or sets the CloudPrint instance used to create this printer instance.
        /// </summary>
        public GCP CloudPrint { get; set; }

        /// <summary>
        /// Sends a document to this printer.
        /// </summary>
        /// <param name="document">The document to be sent to the printer.</param>
        /// <param name="printOptions">The options for this print job.</param>
        /// <returns>A <see cref="Job"/> instance that represents the print job.</returns>
        public async Task<Job> Print(Document document, PrintOptions printOptions = null)
        {
            // Works through the owning CloudPrint instance, so CloudPrint must be set; a null
            // printOptions is passed on as it is.
            return await CloudPrint.Print(Id, document, printOptions);
        }

        internal async Task<Printer> Update()
        {
            // Like Job.Update, this returns a freshly fetched Printer by Id and does not change
            // this instance.
            return await CloudPrint.GetPrinterById(Id);
        }
    }
}
