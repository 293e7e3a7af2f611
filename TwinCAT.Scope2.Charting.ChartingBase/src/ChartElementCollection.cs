using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

namespace TwinCAT.Scope2.Charting.ChartingBase
{   
    /// <summary>
    /// Collection eventargs (adding/removing chart element)
    /// </summary>
    public class ChartCollectionEventArgs : System.EventArgs
    {
        /// <summary>
        /// Item is set only for a single element. For a cleared range it stays null and ItemRange
        /// holds the elements.
        /// </summary>
        private ChartElement item;
        private ChartElement[] itemRange;
        public ChartElement Item
        {
            get
            {
                return this.item;
            }
        }
        public ChartElement[] ItemRange
        {
            get
            {
                return this.itemRange;
            }
        }
        internal ChartCollectionEventArgs(ChartElement item)
        {

            this.item = item;
            // The single element is also wrapped in a one-element array, so ItemRange is never
            // null whichever constructor was used.
            this.itemRange = new ChartElement[] { item };
        }
        internal ChartCollectionEventArgs(ChartElement[] itemRange)
        {

            // Item stays null here, and the array reference is stored as given.
            this.itemRange = itemRange;
        }
    }

    /// <summary>
    /// Collection of chart elements e. g. signals or peak widgets
    /// </summary>
    /// <typeparam name="T">chart element type (must be derived from ChartElement which provides Dispose method)</typeparam>
    public class ChartElementCollection<T> : ICollection<T>, IEnumerable<T> where T : ChartElement
    {

        /// <summary>
        /// Implementing collecion with generic list
        /// </summary>
        private List<T> chartElemnents;

        /// <summary>
        /// event fires when we adding a chart element into collection
        /// </summary>
        public event EventHandler<ChartCollectionEventArgs> ElementAdded;

        /// <summary>
        /// event fires when we clear a chart collection (e. g. recorder stops with TimeBeforeTrigger and deleted chart elements)
        /// </summary>
        public event EventHandler<ChartCollectionEventArgs> CollectionCleared;

        /// <summary>
        /// event fires when we remove a chart element into collection
        /// </summary>
        public event EventHandler<ChartCollectionEventArgs> ElementRemoved;

        /// <summary>
        /// internal constructor to prevent from external construction
        /// </summary>
        internal ChartElementCollection()
        {
            // The constructor is internal, so only this assembly can create these collections.
            this.chartElemnents = new List<T>();
        }

        /// <summary>
        /// Protected method for adding a chart element into collection and rasieing event
        /// </summary>
        /// <param name="element"></param>
        protected virtual void OnElementAdded(T element)
        {
            // The element is in the list before listeners run, so handlers already see it in Count
            // and in the enumeration. Null and duplicates are not rejected. If a handler throws,
            // the element stays added.
            this.chartElemnents.Add(element);
            if (this.ElementAdded != null)
            {
                this.ElementAdded(this, new ChartCollectionEventArgs(element));
            }
        }

        /// <summary>
        /// Protected method for adding a chart element at index into collection and rasieing event
        /// </summary>
        /// <param name="index"></param>
        /// <param name="element"></param>
        protected virtual void OnElementInsert(int index, T element)
        {
            // Only indexes from 0 to Count are accepted, and any other index throws before
            // ElementAdded is raised. Inserts raise the same event as appends, so listeners do not
            // learn the position.
            this.chartElemnents.Insert(index, element);
            if (this.ElementAdded != null)
            {
                this.ElementAdded(this, new ChartCollectionEventArgs(element));
            }
        }

        /// <summary>
        /// private method for clearing a chart elements and rasieing an event
        /// </summary>
        private void OnCollectionCleared()
        {
            // The snapshot is taken before clearing, so listeners receive the dropped elements
            // while the collection already reads empty.
            ChartElement[] clearedChartElements = this.chartElemnents.ToArray();
            this.chartElemnents.Clear();
            if (this.CollectionCleared != null)
            {
                this.CollectionCleared(this, new ChartCollectionEventArgs(clearedChartElements));
            }
            // Elements are disposed only after the CollectionCleared listeners have run, so
            // handlers can still use them. If a handler throws, none of them are disposed.
            foreach (ChartElement chartElement in clearedChartElements)
            {
                chartElement.Dispose();
            }
        }

