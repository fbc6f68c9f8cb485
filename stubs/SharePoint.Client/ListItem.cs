// Stand-in for Microsoft.SharePoint.Client (CSOM): an item of an in-memory list; values set on it are written by
// Update at ExecuteQuery.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client
{
    public partial class ListItem : SecurableObject
    {
        private readonly Dictionary<string, object> changes = new Dictionary<string, object>();

        internal ListItem(ClientRuntimeContext context, Func<object> resolver) : base(context, resolver)
        {
        }

        /// <summary>
        /// A new item of a list; it is made by its first Update.
        /// </summary>
        internal static ListItem Create(ClientRuntimeContext context, List list, ListItemCreationInformation parameters)
        {
            ItemNode created = null;
            var item = new ListItem(context, () => created);
            item.NewItem = () =>
            {
                // Only FolderUrl is read from the creation information. LeafName and
                // UnderlyingObjectType are ignored, so this always makes a plain item, whereas
                // CSOM makes a folder of that name when UnderlyingObjectType is Folder.
                var folder = string.IsNullOrEmpty(parameters.FolderUrl) ? list.Node.RootFolder : list.Node.Web.FindFolder(parameters.FolderUrl);
                if (folder == null) throw ServerErrors.NotFound(parameters.FolderUrl);
                created = list.Node.NewItem(folder, 0, context.UserLogin, null, null);
            };
            return item;
        }

        private Action NewItem { get; set; }

        internal ItemNode Node
        {
            get { return NodeAs<ItemNode>(); }
        }

        public int Id { get { return Node.Id; } }
        public FileSystemObjectType FileSystemObjectType { get { return (FileSystemObjectType)Node.FileSystemObjectType; } }

        public object this[string fieldName]
        {
            get
            {
                object value;
                return changes.TryGetValue(fieldName, out value) ? value : Node.Get(fieldName);
            }
            set { changes[fieldName] = value; }
        }

        public Dictionary<string, object> FieldValues
        {
            get { return Node.List.Fields.ToDictionary(f => f.InternalName, f => Node.Get(f.InternalName)); }
        }

        public FieldStringValues FieldValuesAsText
        {
            get { return new FieldStringValues(Context, Node.List.Fields.ToDictionary(f => f.InternalName, f => FieldValueText.Format(Node.Get(f.InternalName)))); }
        }

        public List ParentList
        {
            get { return new List(Context, () => Node.List); }
        }

        public File File
        {
            get { return new File(Context, () => Node.FileNode); }
        }

        public Folder Folder
        {
            get { return new Folder(Context, () => Node.FolderNode); }
        }

        public void Update()
        {
            Save(true);
        }

        public void SystemUpdate()
        {
            Save(false);
        }

        private void Save(bool touch)
        {
            var values = new Dictionary<string, object>(changes);
            changes.Clear();
            Context.AddQuery(() =>
            {
                if (NewItem != null) NewItem();
                NewItem = null;
                var node = Node;
                foreach (var value in values)
                {
                    var field = FieldNode.Find(node.List.Fields, value.Key);
                    if (field.InternalName == "FileLeafRef") Rename(node, Convert.ToString(value.Value));
                    else node.Values[field.InternalName] = field.Coerce(value.Value, node.List.Web);
                }
                if (touch)
                {
                    node.Values["Modified"] = DateTime.UtcNow;
                    node.Values["Editor"] = node.List.Web.EnsureUser(Context.UserLogin).UserValue;
                }
            });
        }

        private static void Rename(ItemNode node, string name)
        {
            if (node.FileNode != null) node.FileNode.Name = name;
            else if (node.FolderNode != null) node.FolderNode.MoveTo(node.FolderNode.Parent, name);
        }

        public void DeleteObject()
        {
            Context.AddQuery(() => Delete(Node));
        }

        /// <summary>
        /// The in-memory farm has no recycle bin: a recycled item is gone.
        /// </summary>
        public ClientResult<Guid> Recycle()
        {
            // The returned result gets no value here, unlike CSOM, which gives the recycle bin
            // item's id.
            DeleteObject();
            return new ClientResult<Guid>();
        }

        private static void Delete(ItemNode node)
        {
            if (node.FileNode != null) node.FileNode.Delete();
            else if (node.FolderNode != null) node.FolderNode.Delete();
            else node.List.Items.Remove(node);
        }
    }
}
