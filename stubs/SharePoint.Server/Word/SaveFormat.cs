// Stand-in for Microsoft.Office.Word.Server.Conversions (Word Automation Services, a server): the output format.
namespace Microsoft.Office.Word.Server.Conversions
{
    public enum SaveFormat
    {
        Document,
        Document97,
        PDF,
        RTF,
        XPS
    }
}
