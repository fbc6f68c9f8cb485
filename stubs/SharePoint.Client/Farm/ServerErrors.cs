// Stand-in for SharePoint itself (the server behind Microsoft.SharePoint.Client): the errors it answers, with the
// codes that callers branch on.
namespace Microsoft.SharePoint.Client.Farm
{
    internal static partial class ServerErrors
    {
        public static ServerException NotFound(string url)
        {
            return new ServerException(string.Format("File Not Found. ({0})", url), "System.IO.FileNotFoundException", -2147024894);
        }

        public static ServerException ListNotFound(string what)
        {
            return new ServerException(string.Format("List '{0}' does not exist at this site.", what), "Microsoft.SharePoint.SPException", -2130575322);
        }

        public static ServerException PrincipalNotFound(string name)
        {
            return new ServerException(string.Format("The user or group '{0}' could not be found.", name), "Microsoft.SharePoint.SPException", -2146232832);
        }

        public static ServerException FileExists(string url)
        {
            return new ServerException(string.Format("A file with the name {0} already exists.", url), "Microsoft.SharePoint.SPException", -2130575257);
        }

        public static ServerException Argument(string message)
        {
            return new ServerException(message, "System.ArgumentException", -2147024809);
        }
    }
}
