/*
 * Retryable query over a SharePoint client context. Queued actions load or stage client objects,
 * and each attempt sends them with ExecuteQuery. The base retry loop therefore re-runs the actions
 * before every send.
 */
using System;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;

namespace FenmeBex.Activities.Common
{
    public partial class RetryableClientQuery : RetryableQuery
    {
        protected readonly ClientRuntimeContext _context;

        public RetryableClientQuery(ClientRuntimeContext context)
        {
            if (context == null) throw new ArgumentNullException("context");
            _context = context;
        }

        public ClientRuntimeContext ClientRuntimeContext { get { return _context; } }

        /// <summary>
        /// Creates a fresh instance per call, so the queue holds only this one action.
        /// </summary>
        public static bool ExecuteQuery(ClientRuntimeContext context, Action query, string appendToException = null)
        {
            var rquery = new RetryableClientQuery(context);
            return rquery.ExecuteQuery(query, appendToException);
        }

        protected override async Task ExecuteNowAsync(int i)
        {
            List list = null;
            if (IsDebug(i))
            {
                list = ((ClientContext)_context).Web.GetList("/sites/sampledev/site3/samplelist");
                _context.Load(list);
            }

            // Sends synchronously even in the async path; the Task completes once ExecuteQuery
            // returns.
            _context.ExecuteQuery();
        }

        protected override void ExecuteNow(int i)
        {
            _context.ExecuteQuery();
        }
    }
}
