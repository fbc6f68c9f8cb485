// Stand-in for SharePoint itself (the server behind Microsoft.SharePoint.Client): a list item, with its values.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Client.Farm
{
    internal class ItemNode : ISecurableNode
    {
        public ItemNode(ListNode list, int id, FolderNode folder, int fileSystemObjectType)
        {
            List = list;
            Id = id;
            Folder = folder;
            FileSystemObjectType = fileSystemObjectType;
        }

        public ListNode List { get; }
        public int Id { get; }
        public bool HasUniqueRoleAssignments { get; set; }
        public FolderNode Folder { get; set; }
        public int FileSystemObjectType { get; }
        public FolderNode FolderNode { get; set; }
        public FileNode FileNode { get; set; }
        public Guid UniqueId { get; } = Guid.NewGuid();
        public Dictionary<string, object> Values { get; } = new Dictionary<string, object>();
        public List<FileNode> Attachments { get; } = new List<FileNode>();

        public string LeafName
        {
            get { return FileNode != null ? FileNode.Name : FolderNode != null ? FolderNode.Name : Id + "_.000"; }
        }

        public string ServerRelativeUrl
        {
            get { return UrlUtility.Combine(Folder.ServerRelativeUrl, LeafName); }
        }

        /// <summary>
        /// The value of a field, the computed ones (ID, FileRef, FileLeafRef, FileDirRef, FSObjType, GUID) included.
        /// </summary>
        public object Get(string field)
        {
            switch (field)
            {
                case "ID":
                case "Id": return Id;
                case "FileRef": return ServerRelativeUrl;
                case "FileLeafRef": return LeafName;
                case "FileDirRef": return Folder.ServerRelativeUrl;
                case "FSObjType": return FileSystemObjectType.ToString();
                case "GUID":
                case "UniqueId": return UniqueId;
                case "Attachments": return Attachments.Count > 0;
                // For a file at version 2.3 this gives 2*512+3 = 1027, the same major*512+minor
                // encoding SharePoint uses. An item without a file is fixed at 512 (1.0) in this
                // stub, whereas SharePoint raises a list item's version as it changes under
                // versioning.
                case "_UIVersion": return FileNode != null ? FileNode.MajorVersion * 512 + FileNode.MinorVersion : 512;
                case "ContentTypeId": return Values.ContainsKey(field) ? new ContentTypeId(Convert.ToString(Values[field])) : null;
                case "ContentType":
                    var id = Convert.ToString(Get("ContentTypeId"));
                    return List.ContentTypes.Where(c => c.Id == id).Select(c => (object)c.Name).FirstOrDefault();
                case "Title":
                    if (FileNode != null && !Values.ContainsKey("Title")) return null;
                    break;
            }
            object value;
            return Values.TryGetValue(field, out value) ? value : null;
        }
    }
}
