using System;

namespace FenmeBex.Activities.Common
{
    /// <summary>
    /// A query used as a scope: what was added to it and not executed is dropped at its end.
    /// </summary>
    public partial class RetryableClientQuery : IDisposable
    {
        /// <summary>
        /// Drops the queued actions only; the context stays open and belongs to the caller.
        /// </summary>
        public void Dispose()
        {
            _queries.Clear();
        }
    }
}
