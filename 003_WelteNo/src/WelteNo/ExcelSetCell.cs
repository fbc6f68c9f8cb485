/*
 * Writes a text value into one cell of a named worksheet in an Excel workbook stored in
 * SharePoint, then uploads the changed workbook over the original. ActionBody checks the inputs,
 * resolves the file and opens its content for editing as a SpreadsheetDocument. It sets the cell
 * and closes the package so the edit is written into the stream. It then rewinds the stream and
 * sends it back to the file's server-relative URL with overwrite turned on. The output type is
 * empty, so success is shown only by the absence of an exception.
 */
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
    public class ExcelSetCellInput : WFActionInput
    {
        public string ItemUrl { get; set; }
        public string CellName { get; set; }
        public string SheetName { get; set; }
        public string Variable { get; set; }
    }

    public class ExcelSetCellOutput : WFActionOutput
    {

    }

    [WFAction(ID = "{0B4DDF56-58B4-4CDD-A271-2718AF222FB0}")]
    public class ExcelSetCell : DirectActionWF<ExcelSetCellInput, ExcelSetCellOutput>
    {
        public string ItemUrl { get; protected set; }
        public string CellName { get; protected set; }
        public string SheetName { get; protected set; }
        public string TextVariable { get; protected set; }


        [WFStoreProperty]
        public string TokenSharePoint { get; protected set; }
        [WFStoreProperty]
        public string TokenSPAutoLogon { get; protected set; }
        [WFStoreProperty]
        public string LoginPassSharePoint { get; protected set; }


        public ExcelSetCell(ExcelSetCellInput input) : base(input)
        {
            ItemUrl = input.ItemUrl;
            CellName = input.CellName;
            SheetName = input.SheetName;
            // The input's Variable is kept as TextVariable and is not validated, so null or empty
            // text is passed straight to SetCellText.
            TextVariable = input.Variable;
        }

        private void ValidateArguments()
        {
            if (string.IsNullOrWhiteSpace(CellName))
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

        protected override async Task<ExcelSetCellOutput> ActionBody()
        {
            ValidateArguments();

            SharePoint sp = EnsureSharePoint();
           

            var file = await sp.cnt.Web.GetFileByUrlAsync(ItemUrl).ConfigureAwait(false);
            if ( file == null)
            {
                throw new FileNotFoundException(ItemUrl);
            }
            var fileInfo = await sp.GetFileFromFileUrlAsync(file).ConfigureAwait(false);

            // This stream is edited in place, rewound and uploaded, so it must be writable and
            // seekable, and the package is opened with editing enabled for the same reason.
            using (var excelDocument = await fileInfo.GetMemoryStreamAsync().ConfigureAwait(false) )
            using (SpreadsheetDocument document = SpreadsheetDocument.Open(excelDocument, true))
            {
                Worksheet outputSheet = document.GetSheet(SheetName);

                if (outputSheet == null)
                {
                    throw new HweException($"Error: Worksheet, referred in {SheetName} could not be found");
                }

                //Update cell
                outputSheet.SetCellText(CellName, TextVariable);
                // Closing writes the changed package parts into excelDocument. It has to happen
                // before the upload, or the request would carry the unedited bytes.
                document.Close();

                //upload back the updated document
                FileCreationInformation info = new FileCreationInformation()
                {
                    Url = file.ServerRelativeUrl,
                    Overwrite = true,
                    ContentStream = excelDocument
                };

                // Rewinding to 0 makes the upload read the workbook from its first byte rather
                // than from wherever the package left the position.
                excelDocument.Position = 0;
                // Adding to the root folder's Files with the file's own server-relative URL and
                // Overwrite set to true replaces the original in place; the request is sent only
                // by ExecuteQuery on the next line.
                sp.cnt.Web.RootFolder.Files.Add(info);
                sp.cnt.ExecuteQuery();
            }

            return new ExcelSetCellOutput();
        }
    }
}
