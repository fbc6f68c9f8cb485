// Stand-in for Microsoft.SharePoint.Client (CSOM): the kinds of list templates (and galleries).
namespace Microsoft.SharePoint.Client
{
    public enum ListTemplateType
    {
        DesignCatalog = 124,
    }
}
