/*
 * Retryable query with no send step. All the work happens in the queued actions, so the base loop
 * retries the exceptions they throw.
 */
using System;
using System.Threading.Tasks;

namespace FenmeBex.Activities.Common
{
    public class RetryableWebQuery : RetryableQuery
    {      
        protected override async Task ExecuteNowAsync(int i)
        {
            if (IsDebug(i)) throw new Exception("Debug Test");
        }

        protected override void ExecuteNow(int i)
        {
            if (IsDebug(i)) throw new Exception("Debug Test");
        }
    }
}
