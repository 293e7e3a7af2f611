// Stand-in for the tools library's EventList<T>: a list that reports the items added to and removed from it.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace TwinCAT.Scope2.Tools
{
    [Serializable]
    public class EventList<T> : Collection<T>
    {
        public event EventHandler<TCollection_Changed_EventArgs<T>> ContentChanged;

        public ReadOnlyCollection<T> AsReadOnly() => new ReadOnlyCollection<T>(this);

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            OnContentChanged(new[] { item }, new T[0]);
        }

        protected override void SetItem(int index, T item)
        {
            T old = this[index];
            base.SetItem(index, item);
            OnContentChanged(new[] { item }, new[] { old });
        }

        protected override void RemoveItem(int index)
        {
            T old = this[index];
            base.RemoveItem(index);
            OnContentChanged(new T[0], new[] { old });
        }

        protected override void ClearItems()
        {
            T[] old = new T[Count];
            CopyTo(old, 0);
            base.ClearItems();
            OnContentChanged(new T[0], old);
        }

        private void OnContentChanged(IList<T> added, IList<T> removed)
        {
            ContentChanged?.Invoke(this, new TCollection_Changed_EventArgs<T>(added, removed));
        }

        public class TCollection_Changed_EventArgs<U> : EventArgs
        {
            public TCollection_Changed_EventArgs(IList<U> added, IList<U> removed)
            {
                Added = added;
                Removed = removed;
            }

            public IList<U> Added { get; }

            public IList<U> Removed { get; }
        }
    }
}
