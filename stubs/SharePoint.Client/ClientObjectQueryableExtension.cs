// Stand-in for Microsoft.SharePoint.Client (CSOM): in memory every property of a loaded object is at hand.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Microsoft.SharePoint.Client
{
    public static class ClientObjectQueryableExtension
    {
        public static IEnumerable<TSource> Include<TSource>(this IEnumerable<TSource> clientObjects, params Expression<Func<TSource, object>>[] retrievals)
        {
            // The retrievals are ignored; in CSOM they choose the properties a load fetches.
            return clientObjects;
        }
    }
}
