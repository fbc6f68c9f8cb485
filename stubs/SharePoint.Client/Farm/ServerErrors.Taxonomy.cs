// Stand-in for SharePoint itself (the server behind Microsoft.SharePoint.Client): the errors of the managed metadata
// service, with the codes that callers branch on.
namespace Microsoft.SharePoint.Client.Farm
{
    internal static partial class ServerErrors
    {
        /// <summary>
        /// A term store, group or term that is not there.
        /// </summary>
        public static ServerException TermItemNotFound(string what, string name)
        {
            return new ServerException(string.Format("{0} '{1}' does not exist.", what, name), "System.ArgumentOutOfRangeException", -2146233086);
        }

        public static ServerException TermSetNotFound(string name)
        {
            return new ServerException(string.Format("Term set '{0}' does not exist.", name), "System.IO.FileNotFoundException", -2147024894);
        }
    }
}
