/*
 * Adapts the IPrint printing interface to a PrintNode client that is created once from an access
 * token and shared by every call. A printer reference is first tried as a numeric id; if that
 * fails, it is matched exactly against printer names. GetPrinter throws when no single printer
 * matches, while GetPrinterStatus reports the same outcomes as status strings. PrintDocument
 * accepts only PDF documents, resolves the printer, converts the optional print options into a
 * dynamic settings object and submits the job. The new job id is returned as a string, which
 * DeleteJob and GetJobStatus later parse back to an int.
 */
using FenmeBex.Activities.Common;
using WelteNo.Common.CloudPrinting.PrintNode;
using WelteNo.Common.CloudPrinting.PrintNode.Models;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;

namespace WelteNo.Common.CloudPrinting
{
    public class PrintNodePrint : IPrint
    {
        private readonly Client PNP;
        public PrintNodePrint(string token)
        {
            PNP = new Client(token);
        }

        private async Task<PrintNode.Models.Printer> GetPrinter(string printerId)
        {
            PrintNode.Models.Printer printer = null;
            try
            {
                // int.Parse throws on non-numeric text such as "Office", and the empty catch
                // swallows that and any lookup error. Either way printer stays null, so the name
                // search below runs.
                printer = await PNP.GetPrinterById(int.Parse(printerId));
            }
            catch { }

            if (printer == null)
            {
                var printers = (await PNP.GetPrinters()).Where(p => p.name == printerId).ToList();

                try
                {
                    // Single throws when there are zero or several matches. The count then chooses
                    // the message, and the original exception is kept as the inner exception.
                    printer = printers.Single();
                }
                catch (System.Exception ex)
                {
                    if (printers.Count == 0)
                    {
                        // None found
                        throw new HweException("Printer not found", ex);
                    }
                    else
                    {
                        // Multiple found
                        throw new HweException("There are multiple printers matching this request. Not possible to select a specific printer.", ex);
                    }
                }
            }

            return printer;
        }

        public async Task DeleteJob(string jobId)
        {
            // Job ids must parse as int; any other text throws before the client is called.
            if (int.TryParse(jobId, out int job))
            {
                await PNP.DeleteJobById(job);
            }
            else
            {
                throw new HweException($"Wrong type of job id: {jobId}");
            }
        }

        public async Task<string> GetJobStatus(string jobId)
        {
            if (int.TryParse(jobId, out int job))
            {
                return (await PNP.GetJobById(job)).state;
            }
            else
            {
                throw new HweException($"Wrong type of job id: {jobId}");
            }
        }

        public async Task<string> GetPrinterStatus(string printerId)
        {
            PrintNode.Models.Printer printer = null;
            // This is the default result when neither the id lookup nor the name search produces a
            // printer.
            string printerStatus = "NotFound";
            try
            {
                printer = await PNP.GetPrinterById(int.Parse(printerId));
                // If the id lookup returns null, reading state throws and is caught here too,
                // leaving printer null so the name search still runs.
                printerStatus = printer.state;
            }
            catch { }

            if (printer == null)
            {
                var printers = (await PNP.GetPrinters()).Where(p => p.name == printerId).ToList();

                try
                {
                    // Instead of throwing like GetPrinter, an ambiguous name reports "MultiSelect"
                    // and a missing one reports "NotFound".
                    printerStatus = (printer = printers.Single()).state;
                }
                catch (System.Exception)
                {
                    if (printers.Count == 0)
                    {
                        // None found
                        printerStatus = "NotFound";
                    }
                    else
                    {
                        // Multiple found
                        printerStatus = "MultiSelect";
                    }
                }
            }

            return printerStatus;
        }

        private object ConvertPrintOptions(PrintOptions printOptions)
        {
            // Only the properties assigned below exist on the object, so null options yield an
            // empty settings object. Enum values that match no branch leave duplex, color or
            // rotate unset, while fit_to_page is always set whenever options are given.
            dynamic settings = new ExpandoObject();
            if (printOptions != null)
            {
                if (printOptions.FitToPageType == PrintOptions.FitToPage.NO_FITTING)
                    settings.fit_to_page = false;
                else
                    settings.fit_to_page = true;

                if (printOptions.DuplexType == PrintOptions.Duplex.SINGLE_SIDED)
                    settings.duplex = "one-sided";
                else if (printOptions.DuplexType == PrintOptions.Duplex.LONG_EDGE)
                    settings.duplex = "long-edge";
                else if (printOptions.DuplexType == PrintOptions.Duplex.SHORT_EDGE)
                    settings.duplex = "short-edge";

                settings.copies = printOptions.Copies;

                if (printOptions.ColorType == PrintOptions.Color.COLOR)
                    settings.color = true;
                else if (printOptions.ColorType == PrintOptions.Color.STANDARD_MONOCHROME)
                    settings.color = false;

                if (printOptions.PageOrientationType == PrintOptions.PageOrientation.LANDSCAPE)
                    settings.rotate = 90;
                else if (printOptions.PageOrientationType == PrintOptions.PageOrientation.PORTRAIT)
                    settings.rotate = 0;

                if (printOptions.PageRanges != null && printOptions.PageRanges.Any())
                {
                    // Ranges are joined with commas, and an open end becomes a trailing dash. For
                    // example, [(1,3),(5,null)] gives "1", then "-3", then ",5", then "-",
                    // producing "1-3,5-".
                    settings.pages = "";

                    var index = 0;
                    foreach (var pageRange in printOptions.PageRanges)
                    {
                        if (index > 0)
                            settings.pages += ",";

                        var range = $"{pageRange.Item1}";
                        settings.pages += range;

                        if (pageRange.Item2.HasValue)
                        {
                            range = $"-{pageRange.Item2.Value}";
                            settings.pages += range;
                        } 
                        else
                        {
                            settings.pages += "-";
                        }

                        index++;
                    }
                }
            }

            return settings;
        }

        public async Task<string> PrintDocument(Document document, string printerId, PrintOptions printOptions = null)
        {
            // The job below labels its content as pdf_base64, so any other content type is
            // rejected before the printer lookup.
            if (document.ContentType != "application/pdf")
            {
                throw new HweException($"The current print service provider(PrintNode) does not support the specified file type({document.ContentType}).");
            }

            // This throws HweException when the reference matches no printer or several printers.
            var printer = await GetPrinter(printerId);

            var job = new JobDefinition
            {
                content = document.Content,
                contentType = "pdf_base64",
                source = "HWE CloudPrint Api",
                printerId = printer.id,
                title = document.Name,
                options = ConvertPrintOptions(printOptions)
            };

            var id = await PNP.CreatePrintJob(job);

            // The client's job id is returned as text so it fits the string-based IPrint methods.
            return id.ToString();
        }
    }
}
