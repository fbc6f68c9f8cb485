// Stand-in for Microsoft.Office.Word.Server.Conversions (Word Automation Services, a server): the state of a job's item.
namespace Microsoft.Office.Word.Server.Conversions
{
    public enum ItemTypes
    {
        NotStarted,
        InProgress,
        Succeeded,
        Failed,
        Canceled
    }
}
