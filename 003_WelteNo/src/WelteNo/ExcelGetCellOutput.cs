/*
 * Adds one text value, OutputVariable, to the base action output.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class ExcelGetCellOutput : WFActionOutput
    {
        public string OutputVariable { get; set; }
    }
}
