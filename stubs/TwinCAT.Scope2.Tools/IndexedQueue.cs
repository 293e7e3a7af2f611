// Stand-in for the TwinCAT.Scope2.Tools indexed queue: a queue that can also be walked from its head.
using System.Collections.Generic;

namespace TwinCAT.Scope2.Tools
{
    public class IndexedQueue<T> where T : class
    {
        readonly List<T> items;
        int index;

        public IndexedQueue(int capacity)
        {
            items = new List<T>(capacity);
        }

        public int Count => items.Count;

        /// <summary>The head, or null when empty.</summary>
        public T First => items.Count > 0 ? items[0] : null;

        public void Enqueue(T item) => items.Add(item);

        public T Dequeue()
        {
            T item = items[0];
            items.RemoveAt(0);
            return item;
        }

        /// <summary>Walks from the head: Current is the head after Reset, null past the end.</summary>
        public void Reset() => index = 0;

        public T Current => index < items.Count ? items[index] : null;

        public bool MoveNext() => ++index < items.Count;
    }
}
