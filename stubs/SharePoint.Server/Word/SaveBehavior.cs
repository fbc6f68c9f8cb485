// Stand-in for Microsoft.Office.Word.Server.Conversions (Word Automation Services, a server): what to do when the
// output exists.
namespace Microsoft.Office.Word.Server.Conversions
{
    public enum SaveBehavior
    {
        AlwaysOverwrite,
        NeverOverwrite
    }
}
