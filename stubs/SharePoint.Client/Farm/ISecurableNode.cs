// Stand-in for SharePoint itself (the server behind Microsoft.SharePoint.Client): a web, list or item with permissions.
namespace Microsoft.SharePoint.Client.Farm
{
    internal interface ISecurableNode
    {
        bool HasUniqueRoleAssignments { get; set; }
    }
}
