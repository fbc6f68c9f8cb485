/*
 * Maps an integer check-in code to a SharePoint client CheckinType: 1 is major, 2 is overwrite,
 * and any other value, including 0 or negatives, gives minor.
 */
using WelteNo.Common.Dictionary;
using Microsoft.SharePoint.Client;

using File = Microsoft.SharePoint.Client.File;

namespace WelteNo.Common.DocumentLibrary
{
    public static class DocumentLibraryHelper
    {
        public static CheckinType GetCheckInType(int CIType)
        {
            switch (CIType)
            {
                case 1:
                    return CheckinType.MajorCheckIn;
                case 2:
                    return CheckinType.OverwriteCheckIn;
                default:
                    return CheckinType.MinorCheckIn;
            }


        }
    }
}
