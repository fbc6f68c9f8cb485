// Stand-in for SharePoint itself (the server behind Microsoft.SharePoint.Client): a user or group of a web.
using System.Collections.Generic;

namespace Microsoft.SharePoint.Client.Farm
{
    internal class PrincipalNode
    {
        public PrincipalNode(int id, string loginName, string title, bool isGroup)
        {
            Id = id;
            LoginName = loginName;
            Title = title;
            IsGroup = isGroup;
        }

        public int Id { get; }
        public string LoginName { get; set; }
        public string Title { get; set; }
        public bool IsGroup { get; }
        public string Email { get; set; }
        public string Description { get; set; }
        public PrincipalNode Owner { get; set; }
        public List<PrincipalNode> Users { get; } = new List<PrincipalNode>();
        public Dictionary<string, object> Settings { get; } = new Dictionary<string, object>();

        public FieldUserValue UserValue
        {
            get { return new FieldUserValue { LookupId = Id, LookupValue = Title, Email = Email }; }
        }
    }
}
