// Stand-in for Microsoft.SharePoint.Client (CSOM): an in-memory SharePoint collection of client objects; live until
// loaded, then what the load found.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Client
{
    public class ClientObjectCollection<T> : ClientObjectCollection, IEnumerable<T> where T : ClientObject
    {
        private readonly Func<IEnumerable<T>> source;
        private List<T> loaded;

        internal ClientObjectCollection(ClientRuntimeContext context, Func<IEnumerable<T>> source) : base(context)
        {
            this.source = source;
        }

        public T this[int index]
        {
            get { return this.ElementAt(index); }
        }

        public IEnumerator<T> GetEnumerator()
        {
            // Before a load this reads the live source, where CSOM throws because the collection
            // is not initialized.
            return (loaded ?? source().ToList()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal override IEnumerable<object> Items()
        {
            return this;
        }

        internal override void Snapshot(IEnumerable<object> items = null)
        {
            loaded = (items ?? source()).Cast<T>().ToList();
        }
    }
}
