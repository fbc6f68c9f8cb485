// Stand-in for Microsoft.SharePoint.Client (CSOM): how a field is added from its schema.
namespace Microsoft.SharePoint.Client
{
    public enum AddFieldOptions
    {
        DefaultValue = 0,
        AddToDefaultContentType = 1,
        AddToNoContentType = 2,
        AddToAllContentTypes = 4,
        AddFieldInternalNameHint = 8,
        AddFieldToDefaultView = 16,
        AddFieldCheckDisplayName = 32,
    }
}
