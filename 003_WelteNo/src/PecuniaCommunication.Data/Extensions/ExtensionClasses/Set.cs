using System.Collections;
using System.Collections.Generic;

namespace PecuniaCommunication.Data
{
    /// <summary>
    /// Values kept in the order they were added, one per index: adding a value with an index already held replaces it.
    /// </summary>
    public class Set<TKey, TValue> : IEnumerable<TValue> where TValue : IIndexable<TKey>
    {
        private readonly List<TValue> items = new List<TValue>();

        public int Count
        {
            get { return items.Count; }
        }

        public IEnumerable<TValue> Items
        {
            get { return items; }
        }

        public void Add(TValue value)
        {
            var index = items.FindIndex(v => EqualityComparer<TKey>.Default.Equals(v.GetIdx(), value.GetIdx()));
            if (index >= 0)
            {
                items[index] = value;
            }
            else
            {
                items.Add(value);
            }
        }

        public IEnumerator<TValue> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
