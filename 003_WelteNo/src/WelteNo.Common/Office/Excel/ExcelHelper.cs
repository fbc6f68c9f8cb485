using System;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using FenmeBex.Activities.Common;

namespace WelteNo.Common.Office.Excel
{
    /// <summary>
    /// Reads and writes the cells of a workbook's sheets by address (A1, BC12).
    /// </summary>
    public static class ExcelHelper
    {
        private static readonly Regex CellAddress = new Regex(@"^([A-Z]{1,3})([1-9][0-9]*)$", RegexOptions.IgnoreCase);

        /// <summary>
        /// The sheet of that name (in any case); null where the workbook has none.
        /// </summary>
        public static Worksheet GetSheet(this SpreadsheetDocument document, string sheetName)
        {
            var sheet = document.WorkbookPart.Workbook.Descendants<Sheet>()
                .FirstOrDefault(s => string.Equals(s.Name?.Value, sheetName, StringComparison.OrdinalIgnoreCase));
            return sheet == null ? null : ((WorksheetPart)document.WorkbookPart.GetPartById(sheet.Id)).Worksheet;
        }

        /// <summary>
        /// The text of a cell as the sheet stores it (a shared or inline string, or the value of a number, date,
        /// boolean or formula); empty for an empty cell.
        /// </summary>
        public static string GetCellText(this Worksheet worksheet, string cellName, SharedStringTablePart sharedStringTablePart)
        {
            var cell = worksheet.Descendants<Cell>().FirstOrDefault(c => c.CellReference?.Value == Reference(cellName));
            if (cell == null)
            {
                return "";
            }
            if (cell.DataType?.Value == CellValues.SharedString)
            {
                return sharedStringTablePart.SharedStringTable.Elements<SharedStringItem>().ElementAt(int.Parse(cell.CellValue.Text)).InnerText;
            }
            if (cell.DataType?.Value == CellValues.InlineString)
            {
                return cell.InlineString?.InnerText ?? "";
            }
            return cell.CellValue?.Text ?? "";
        }

        /// <summary>
        /// Writes text into a cell, making its row and cell where the sheet has none, and saves the sheet.
        /// </summary>
        public static void SetCellText(this Worksheet worksheet, string cellName, string text)
        {
            var reference = Reference(cellName);
            var rowIndex = uint.Parse(CellAddress.Match(reference).Groups[2].Value);
            var sheetData = worksheet.GetFirstChild<SheetData>() ?? worksheet.AppendChild(new SheetData());

            var row = sheetData.Elements<Row>().FirstOrDefault(r => r.RowIndex.Value >= rowIndex);
            if (row == null || row.RowIndex.Value != rowIndex)
            {
                row = sheetData.InsertBefore(new Row { RowIndex = rowIndex }, row);
            }

            var cell = row.Elements<Cell>().FirstOrDefault(c => ColumnNumber(c.CellReference.Value) >= ColumnNumber(reference));
            if (cell == null || cell.CellReference.Value != reference)
            {
                cell = row.InsertBefore(new Cell { CellReference = reference }, cell);
            }

            cell.CellFormula = null;
            cell.CellValue = null;
            cell.DataType = CellValues.InlineString;
            cell.InlineString = new InlineString(new Text(text ?? "") { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve });
            worksheet.Save();
        }

        private static string Reference(string cellName)
        {
            var reference = (cellName ?? "").Trim().ToUpperInvariant();
            if (!CellAddress.IsMatch(reference))
            {
                throw new HweException(string.Format("'{0}' is not a cell address such as A1.", cellName));
            }
            return reference;
        }

        private static int ColumnNumber(string reference)
        {
            return CellAddress.Match(reference).Groups[1].Value.Aggregate(0, (number, letter) => number * 26 + letter - 'A' + 1);
        }
    }
}