        /// <summary>
        /// Protected method for removing a chart element from collection and rasieing event
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected virtual bool OnElementRemoved(T item)
        {
            // This check makes ElementRemoved fire only for an element that was actually present.
            // If an element was added twice, only its first occurrence is removed.
            if (!this.chartElemnents.Contains(item)) return false;

            // Unlike Clear, removal does not dispose the element.
            this.chartElemnents.Remove(item);
            if (this.ElementRemoved != null)
            {
                this.ElementRemoved(this, new ChartCollectionEventArgs(item));
            }

            return true;
        }

        #region ICollection<T> Members

        public void Add(T item)
        {
            this.OnElementAdded(item);
        }

        /// <summary>
        /// Insert is not part of ICollection&lt;T&gt;. It goes through the virtual OnElementInsert,
        /// which derived classes may override.
        /// </summary>
        public void Insert(int index, T item)
        {
            this.OnElementInsert(index, item);
        }
        
        /// <summary>
        /// Every element dropped here is disposed, so elements must not be used after Clear
        /// returns.
        /// </summary>
        public void Clear()
        {
            this.OnCollectionCleared();
        }

        public bool Contains(T item)
        {
            return this.chartElemnents.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            this.chartElemnents.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return this.chartElemnents.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(T item)
        {
            return OnElementRemoved(item);
        }

        #endregion

        #region IEnumerable<T> Members

        public IEnumerator<T> GetEnumerator()
        {
            // The list enumerator throws if the collection changes during enumeration, including
            // changes made by an event handler.
            return this.chartElemnents.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.chartElemnents.GetEnumerator();
        }

        #endregion

        public T this[int index]
        {
            get
            {
                // There is no setter, so every change goes through Add, Insert, Remove or Clear
                // and raises an event.
                return this.chartElemnents[index];
            }
        }
    }

    #region events

    /// <summary>
    /// EventArgs that an event has happened in cursor collection
    /// </summary>
    public class CursorCollectoinEventArgs : EventArgs
    {
        /// <summary>
        /// cursor item (added or removed)
        /// </summary>
        Cursor item;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="item"></param>
        public CursorCollectoinEventArgs( Cursor item )
        {
            this.item = item;
        }

        /// <summary>
        /// Cursor-item property
        /// </summary>
        public Cursor Item
        {
            get { return item; }
        }
    }

    /// <summary>
    /// EventArgs that a multi items event has happened in cursor collection
    /// </summary>
    public class CursorCollectoinMultiEventArgs : EventArgs
    {
        /// <summary>
        /// multiple cursor items (cleared)
        /// </summary>
        Cursor[] items;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="items"></param>
        public CursorCollectoinMultiEventArgs(Cursor[] items)
        {
            this.items = items;
        }

        /// <summary>
        /// Cursor-items property
        /// </summary>
        public Cursor[] Items
        {
            get { return items; }
        }
    }
    #endregion

    /// <summary>
    /// Cursor collection which inherits from ICollection
    /// Cursor collection object host cursor objects which are constructed in ChartCanvasBase object
    /// You can not create a cursor collection by yourself
    /// </summary>
    public class CursorCollection : ICollection<Cursor>, IEnumerable<Cursor>, System.IDisposable
    {
        /// <summary>
        /// internal cursor collection on generic list basis
        /// </summary>
        private List<Cursor> cursors;

        /// <summary>
        /// Cursor added event into cursor collection
        /// </summary>
        public event EventHandler<CursorCollectoinEventArgs> CursorAdded;

        /// <summary>
        /// Cursor removed event from cursor collection
        /// </summary>
        public event EventHandler<CursorCollectoinEventArgs> CursorRemoved;

        /// <summary>
        /// Cursor collection cleared event occur clearing cursor collection
        /// </summary>
        public event EventHandler<CursorCollectoinMultiEventArgs> CursorCollectionCleared;

