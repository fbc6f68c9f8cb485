// Stand-in for Microsoft.SharePoint.Client (CSOM): the kinds of list templates (and galleries).
namespace Microsoft.SharePoint.Client
{
    public enum ListTemplateType
    {
        GenericList = 100,
        DocumentLibrary = 101,
        Links = 103,
        Announcements = 104,
        Contacts = 105,
        Events = 106,
        Tasks = 107,
        PictureLibrary = 109,
        DesignCatalog = 124,
    }
}
