// Stand-in for Microsoft.SharePoint.Client (CSOM): a list or library of the in-memory SharePoint.
using System;
using System.Linq;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client
{
    public partial class List : SecurableObject
    {
        internal List(ClientRuntimeContext context, Func<object> resolver) : base(context, resolver)
        {
        }

        internal ListNode Node
        {
            get { return NodeAs<ListNode>(); }
        }

        public Guid Id { get { return Node.Id; } }
        public string Title { get { return Node.Title; } }
        public BaseType BaseType { get { return (BaseType)Node.BaseType; } }
        public int ItemCount { get { return Node.Items.Count; } }
        /// <summary>
        /// Built from the root folder rather than from a view: a library gives
        /// …/Forms/AllItems.aspx, any other list …/AllItems.aspx. CSOM returns the URL of whichever
        /// view is the default.
        /// </summary>
        public string DefaultViewUrl { get { return Node.RootFolder.ServerRelativeUrl + (Node.BaseType == 1 ? "/Forms/AllItems.aspx" : "/AllItems.aspx"); } }
        public string DefaultDisplayFormUrl { get { return FormUrl("DispForm.aspx"); } }
        public string DefaultEditFormUrl { get { return FormUrl("EditForm.aspx"); } }
        public string DefaultNewFormUrl { get { return FormUrl("NewForm.aspx"); } }

        public bool ContentTypesEnabled
        {
            get { return Node.ContentTypesEnabled; }
            set { Change<ListNode>(n => n.ContentTypesEnabled = value); }
        }

        public Folder RootFolder
        {
            get { return new Folder(Context, () => Node.RootFolder); }
        }

        public FieldCollection Fields
        {
            get { return new FieldCollection(Context, () => Node.Fields); }
        }

        public ContentTypeCollection ContentTypes
        {
            get { return new ContentTypeCollection(Context, () => Node.ContentTypes, () => Node.Web.ContentTypes, () => Node); }
        }

        public FormCollection Forms
        {
            get { return new FormCollection(Context, this); }
        }

        public Web ParentWeb
        {
            get { return new Web(Context, () => Node.Web); }
        }

        private string FormUrl(string page)
        {
            return Node.RootFolder.ServerRelativeUrl + (Node.BaseType == 1 ? "/Forms/" : "/") + page;
        }

        public void Update()
        {
            QueueChanges();
        }

        public void DeleteObject()
        {
            Context.AddQuery(() => Node.Delete());
        }

        /// <summary>
        /// The in-memory farm has no recycle bin: a recycled list is gone.
        /// </summary>
        public ClientResult<Guid> Recycle()
        {
            // As with File.Recycle, the returned result gets no value, whereas CSOM gives the
            // recycle bin item's id.
            DeleteObject();
            return new ClientResult<Guid>();
        }

        public ListItem GetItemById(int id)
        {
            return new ListItem(Context, () =>
            {
                var item = Node.Items.FirstOrDefault(i => i.Id == id);
                if (item == null) throw ServerErrors.Argument("Item does not exist. It may have been deleted by another user.");
                return item;
            });
        }

        public ListItem AddItem(ListItemCreationInformation parameters)
        {
            return ListItem.Create(Context, this, parameters);
        }

        public ListItemCollection GetItems(CamlQuery query)
        {
            return ListItemCollection.Create(Context, this, query);
        }
    }
}
