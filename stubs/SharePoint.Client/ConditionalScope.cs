// Stand-in for Microsoft.SharePoint.Client (CSOM): a block of queued operations that runs only where a condition on
// loaded objects holds at ExecuteQuery.
using System;
using System.Linq.Expressions;

namespace Microsoft.SharePoint.Client
{
    public class ConditionalScope
    {
        private readonly ClientRuntimeContext context;
        private readonly Func<bool> condition;

        public ConditionalScope(ClientRuntimeContext context, Expression<Func<bool>> condition)
        {
            this.context = context;
            // CSOM checks that the condition is a form it can send to the server and throws
            // otherwise; this stub compiles any expression.
            this.condition = condition.Compile();
        }

        public IDisposable StartScope()
        {
            return new Scope(this, context.PendingCount);
        }

        private class Scope : IDisposable
        {
            private readonly ConditionalScope owner;
            private readonly int start;

            public Scope(ConditionalScope owner, int start)
            {
                this.owner = owner;
                this.start = start;
            }

            public void Dispose()
            {
                owner.context.MakeConditional(start, owner.condition);
            }
        }
    }
}
