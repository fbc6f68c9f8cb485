// Stand-in for Microsoft.Office.Word.Server.Conversions (Word Automation Services, a server): how a job converts.
namespace Microsoft.Office.Word.Server.Conversions
{
    public class ConversionJobSettings
    {
        public FixedFormatSettings FixedFormatSettings { get; } = new FixedFormatSettings();

        public SaveFormat OutputFormat { get; set; }

        public SaveBehavior OutputSaveBehavior { get; set; }

        public bool UpdateFields { get; set; }
    }
}
