using System;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;

namespace FenmeBex.Activities.Common.Extensions
{
    public static class ClientContextExtensions
    {
        /// <summary>
        /// Queues the operation and runs it on SharePoint, with the retries of RetryableClientQuery.
        /// </summary>
        public static Task<bool> ExecuteSharePointOperationAsync(this ClientContext context, Action operation)
        {
            return new RetryableClientQuery(context).ExecuteQueryAsync(operation);
        }
    }
}
