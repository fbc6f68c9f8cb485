// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data; Exchange is a server and no package is served):
// the properties of a folder.
namespace Microsoft.Exchange.WebServices.Data
{
    public static class FolderSchema
    {
        public static readonly PropertyDefinition TotalCount = new PropertyDefinition("TotalCount");
    }
}
