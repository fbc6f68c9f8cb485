using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using FenmeBex.Activities.DTO;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json.Linq;
using PdfSharp.Pdf;
using Xunit;

namespace FenmeBex.Tests
{
    /// <summary>
    /// The cloud printing actions on the PrintNode and Google Cloud Print stand-ins (their account's printer "Office").
    /// </summary>
    public class PrintActionsTests
    {
        /// <summary>
        /// Lazy makes the "Prints" library be created once, with every test awaiting the same
        /// cached task; a failed creation stays cached as well.
        /// </summary>
        private static readonly Lazy<Task<JObject>> LibraryCreated = new Lazy<Task<JObject>>(() =>
            Actions.Run("CreateList", new { Title = "Prints", TemplateName = "Document Library" }));

        /// <summary>
        /// Points the print clients at the stand-ins.
        /// </summary>
        public PrintActionsTests()
        {
            Actions.SetAppSetting("PrintNodeUrl", WebServicesStandIn.Server.Url("printnode"));
            // The Google Cloud Print base is stored without its trailing slash, and the token URL
            // is the auth base with "Google/AccessToken" appended.
            Actions.SetAppSetting("GoogleCloudPrintUrl", WebServicesStandIn.Server.Url("cloudprint").TrimEnd('/'));
            Actions.SetAppSetting("GoogleCloudPrintTokenUrl", WebServicesStandIn.Server.Url("auth") + "Google/AccessToken");
        }

        /// <summary>
        /// A three-page PDF in the library, sent by SubmitJob to "Office" with the saved options (2 copies of pages
        /// 2-3) through the print service of the signed-in instance: the instance, the job's id and the PDF.
        /// </summary>
        private static async Task<(Guid, string, byte[])> SubmitLibraryPdf(ContainerType type, string token)
        {
            var instance = await Actions.SignIn(type, token, 3);
            await Actions.Ok("SetPrintingOptions", new { Copies = 2, Pages = "2-3" }, instance);
            var pdf = new PdfDocument();
            pdf.AddPage();
            pdf.AddPage();
            pdf.AddPage();
            var content = new MemoryStream();
            // Passing false keeps the stream open, so ToArray can still read it for the upload and
            // for the return value.
            pdf.Save(content, false);
            // ListUrl is absolute; AbsolutePath turns it into the server-relative path that
            // GetFolderByServerRelativeUrl needs.
            var library = (string)(await LibraryCreated.Value)["ListUrl"];
            using (var context = new ClientContext(Actions.Site))
            {
                // Overwrite lets both provider tests upload the same "report.pdf" into the shared
                // library.
                context.Web.GetFolderByServerRelativeUrl(new Uri(library).AbsolutePath).Files.Add(new FileCreationInformation { Url = "report.pdf", Content = content.ToArray(), Overwrite = true });
                context.ExecuteQuery();
            }
            var submitted = await Actions.Ok("SubmitJob", new { Printer = "Office", DocumentUrl = library + "/report.pdf", ContentType = "application/pdf" }, instance);
            return (instance, (string)submitted["JobId"], content.ToArray());
        }

        /// <summary>
        /// Sends one request with an optional Authorization header and body, then parses the
        /// response as JSON without checking its status.
        /// </summary>
        private static async Task<JToken> StandIn(HttpMethod method, string url, AuthenticationHeaderValue authorization, HttpContent content)
        {
            using (var client = new HttpClient())
            {
                var request = new HttpRequestMessage(method, url) { Content = content };
                request.Headers.Authorization = authorization;
                return JToken.Parse(await (await client.SendAsync(request)).Content.ReadAsStringAsync());
            }
        }

        /// <summary>
        /// GetJobStatus and GetPrinterStatus read the job and the printer; DeleteJob deletes the job, which is then
        /// not found.
        /// </summary>
        private static async Task StatusesAndDeletion(Guid instance, string jobId, string jobStatus, string printerStatus, string deleted)
        {
            Assert.Equal(jobStatus, (string)(await Actions.Ok("GetJobStatus", new { JobId = jobId }, instance))["JobStatus"]);
            Assert.Equal(printerStatus, (string)(await Actions.Ok("GetPrinterStatus", new { Printer = "Office" }, instance))["PrinterStatus"]);
            // An unknown printer is reported as the "NotFound" status instead of making the action
            // fail.
            Assert.Equal("NotFound", (string)(await Actions.Ok("GetPrinterStatus", new { Printer = "Nowhere" }, instance))["PrinterStatus"]);
            await Actions.Ok("DeleteJob", new { JobId = jobId }, instance);
            // The not-found text depends on the provider, so each test passes its own.
            Assert.Equal(deleted, await Actions.Fails("GetJobStatus", new { JobId = jobId }, instance));
        }

