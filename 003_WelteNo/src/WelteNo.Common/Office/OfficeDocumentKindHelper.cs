/*
 * Maps a file name to an Office document kind by its extension, ignoring case, checked against
 * three fixed lists of Open XML extensions. Any other extension, a missing extension or a null
 * name gives Unknown.
 */
using System;
using System.IO;
using System.Linq;

namespace WelteNo.Common.Office
{
    /// <summary>
    /// Tells the kind of an Office document by its file name.
    /// </summary>
    public static class OfficeDocumentKindHelper
    {
        private static readonly string[] WordprocessingExtensions = { ".docx", ".docm", ".dotx", ".dotm" };
        private static readonly string[] SpreadsheetExtensions = { ".xlsx", ".xlsm", ".xltx", ".xltm" };
        private static readonly string[] PresentationExtensions = { ".pptx", ".pptm", ".potx", ".potm", ".ppsx", ".ppsm" };

        public static OfficeDocumentKind FromFileName(string fileName)
        {
            // Path.GetExtension keeps the dot and gives null for a null name, so the empty string
            // stands for no extension; e.g. "Report.DOCX" gives ".docx" and so Wordprocessing,
            // while a legacy ".doc" gives Unknown.
            var extension = (Path.GetExtension(fileName) ?? "").ToLowerInvariant();
            if (WordprocessingExtensions.Contains(extension))
            {
                return OfficeDocumentKind.Wordprocessing;
            }
            if (SpreadsheetExtensions.Contains(extension))
            {
                return OfficeDocumentKind.Spreadsheet;
            }
            if (PresentationExtensions.Contains(extension))
            {
                return OfficeDocumentKind.Presentation;
            }
            return OfficeDocumentKind.Unknown;
        }
    }
}
