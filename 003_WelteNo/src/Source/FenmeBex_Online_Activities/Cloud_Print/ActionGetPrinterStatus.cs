/*
 * Declares the input for a printer status action: one mandatory Printer value, a URI carrying the
 * printer ID, grouped under Job settings.
 */
using System;
using System.ComponentModel;
using FenmeBex.Activities.Common;

namespace WelteNo
{
    [DisplayName("Get Printer Status")]
    [Description("")]
    public class GetPrinterStatusInput : WFActionInput
    {
        [DisplayName("Printer URI")]
        [Description("Required. A URL with the printerid. For example: /printer?printerid=XXXXXXXX")]
        [Category("Job settings")]
        [Mandatory]
        public String Printer { get; set; }
    }
}
