/*
 * Workflow action that downloads a document from its absolute URL and submits it as a print job.
 * ActionBody restores stored values first, including the cloud-print token and the PrintOptions
 * saved by SetPrintingOptions, then validates the URL, builds the Document from the downloaded
 * bytes and returns the job id from the print client.
 */
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;
using System;
using System.Linq;
using System.Threading.Tasks;
using WelteNo.Common;
using WelteNo.Common.CloudPrinting;
namespace WelteNo
{
  public class SubmitJobInput : WFActionInput
  {
    public string Printer { get; set; }
    public string DocumentUrl { get; set; }
    public string ContentType { get; set; }
  }
  public class SubmitJobOutput : WFActionOutput
  {
    public string JobId { get; set; }
  }
  [WFAction(ID = "{1B29E3BB-8335-4C67-847D-0C402C4FA5A4}")]
  public class SubmitJob : DirectActionWF<SubmitJobInput, SubmitJobOutput>
  {
    public string DocumentUrl { get; protected set; }

    [WFStoreProperty]
    public string TokenCloudPrint { get; protected set; }

    public string ContentType { get; set; }

    [WFStoreProperty]
    public string TokenSharePoint { get; protected set; }

    [WFStoreProperty]
    public string TokenSPAutoLogon { get; protected set; }

    [WFStoreProperty]
    public string LoginPassSharePoint { get; protected set; }

    [WFStoreProperty]
    public PrintOptions PrintOptions { get; protected set; }
    
    public string PrinterId { get; protected set; }

    public SubmitJob(SubmitJobInput input) : base(input)
    {
      DocumentUrl = input.DocumentUrl;
      ContentType = input.ContentType;
      PrinterId = input.Printer;
    }
    /// <summary>
    /// A null or whitespace URL and a relative or malformed URL fail with different exception
    /// types, before any download is attempted.
    /// </summary>
    protected void ValidateArguments()
    {
      if (string.IsNullOrWhiteSpace(DocumentUrl))
        throw new ParameterEmptyException("DocumentUrl");

      if (!Uri.IsWellFormedUriString(DocumentUrl, UriKind.Absolute))
        throw new ParameterException("The specified document URL has invalid format.");
    }
    private async Task<Document> CreatePrintingDocument()
    {
      var printDocument = new Document();
      var sp = SharePoint.Create(DocumentUrl, null);

      var downloadResult = await sp.DownloadFileAsync(DocumentUrl).ConfigureAwait(false);
      var bytes = (await downloadResult.ToMemoryStreamAsync().ConfigureAwait(false)).ToArray();
      printDocument.Data = bytes.ToArray();
      // The file name is the last URL path segment unescaped, so
      // ".../Shared%20Documents/Q1%20Report.pdf" yields "Q1 Report.pdf".
      printDocument.Filename = Uri.UnescapeDataString(new Uri(DocumentUrl).Segments.Last());
      // Size is the downloaded byte count, taken from the same array as Data.
      printDocument.Size = (ulong)bytes.LongLength;
      printDocument.ContentType = ContentType;

      return printDocument;
    }
    protected override async Task<SubmitJobOutput> ActionBody()
    {
      // Must run first: the token and PrintOptions used below come only from the store, not from
      // the input.
      RestoreStoreProperties();

      ValidateArguments();
      var document = await CreatePrintingDocument().ConfigureAwait(false);
      var jobId = await PrintFactory.Create(TokenCloudPrint).PrintDocument(document, PrinterId, PrintOptions);

      WriteToLog("The print job has been queued.");

      return new SubmitJobOutput { Succeded = true, JobId = jobId };
    }
  }
}
