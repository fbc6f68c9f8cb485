// Stand-in for Microsoft.SharePoint.Client (CSOM): an in-memory SharePoint. Base of every client object: it stands
// for a node of the in-memory farm, found when first needed.
using System;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client
{
    public class ClientObject
    {
        private readonly Func<object> resolver;
        private object node;
        private Action changes;

        internal ClientObject(ClientRuntimeContext context, Func<object> resolver)
        {
            Context = context;
            this.resolver = resolver;
        }

        protected ClientObject(ClientRuntimeContext context) : this(context, null)
        {
        }

        public ClientRuntimeContext Context { get; private set; }

        private bool? serverObjectIsNull;

        /// <summary>
        /// Whether the object is missing on the server; an object not yet looked up is looked up now (a lookup that
        /// fails leaves it unknown, as an object that was never loaded).
        /// </summary>
        public bool? ServerObjectIsNull
        {
            get
            {
                // CSOM makes no request here and gives null until a query loads the object.
                if (serverObjectIsNull == null && resolver != null)
                {
                    try
                    {
                        ResolveNode();
                    }
                    catch (ServerException)
                    {
                    }
                }
                return serverObjectIsNull;
            }
            private set { serverObjectIsNull = value; }
        }

        /// <summary>
        /// Every property of an in-memory object is at hand.
        /// </summary>
        public bool IsObjectPropertyInstantiated(string propertyName)
        {
            // CSOM gives false for a property no query has loaded.
            return true;
        }

        internal object ResolveNode()
        {
            if (node == null && resolver != null)
            {
                lock (FarmStore.Sync)
                    node = resolver();
                ServerObjectIsNull = node == null;
            }
            return node;
        }

        /// <summary>
        /// Keeps a change of the node; the next Update queues the changes kept, to be made at ExecuteQuery.
        /// </summary>
        internal void Change<T>(Action<T> change) where T : class
        {
            changes += () => change(NodeAs<T>());
        }

        internal void QueueChanges()
        {
            var pending = changes;
            changes = null;
            Context.AddQuery(() => pending?.Invoke());
        }

        internal T NodeAs<T>() where T : class
        {
            var value = ResolveNode() as T;
            if (value == null)
                throw new ServerException("The object does not exist or has not been loaded.", "Microsoft.SharePoint.Client.InvalidClientQueryException", -2146233079);
            return value;
        }
    }
}
