/*
 * Holds the source and target document URLs for a conversion, defaulting to PDF output with
 * overwriting on.
 */
namespace WelteNo.Common.DocumentConversion
{
    public class StartConversionSettings
    {
        public string SourceDocumentUrl { get; set; }
        public string TargetDocumentUrl { get; set; }
        public string TargetFormat { get; set; } = "pdf";
        public bool Overwrite { get; set; } = true;

    }
}
