/*
 * Numbered kinds of service that an authentication setting can target, each fixed to an explicit
 * integer value.
 */
namespace WelteNo
{
    public enum AuthTargets
    {
        SharePoint = 0,
        SMTP = 1,
        Yammer = 2,
        CloudPrint = 3,
        FTP = 4,
        SharePointAdministration = 5,
        UrlShortener = 6,
        Exchange = 7,
        HTTP = 8,
        ActiveDirectory = 9,
        SqlServer = 10,
        PowerShell = 11,
    }
}
