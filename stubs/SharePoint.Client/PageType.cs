// Stand-in for Microsoft.SharePoint.Client (CSOM): the kinds of list forms.
namespace Microsoft.SharePoint.Client
{
    public enum PageType
    {
        DisplayForm = 4,
        EditForm = 6,
        NewForm = 8,
    }
}
