// Stand-in for Microsoft.SharePoint.Client (CSOM): how a field is added from its schema.
namespace Microsoft.SharePoint.Client
{
    public enum AddFieldOptions
    {
        DefaultValue = 0,
        AddFieldInternalNameHint = 8,
    }
}
