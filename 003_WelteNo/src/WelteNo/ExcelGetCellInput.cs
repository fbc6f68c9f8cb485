/*
 * Carries three text inputs of an action beside the base input's fields: the item URL, the cell
 * name and the sheet name.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class ExcelGetCellInput : WFActionInput
    {
        public string ItemUrl { get; set; }
        public string CellName { get; set; }
        public string SheetName { get; set; }
    }
}
