// Stand-in for Microsoft.SharePoint.Client (CSOM): the base kind of a list.
namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// CSOM has more kinds than these two; the values match.
    /// </summary>
    public enum BaseType
    {
        GenericList = 0,
        DocumentLibrary = 1,
    }
}
