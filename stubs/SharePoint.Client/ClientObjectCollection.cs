// Stand-in for Microsoft.SharePoint.Client (CSOM): an in-memory SharePoint collection.
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Client
{
    public abstract class ClientObjectCollection : ClientObject
    {
        internal ClientObjectCollection(ClientRuntimeContext context) : base(context, null)
        {
        }

        public int Count
        {
            get { return Items().Count(); }
        }

        internal abstract IEnumerable<object> Items();

        /// <summary>
        /// Keeps what the collection holds now (or the given items), as a load does.
        /// </summary>
        internal abstract void Snapshot(IEnumerable<object> items = null);
    }
}