        [Fact]
        public async Task PrintNodeHoldsTheSubmittedPdfWithTheSavedOptionsUntilTheJobIsDeleted()
        {
            var (instance, jobId, pdf) = await SubmitLibraryPdf(ContainerType.PrintNode, "printnode-key");
            var key = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("printnode-key")));
            var job = (await StandIn(HttpMethod.Get, WebServicesStandIn.Server.Url("printnode") + "printjobs/" + jobId, key, null))[0];
            Assert.Equal(pdf, Convert.FromBase64String((string)job["content"]));
            // PrintNode stores the PDF under the content type "pdf_base64", with copies and pages
            // copied from the saved options.
            Assert.Equal(("Office", "report.pdf", "pdf_base64", 2, "2-3"), ((string)job["printer"]["name"], (string)job["title"], (string)job["contentType"], (int)job["options"]["copies"], (string)job["options"]["pages"]));
            await StatusesAndDeletion(instance, jobId, "new", "online", "Print job " + jobId + " not found.");
        }

        [Fact]
        public async Task GoogleCloudPrintHoldsTheSubmittedPdfWithTheSavedOptionsUntilTheJobIsDeleted()
        {
            var (instance, jobId, pdf) = await SubmitLibraryPdf(ContainerType.GoogleCloudPrint, "refresh-token");
            var token = await StandIn(HttpMethod.Post, WebServicesStandIn.Server.Url("auth") + "Google/AccessToken", null, new StringContent("{\"refresh_token\":\"r\"}"));
            // The job is fetched by a multipart POST that carries its id in the "jobid" field.
            var job = (await StandIn(HttpMethod.Post, WebServicesStandIn.Server.Url("cloudprint") + "job", new AuthenticationHeaderValue("Bearer", (string)token["message"]), new MultipartFormDataContent { { new StringContent(jobId), "jobid" } }))["job"];
            Assert.Equal(pdf, Convert.FromBase64String((string)job["content"]));
            // The saved pages "2-3" appear as one interval with start 2 and end 3.
            var range = job["ticket"]["print"]["page_range"]["interval"][0];
            // The printer is identified by the lower-case id "office", not by its name "Office".
            Assert.Equal(("office", "report.pdf", "application/pdf", 2, 2, 3), ((string)job["printerid"], (string)job["title"], (string)job["contentType"], (int)job["ticket"]["print"]["copies"]["copies"], (int)range["start"], (int)range["end"]));
            await StatusesAndDeletion(instance, jobId, "Queued", "Idle", "Print job not found.");
        }

        [Fact]
        public async Task PrintNodeTakesOnlyPdfAndGoogleCloudPrintOnlyItsPrinters()
        {
            var instance = await Actions.SignIn(ContainerType.PrintNode, "printnode-key", 3);
            var url = (string)(await LibraryCreated.Value)["ListUrl"] + "/note.txt";
            await Actions.Ok("CreateDocumentFromText", new { FileUrl = url, Text = "hello", Overwrite = 1 });
            // PrintNode refuses the text/plain document and names both the provider and the
            // content type.
            Assert.Equal("The current print service provider(PrintNode) does not support the specified file type(text/plain).", await Actions.Fails("SubmitJob", new { Printer = "Office", DocumentUrl = url, ContentType = "text/plain" }, instance));
            var gcp = await Actions.SignIn(ContainerType.GoogleCloudPrint, "refresh-token", 3);
            // On Google Cloud Print the unknown printer is what gets reported.
            Assert.Equal("Printer not found", await Actions.Fails("SubmitJob", new { Printer = "Nowhere", DocumentUrl = url, ContentType = "text/plain" }, gcp));
            // A bare file name instead of a URL is refused.
            Assert.Equal("The specified document URL has invalid format.", await Actions.Fails("SubmitJob", new { Printer = "Office", DocumentUrl = "report.pdf" }, gcp));
        }

        [Theory]
        [InlineData("GetPrinterStatus", "{'Printer':'Office'}")]
        [InlineData("GetJobStatus", "{'JobId':'1'}")]
        [InlineData("DeleteJob", "{'JobId':'1'}")]
        public async Task PrintActionsNeedAPrintServiceToken(string className, string fields)
        {
            // No instance is passed, so no print service token is available, and every action gets
            // the same error.
            Assert.Equal("Wrong authentication token.", await Actions.Fails(className, JObject.Parse(fields)));
        }

        [Fact]
        public async Task SetPrintingOptionsReadsPageRanges()
        {
            await Actions.Ok("SetPrintingOptions", new { Copies = 2, Pages = "1-3,5", Duplex = 1, Color = 0 });
            // A descending range such as "3-1" is refused, while "1-3,5" above is accepted.
            Assert.Equal("Wrong format for page range.", (string)(await Actions.Run("SetPrintingOptions", new { Pages = "3-1" }))["Error"]);
        }
    }
}
