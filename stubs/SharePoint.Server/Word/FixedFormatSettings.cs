// Stand-in for Microsoft.Office.Word.Server.Conversions (Word Automation Services, a server): PDF and XPS settings.
namespace Microsoft.Office.Word.Server.Conversions
{
    public class FixedFormatSettings
    {
        public bool UsePDFA { get; set; }

        public bool IncludeDocumentProperties { get; set; }
    }
}
