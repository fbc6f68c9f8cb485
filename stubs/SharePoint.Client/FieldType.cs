// Stand-in for Microsoft.SharePoint.Client (CSOM): the kinds of fields.
namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// Holds only part of CSOM's values; Threading (13) and some others have no member here.
    /// </summary>
    public enum FieldType
    {
        Invalid = 0,
        Integer = 1,
        Text = 2,
        Note = 3,
        DateTime = 4,
        Counter = 5,
        Choice = 6,
        Lookup = 7,
        Boolean = 8,
        Number = 9,
        Currency = 10,
        URL = 11,
        Computed = 12,
        Guid = 14,
        MultiChoice = 15,
        Calculated = 17,
        File = 18,
        Attachments = 19,
        User = 20,
        Recurrence = 21,
        ModStat = 23,
        ContentTypeId = 25,
        OutcomeChoice = 32,
    }
}
