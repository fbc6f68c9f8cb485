// Stand-in for System.Management.Automation.Runspaces.PipelineReader<T> (PowerShell; it does not run on Mono): what a
// pipeline writes (output or errors), read in order; DataReady tells the reader that something came.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace System.Management.Automation.Runspaces
{
    public class PipelineReader<T>
    {
        private readonly Queue<T> items = new Queue<T>();

        public event EventHandler DataReady;

        public int Count
        {
            get { return items.Count; }
        }

        public T Read()
        {
            return items.Dequeue();
        }

        public Collection<T> ReadToEnd()
        {
            var result = new Collection<T>();
            while (items.Count > 0)
            {
                result.Add(items.Dequeue());
            }

            return result;
        }

        internal void Write(T item)
        {
            items.Enqueue(item);
            DataReady?.Invoke(this, EventArgs.Empty);
        }
    }
}