        /// <summary>
        /// flag for marking disposed
        /// </summary>        
        protected bool disposed = false;

        /// <summary>
        /// Constructing the cursor collection object
        /// </summary>
        internal CursorCollection()
        {
            cursors = new List<Cursor>();
        }

        /// <summary>
        /// public common disposed marker
        /// </summary>
        public bool Disposed
        {
            get
            {
                return disposed;
            }
        }

        /// <summary>
        /// internal common dispose
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes a repeated Dispose call release nothing a second time.
            if (!disposed)
            {
                // Release managed resources
                if (disposing)
                {
                    // Cursors are touched only when disposing is true. The finalizer path leaves
                    // them alone, because they may already have been finalized.
                    if (cursors != null)
                    {
                        foreach (var cursor in cursors)
                        {
                            cursor.Dispose();
                        }
                        cursors.Clear();
                        // After disposal the list is null, so Add, Count and the other members
                        // must not be used on a disposed collection.
                        cursors = null;
                    }
                }
            }

            // The flag is set on both paths, so a finalizer run also marks the collection
            // disposed.
            disposed = true;
        }

        /// <summary>
        /// destructor
        /// </summary>
        ~CursorCollection()
        {
            Dispose(false);
        }

        /// <summary>
        /// public IDisposable interface 
        /// </summary>
        public void Dispose()
        {
            // Dispose of managed resources.
            Dispose(true);

            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        #region ICollection<Cursor> Members

        /// <summary>
        /// Add a cursor into cursor collection
        /// </summary>
        /// <param name="item"></param>
        public void Add(Cursor item)
        {
            // The cursor is in the list before CursorAdded fires. Duplicates are not rejected.
            this.cursors.Add(item);
            if (this.CursorAdded != null)
            {
                this.CursorAdded(
                    this, 
                    new CursorCollectoinEventArgs(item)
                    );
            }
        }

        /// <summary>
        /// Clear the complete cursor collection
        /// </summary>
        public void Clear()
        {
            // Listeners run before the list is emptied, so they still see the cursors in the
            // collection. They receive a separate array copy. Unlike ChartElementCollection.Clear,
            // the cursors are not disposed here.
            if (this.CursorCollectionCleared != null)
            {
                this.CursorCollectionCleared(this, new CursorCollectoinMultiEventArgs( this.cursors.ToArray() ) );
            }
            this.cursors.Clear();
        }

        /// <summary>
        /// Check if cursor exists in cursor collection
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Contains(Cursor item)
        {
            return this.cursors.Contains(item);
        }

        /// <summary>
        /// Copt cursor collection into another array
        /// </summary>
        /// <param name="array"></param>
        /// <param name="arrayIndex"></param>
        public void CopyTo(Cursor[] array, int arrayIndex)
        {
            this.cursors.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// count of cursor collection
        /// </summary>
        public int Count
        {
            get { return this.cursors.Count; }
        }

        /// <summary>
        /// is readonly flag from cursor collection
        /// if false elements can be manipulated on cursor collection else not
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// remove cursor from collection
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Remove(Cursor item)
        {
            bool retVal = this.cursors.Remove(item);
            // CursorRemoved fires only if the cursor was present. With duplicates, only the first
            // occurrence is removed.
            if (retVal && this.CursorRemoved != null)
            {
                this.CursorRemoved(this, new CursorCollectoinEventArgs(item));
            }
            return retVal;
        }

        #endregion

        #region IEnumerable<Cursor> Members

        /// <summary>
        /// generic enumerator of cursors
        /// </summary>
        /// <returns></returns>
        public IEnumerator<Cursor> GetEnumerator()
        {
            return this.cursors.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// common enumerator of cursors implemented from IEmumerable
        /// </summary>
        /// <returns></returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.cursors.GetEnumerator();
        }

        #endregion

        /// <summary>
        /// public access method for cursors by indexer [0..count-1]
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public Cursor this[int index]
        {
            get
            {
                // The index must be between 0 and Count-1. There is no setter, so changes go
                // through Add, Remove and Clear.
                return this.cursors[index];
            }
        }
    }
}
