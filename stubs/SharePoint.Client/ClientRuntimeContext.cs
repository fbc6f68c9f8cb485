// Stand-in for Microsoft.SharePoint.Client (CSOM): an in-memory SharePoint. Queued operations run at ExecuteQuery.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Net;
using System.Threading.Tasks;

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

        public void Load<T>(T clientObject, params Expression<Func<T, object>>[] retrievals) where T : ClientObject
        {
        }

        internal void AddQuery(Action operation)
        {
            pending.Add(operation);
        }

        public void ExecuteQuery()
        {
            var operations = pending.ToArray();
            pending.Clear();
            foreach (var operation in operations)
                operation();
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
