using FenmeBex.Activities.Common;
using WelteNo.Common.CloudPrinting;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace WelteNo.Common.CloudPrinting
{
    public class GoogleCloudPrint : IPrint
    {
        private readonly GCP GCP;

        public GoogleCloudPrint(string token)
        {
            GCP = GCP.Init(token);
        }

        /// <summary>
        /// Looks the printer up by id first. A failed or empty lookup falls back to an exact,
        /// case-sensitive DisplayName match, and no match or more than one throws HweException.
        /// </summary>
        private async Task<Printer> GetPrinter(string printerId)
        {
            Printer printer = null;
            try
            {
                // Any error from the id lookup is swallowed so that the name search can run.
                printer = await GCP.GetPrinterById(printerId);
            }
            catch (Exception) 
            {
            }
            if (printer == null)
            {
               
                var printers = (await GCP.SearchPrinters(printerId)).Where(p => p.DisplayName == printerId).ToList();

                try
                {
                    // Single throws both for zero matches and for several; the count tells them
                    // apart.
                    printer = printers.Single();
                }
                catch (Exception e)
                {
                    if (printers.Count == 0)
                        throw new HweException("Printer not found", e);

                    throw new HweException(
                        "There are multiple printers matching this request. Not possible to select a specific printer.",
                        e);
                }
            }
            return printer;
        }

        /// <summary>
        /// Sends a document to a printer.
        /// </summary>
        /// <param name="document">The document to be sent.</param>
        /// <param name="printerId">The name or id of the printer to be used.</param>
        /// <param name="printOptions">The printing options.</param>
        /// <returns>The id of the created print job.</returns>
        public async Task<string> PrintDocument(Document document, string printerId, PrintOptions printOptions = null)
        {
            var printer = await GetPrinter(printerId);
            // ConfigureAwait(false) means the rest need not resume on the caller's context.
            var job = await printer.Print(document, printOptions).ConfigureAwait(false);
            return job.Id;
        }

        /// <summary>
        /// Gets a printer status.
        /// </summary>
        /// <param name="printerId">The name or id of the printer to be used.</param>
        public async Task<string> GetPrinterStatus(string printerId)
        {
            // Reports instead of throwing: the state name, "NotFound" or "MultiSelect". Only a
            // failing search still throws.
            Printer printer = null;
            var printerStatus = "NotFound";
            try
            {
                printer = await GCP.GetPrinterById(printerId);
                printerStatus = printer.State.ToString();
            }
            catch (Exception)
            {
            }
            if (printer == null)
            {
                var printers = (await GCP.SearchPrinters(printerId)).Where(p => p.DisplayName == printerId).ToList();
                try
                {
                    printer = printers.Single();
                    printerStatus = printer.State.ToString();
                }
                catch (Exception)
                {
                    if (printers.Count == 0)
                    {
                        printerStatus = "NotFound";
                    }
                    else
                    {
                        printerStatus = "MultiSelect";
                    }
                }
            }
            return printerStatus;
        }

        /// <summary>
        /// Gets a print job status.
        /// </summary>
        /// <param name="jobId">The job id.</param>
        public async Task<string> GetJobStatus(string jobId)
        {
            // Failures of GetJob are not caught; they reach the caller.
            var job = await GCP.GetJob(jobId);
            return job.State.ToString();
        }

        /// <summary>
        /// Deletes a print job.
        /// </summary>
        /// <param name="jobId">The id of the job to delete.</param>
        public async Task DeleteJob(string jobId)
        {
            await GCP.DeleteJob(jobId);
        }
    }
}
