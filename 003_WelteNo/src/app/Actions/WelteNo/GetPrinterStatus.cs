/*
 * Workflow action that reports a printer's status. The constructor takes the printer from the
 * input, and ActionBody restores the stored cloud-print token, asks the print client built from it
 * for that printer's status, logs it and returns it.
 */
using FenmeBex.Activities.Common;
using WelteNo.Common;
using WelteNo.Common.CloudPrinting;
using WelteNo.Common.Email;
using Microsoft.SharePoint.Client;
using System;
using System.Threading.Tasks;
namespace WelteNo
{
  public class GetPrinterStatusOutput : WFActionOutput
  {
    public string PrinterStatus { get; set; }
  }
  [WFAction(ID = "{FB8271AD-7931-4536-A25A-51B2A2BBB524}")]
  public class GetPrinterStatus : DirectActionWF<GetPrinterStatusInput, GetPrinterStatusOutput>
  {
    public string Printer { get; protected set; }
    /// <summary>
    /// Not set by the constructor; it has a value only after the store is restored, which
    /// ActionBody does before reading it.
    /// </summary>
    [WFStoreProperty]
    public string TokenCloudPrint { get; protected set; }
    public GetPrinterStatus(GetPrinterStatusInput input)
    : base(input)
    {
      Printer = input.Printer;
    }
    protected override async Task<GetPrinterStatusOutput> ActionBody()
    {
      RestoreStoreProperties();
      var printerStatus = await PrintFactory.Create(TokenCloudPrint).GetPrinterStatus(Printer);
      WriteToLog("Printer status has been obtained: {0}", printerStatus);
      return new GetPrinterStatusOutput { Succeded = true, PrinterStatus = printerStatus };
    }
  }
}
