/*
 * Reads the text of one cell from a named worksheet in an Excel workbook stored in SharePoint and
 * returns it as the action's output. ActionBody checks the three inputs, resolves the file by its
 * URL and opens its content read-only as a SpreadsheetDocument. It then finds the sheet and gets
 * the cell text through the workbook's shared string table. Nothing is written back, so the stored
 * workbook stays as it was.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using FenmeBex.Activities.Common;
using WelteNo.Common;
using WelteNo.Common.Office.Excel;
using Microsoft.SharePoint.Client;
using System;
using System.IO;
using System.Threading.Tasks;

namespace WelteNo
{
    [WFAction(ID = "{4CA9F732-68AA-4C29-A502-8318A8C9C6AA}")]
    public class ExcelGetCell : DirectActionWF<ExcelGetCellInput, ExcelGetCellOutput>
    {
        public string ItemUrl { get; protected set; }
        public string CellName { get; protected set; }
        public string SheetName { get; protected set; }

        [WFStoreProperty]
        public string TokenSharePoint { get; protected set; }
        [WFStoreProperty]
        public string TokenSPAutoLogon { get; protected set; }
        [WFStoreProperty]
        public string LoginPassSharePoint { get; protected set; }

        /// <summary>
        /// Copies the three input values once; validation and lookup later read only these
        /// properties, not the input object.
        /// </summary>
        public ExcelGetCell(ExcelGetCellInput input) : base(input)
        {
            ItemUrl = input.ItemUrl;
            CellName = input.CellName;
            SheetName = input.SheetName;
        }

        /// <summary>
        /// Checks run in the order cell, sheet, URL, and the first blank one throws, so input with
        /// all three empty reports CellName; whitespace-only text such as "  " counts as empty.
        /// </summary>
        private void ValidateArguments()
        {
            if ( string.IsNullOrWhiteSpace(CellName ) )
            {
                throw new ParameterEmptyException(nameof(CellName));
            }
            if (string.IsNullOrWhiteSpace(SheetName))
            {
                throw new ParameterEmptyException(nameof(SheetName));
            }
            if (string.IsNullOrWhiteSpace(ItemUrl))
            {
                throw new ParameterEmptyException(nameof(ItemUrl));
            }
        }

        protected override async Task<ExcelGetCellOutput> ActionBody()
        {
            // Validation runs before EnsureSharePoint, so bad input fails without opening a
            // connection.
            this.ValidateArguments();

            SharePoint sp = EnsureSharePoint();


            var file = await sp.cnt.Web.GetFileByUrlAsync( ItemUrl ).ConfigureAwait(false);
            // A null file becomes a FileNotFoundException that carries the requested URL.
            if ( file == null)
            {
                throw new FileNotFoundException(ItemUrl);
            }
            
            var fileInfo = await sp.GetFileFromFileUrlAsync(file).ConfigureAwait(false);
            ExcelGetCellOutput output = new ExcelGetCellOutput();
            using (var stream = await fileInfo.GetStreamAsync().ConfigureAwait(false) )
            using (var document = SpreadsheetDocument.Open(stream, false))
            {
                var outputSheet = document.GetSheet(SheetName);
                if (outputSheet == null)
                {
                    throw new HweException($"Error: Worksheet, referred in {SheetName} could not be found");
                }

                // Cells that hold shared strings store an index into this table instead of the
                // text. The part is null for a workbook with no shared strings, and it is passed
                // on as it is.
                SharedStringTablePart sharedStringTablePart = document.WorkbookPart.SharedStringTablePart;
                var cellValue = outputSheet.GetCellText(CellName, sharedStringTablePart);
                output.OutputVariable = cellValue;
            }

            return output;
        }
    }
}
