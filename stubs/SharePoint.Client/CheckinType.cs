// Stand-in for Microsoft.SharePoint.Client (CSOM): the version a check-in makes.
namespace Microsoft.SharePoint.Client
{
    public enum CheckinType
    {
        MinorCheckIn = 0,
        MajorCheckIn = 1,
        OverwriteCheckIn = 2,
    }
}
