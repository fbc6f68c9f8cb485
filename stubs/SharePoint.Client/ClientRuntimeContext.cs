// Stand-in for Microsoft.SharePoint.Client (CSOM): an in-memory SharePoint. Queued operations and loads run, in
// order, at ExecuteQuery.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client
{
    public class ClientRuntimeContext : IDisposable
    {
        private readonly List<Action> pending = new List<Action>();

        public ClientRuntimeContext(string webFullUrl)
        {
            Url = new Uri(webFullUrl, UriKind.Absolute).AbsoluteUri.TrimEnd('/');
        }

        public string Url { get; private set; }

        public ICredentials Credentials { get; set; }

        public Version ServerLibraryVersion
        {
            // A fixed version, readable before any request, where CSOM throws until ExecuteQuery
            // has brought the server's version.
            get { return new Version(15, 0, 4569, 1000); }
        }

        /// <summary>
        /// The login the context acts for: its credentials' user, else the application (system account).
        /// </summary>
        internal string UserLogin
        {
            get
            {
                var credential = Credentials as NetworkCredential;
                if (credential == null || string.IsNullOrEmpty(credential.UserName)) return "SHAREPOINT\\system";
                return string.IsNullOrEmpty(credential.Domain) ? credential.UserName : credential.Domain + "\\" + credential.UserName;
            }
        }

        public void Load<T>(T clientObject, params Expression<Func<T, object>>[] retrievals) where T : ClientObject
        {
            AddQuery(() =>
            {
                clientObject.ResolveNode();
                var collection = clientObject as ClientObjectCollection;
                if (collection != null) collection.Snapshot();
                foreach (var retrieval in retrievals ?? new Expression<Func<T, object>>[0])
                {
                    var result = retrieval.Compile()(clientObject);
                    if (collection != null && result is IEnumerable && !ReferenceEquals(result, clientObject))
                        collection.Snapshot(((IEnumerable)result).Cast<object>());
                }
            });
        }

        public IEnumerable<T> LoadQuery<T>(ClientObjectCollection<T> clientObjects) where T : ClientObject
        {
            var result = new List<T>();
            AddQuery(() => result.AddRange(clientObjects.ToList()));
            return result;
        }

        public T CastTo<T>(ClientObject obj) where T : ClientObject
        {
            return (T)Activator.CreateInstance(typeof(T), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null,
                new object[] { obj.Context, (Func<object>)obj.ResolveNode }, null);
        }

        internal void AddQuery(Action operation)
        {
            pending.Add(operation);
        }

        internal int PendingCount
        {
            get { return pending.Count; }
        }

        /// <summary>
        /// The operations queued since the given count run only where the condition holds at ExecuteQuery.
        /// </summary>
        internal void MakeConditional(int from, Func<bool> condition)
        {
            var scoped = pending.Skip(from).ToList();
            pending.RemoveRange(from, scoped.Count);
            pending.Add(() =>
            {
                if (condition()) scoped.ForEach(operation => operation());
            });
        }

        public void ExecuteQuery()
        {
            var operations = pending.ToArray();
            pending.Clear();
            lock (FarmStore.Sync)
            {
                foreach (var operation in operations)
                    operation();
            }
        }

        public Task ExecuteQueryAsync()
        {
            ExecuteQuery();
            return Task.FromResult(0);
        }

        public void Dispose()
        {
            pending.Clear();
        }
    }
}
