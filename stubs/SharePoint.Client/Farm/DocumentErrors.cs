// Stand-in for SharePoint itself (the server behind Microsoft.SharePoint.Client): the errors of check-out, check-in,
// publishing and moves of files.
namespace Microsoft.SharePoint.Client.Farm
{
    internal static class DocumentErrors
    {
        public static ServerException CheckedOut(FileNode file)
        {
            return new ServerException(string.Format("The file \"{0}\" is checked out for editing by {1}.", file.ServerRelativeUrl, file.CheckedOutBy.LoginName), "Microsoft.SharePoint.SPFileCheckOutException", -2130575306);
        }

        public static ServerException NotCheckedOut(FileNode file)
        {
            return new ServerException(string.Format("The file \"{0}\" is not checked out.", file.ServerRelativeUrl), "Microsoft.SharePoint.SPFileCheckOutException", -2130575305);
        }

        public static ServerException NotDraft(FileNode file)
        {
            return new ServerException(string.Format("The file \"{0}\" has no draft to publish: its current version {1}.{2} is published.", file.ServerRelativeUrl, file.MajorVersion, file.MinorVersion), "Microsoft.SharePoint.SPException", -2130575338);
        }

        public static ServerException NotPublished(FileNode file)
        {
            return new ServerException(string.Format("The file \"{0}\" is not published: its current version {1}.{2} is a draft.", file.ServerRelativeUrl, file.MajorVersion, file.MinorVersion), "Microsoft.SharePoint.SPException", -2130575338);
        }
    }
}
