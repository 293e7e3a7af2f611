/*
 * Base class for chart elements that are drawn inside a ChartControl and nest in a tree through a
 * sub-element collection. Property setters check that the value differs before calling an
 * On…Changed hook; the hooks raise events and pass changes along. Location, size and margin
 * changes recompute the client rectangle, and that triggers Resize, which runs the resize hooks
 * and invalidates the hosting control over the element's bounds. Adding, removing or clearing
 * sub-elements, and changes to preferred size, visibility or enabled state, mark the layout dirty,
 * call the abstract SetPreferredSize and ask the parent to lay out again. Paint clips to the
 * element's own bounds, draws the element, then paints the children.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TwinCAT.Scope2.Charting.ChartingBase
{
    public abstract class ChartElement : IDisposable
    {
        /// <summary>
        /// Set at the end of Dispose(bool) on both the Dispose and finalizer paths.
        /// </summary>
        protected bool disposed = false;
        /// <summary>
        /// True only while the public Dispose runs. Resize returns early and OnSubelementsCleared
        /// skips layout while it is set, because Dispose(true) clears the collection and so raises
        /// CollectionCleared.
        /// </summary>
        bool _disposing = false;

        const string ChartingCategory = "Charting";
        /// <summary>
        /// Counter shared by all instances and incremented once per construction, so numbers start
        /// at 1: the first element gets 1 and the default name "ChartElement (1)".
        /// </summary>
        static uint elementCount = 0;
        protected uint elementNumber;
        ChartElement parent;

        /// <summary>
        /// Host control whose Invalidate the Refresh methods call. It is taken from the parent when
        /// the parent changes and stays null while there is none, which makes Refresh do nothing.
        /// </summary>
        ChartControl parentControl;
        System.Drawing.Point location;
        System.Drawing.Size size;
        System.Drawing.Size minSize;
        System.Drawing.Size maxSize;
        System.Drawing.Size preferredSize;
        Padding margin;
        /// <summary>
        /// Location and size shrunk by the margin, recomputed by InternalResize.
        /// </summary>
        Rectangle clientRectangle;
        bool autoRefresh = true;

        ChartElementCollection<ChartElement> subElements;
        string name = null;
        bool visible = true;
        bool enabled = true;
        #region Events
        public event EventHandler PreferredSizeChanged;
        #endregion

        /// <summary>
        /// Subscribing to the collection's events makes every add, remove or clear on SubElements
        /// run the OnSubelement… hooks. minSize keeps its default empty value, and an empty maxSize
        /// means the Size setter does no clamping.
        /// </summary>
        internal ChartElement()
        {
            elementCount++;
            this.elementNumber = elementCount;

            this.parentControl = null;
            this.parent = null;
            this.autoRefresh = true;
            this.enabled = true;
            this.visible = true;
            this.margin = new Padding(3);
            this.maxSize = Size.Empty;
            this.name = String.Format("ChartElement ({0})", elementNumber);

            this.subElements = new ChartElementCollection<ChartElement>();
            this.subElements.CollectionCleared += new EventHandler<ChartCollectionEventArgs>(subElements_CollectionCleared);
            this.subElements.ElementAdded += new EventHandler<ChartCollectionEventArgs>(subElements_ElementAdded);
            this.subElements.ElementRemoved += new EventHandler<ChartCollectionEventArgs>(subElements_ElemnentRemoved);

        }
        /// <summary>
        /// Copies the parent's host control without adding this element to the parent's collection
        /// and without raising ParentChanged. parent must not be null, because it is dereferenced.
        /// </summary>
        internal ChartElement(ChartElement parent)
            : this()
        {
            this.parent = parent;
            this.parentControl = parent.ParentControl;
        }
        internal ChartElement(ChartControl parentControl)
            : this()
        {
            this.parentControl = parentControl;
        }
        #region IDisposable Members
        public bool Disposing
        {
            get { return _disposing; }
        }
        public bool Disposed
        {
            get { return disposed;}
        }
        /// <summary>
        /// With disposing true, each child is disposed first, then the collection is cleared and
        /// set to null, so SubElements returns null afterwards. The finalizer path only marks the
        /// object disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!(disposed))
            {
                if (disposing)
                {
                    if (subElements != null)
                    {
                        foreach (ChartElement element in subElements)
                        {
                            element.Dispose();
                        }
                        subElements.Clear();
                        subElements = null;
                    }
                }
            }
            disposed = true;
        }
        ~ChartElement()
        {
            Dispose(false);
        }
        /// <summary>
        /// _disposing is set around Dispose(true) so that the Clear inside it does not start a
        /// layout pass on an element being torn down.
        /// </summary>
        public void Dispose()
        {
            _disposing = true;
            Dispose(true);
            GC.SuppressFinalize(this);
            _disposing = false;
        }
        #endregion
        /// <summary>
        /// Assigned by OnSubelementAdded and OnSubelementRemoved. A real change runs
        /// OnParentChanged, which refreshes the host control for this element and its direct
        /// children.
        /// </summary>
        internal ChartElement Parent
        {
            get { return this.parent; }
            set
            {
                if (this.parent != value)
                {
                    this.parent = value;
                    this.OnParentChanged();
                }
            }
        }
        internal ChartControl ParentControl
        {
            get { return this.parentControl; }
        }
        #region Elements
        public Point Location
        {
            get
            {
                return this.location;
            }
            set
            {
                if (this.location != value)
                {
                    this.location = value;
                    OnLocationChanged();
                }
            }
        }
        [Category(ChartingCategory)]
        public Size Size
        {
            get
            {
                return this.size;
            }
            set
            {
                #region Check minSize is not smaller than size
                // Clamping applies only while the element is visible, so a hidden element keeps
                // any size it is given. Example: with min 50x20 and max 200x100, setting 300x10
                // stores 200x20.
                if (visible)
                {
                    if (!minSize.IsEmpty)
                    {
                        if (value.Height < minSize.Height) value.Height = minSize.Height;
                        if (value.Width < minSize.Width) value.Width = minSize.Width;
                    }
                    if (!maxSize.IsEmpty)
                    {
                        if (value.Height > maxSize.Height) value.Height = maxSize.Height;
                        if (value.Width > maxSize.Width) value.Width = maxSize.Width;
                    }
                }
                #endregion
                // The comparison comes after clamping, so a value that clamps to the current size
                // raises nothing.
                if (this.size != value)
                {
                    this.size = value;
                    OnSizeChanged();
                }

            }
        }

        [Category(ChartingCategory)]
        public Size MinSize
        {
            get
            {
                return minSize;
            }
            set
            {
                // The minimum is capped by the maximum in each dimension: with max 100x100,
                // setting min 150x40 stores 100x40. OnMinSizeChanged may then grow Size.
                if (!maxSize.IsEmpty)
                {
                    if (value.Height > maxSize.Height) value.Height = maxSize.Height;
                    if (value.Width > maxSize.Width) value.Width = maxSize.Width;
                }
                if (minSize != value)
                {
                    minSize = value;
                    OnMinSizeChanged();
                }
            }
        }
        [Category(ChartingCategory)]
        public Size MaxSize
        {
            get
            {
                return maxSize;
            }
            set
            {
                // The maximum is raised to at least the minimum in each dimension, the mirror of
                // the MinSize setter.
                if (!minSize.IsEmpty)
                {
                    if (value.Height < minSize.Height) value.Height = minSize.Height;
                    if (value.Width < minSize.Width) value.Width = minSize.Width;
                }
                if (maxSize != value)
                {
                    maxSize = value;
                    OnMaxSizeChanged();
                }
            }
        }
        [Category(ChartingCategory)]
        public Size PreferredSize
        {
            get
            {
                return preferredSize;
            }
            set
            {
                if (preferredSize != value)
                {
                    preferredSize = value;
                    OnPreferredSizeChanged();
                }
            }
        }

        [Category(ChartingCategory)]
        public Padding Margin
        {
            get
            {
                return margin;
            }
            set
            {
                if (margin != value)
                {
                    margin = value;
                    OnMarginChanged();
                }
            }
        }

        [Category(ChartingCategory)]
        internal Rectangle ClientRectangle
        {
            get
            {
                return clientRectangle;
            }
            private set
            {
                if (this.clientRectangle != value)
                {
                    this.clientRectangle = value;
                    OnClientRectangleChanged();
                }
            }
        }
        internal bool IsTopLevel
        {
            get { return parent == null; }
        }
        [Category(ChartingCategory)]
        internal bool AutoRefresh
        {
            get
            {
                return autoRefresh;
            }
            // The value is pushed to every sub-element, even when this element's own value is
            // unchanged, and each child recurses into its own children.
            set
            {
                if (autoRefresh != value)
                {
                    autoRefresh = value;
                    OnAutoRefreshChanged();
                }
                foreach(ChartElement element in subElements)
                {
                    element.AutoRefresh = value;
                }
            }
        }

        internal ChartElementCollection<ChartElement> SubElements
        {
            get { return this.subElements; }
        }
        public string Name
        {
            get { return name; }
            set
            {
                if (name != value)
                {
                    this.name = value;
                    OnNameChanged();
                }
            }
        }
        protected internal virtual void OnNameChanged()
        {
            if (this.NameChanged != null)
            {
                this.NameChanged(this, EventArgs.Empty);
            }
        }

        [Category(ChartingCategory)]
        public bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                if (visible != value)
                {
                    this.visible = value;
                    this.OnVisibleChanged();
                }
            }
        }

        [Category(ChartingCategory)]
        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                if (enabled != value)
                {
                    this.enabled = value;
                    this.OnEnabledChanged();
                }
            }
        }

        /// <summary>
        /// Set to true by the layout hooks before they call SetPreferredSize. Resize clears it, so
        /// a hook's final check skips a second Resize when one already ran during SetPreferredSize,
        /// the parent relayout or the event handlers.
        /// </summary>
        bool layoutChanged = false;
        internal bool LayoutChanged
        {
            get { return layoutChanged; }
            set { layoutChanged = value; }
        }
        #endregion
        #region Events
        public event EventHandler NameChanged;

        public event EventHandler ParentChanged;
        public event EventHandler ClientRectangleChanged;
        public event EventHandler AutoRefreshChanged;
        public event EventHandler<ChartElementEventArgs> SubElementRemoved;
        public event EventHandler<ChartElementEventArgs> SubelementAdded;
        public event EventHandler SubElementsCleared;
        public event EventHandler<PaintEventArgs> Painting;
        public event EventHandler<PaintEventArgs> Painted;
        public event EventHandler Resizing;
        public event EventHandler Resized;
        public event EventHandler VisibleChangedEvent;
        public event EventHandler EnabledChanged;
        public event EventHandler MinSizeChanged;
        public event EventHandler LocationChanged;
        public event EventHandler SizeChanged;
        public event EventHandler MaxSizeChanged;
        public event EventHandler MarginChanged;
        #endregion
        #region On ElementChanged
        /// <summary>
        /// The event fires before parentControl is updated. The new control is copied to direct
        /// children only, not to deeper levels.
        /// </summary>
        protected virtual void OnParentChanged()
        {
            if (this.ParentChanged != null) this.ParentChanged(this, EventArgs.Empty);
            parentControl = parent == null ? null : parent.parentControl;
            foreach (ChartElement element in this.SubElements)
            {
                element.parentControl = parentControl;
            }
        }
        /// <summary>
        /// Every client rectangle change ends in Resize, so a location, size or margin change also
        /// invalidates the host control.
        /// </summary>
        protected virtual void OnClientRectangleChanged()
        {
            if (this.ClientRectangleChanged != null) this.ClientRectangleChanged(this, EventArgs.Empty);
            this.Resize();
        }
        protected virtual void OnAutoRefreshChanged()
        {
            if (this.AutoRefreshChanged != null) this.AutoRefreshChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Detaching the removed item runs its OnParentChanged, which sets its host control to null
        /// so it no longer invalidates this chart.
        /// </summary>
        protected virtual void OnSubelementRemoved(ChartCollectionEventArgs e)
        {
            if(e.Item != null)
            {
                e.Item.Parent = null;
            }
            this.layoutChanged = true;
            this.SetPreferredSize();

            if (SubElementRemoved != null)
            {
                SubElementRemoved(this, new ChartElementEventArgs(e.Item));
            }

            if (layoutChanged) Resize();
        }

        private void subElements_ElemnentRemoved(object sender, ChartCollectionEventArgs e)
        {
            OnSubelementRemoved(e);
        }

        /// <summary>
        /// Setting Parent to this gives the child this element's host control before the preferred
        /// size is recomputed.
        /// </summary>
        protected virtual void OnSubelementAdded(ChartElement chartElement)
        {
            chartElement.Parent = this;
            this.layoutChanged = true;
            this.SetPreferredSize();
            if (SubelementAdded != null)
            {
                this.SubelementAdded(this, new ChartElementEventArgs(chartElement));
            }
            if (layoutChanged) Resize();
        }

        private void subElements_ElementAdded(object sender, ChartCollectionEventArgs e)
        {
            OnSubelementAdded(e.Item);
        }
        /// <summary>
        /// While the element is being disposed, only the flag and the event run, so no layout
        /// happens on an object that is being torn down.
        /// </summary>
        protected virtual void OnSubelementsCleared(ChartElement[] elementRange)
        {
            this.layoutChanged = true;
            if(!_disposing) SetPreferredSize();
            if (SubElementsCleared != null) SubElementsCleared(this, EventArgs.Empty);
            if (layoutChanged & !_disposing) Resize();
        }

        private void subElements_CollectionCleared(object sender, ChartCollectionEventArgs e)
        {
            OnSubelementsCleared(e.ItemRange);
        }
        protected virtual void OnPainting(PaintEventArgs e)
        {
            if (Painting != null) Painting(this, e);
        }
        protected virtual void OnPaint(PaintEventArgs e)
        {

        }
        /// <summary>
        /// Children are painted after the Painted event and after the clip is reset, so they draw
        /// over this element and each applies its own clip.
        /// </summary>
        protected virtual void OnPainted(PaintEventArgs e)
        {
            if (Painted != null) Painted(this, e);
            foreach (ChartElement subEl in this.subElements)
            {
                subEl.Paint(e);
            }
        }

        protected virtual void OnResizing()
        {
            if (Resizing != null) Resizing(this, EventArgs.Empty);
        }
        protected virtual void OnResize()
        {

        }
        protected virtual void OnResized()
        {
            if (Resized != null) Resized(this, EventArgs.Empty);
        }
        protected abstract void SetPreferredSize();
        /// <summary>
        /// The parent is asked to lay out again so its preferred size and resize reflect this
        /// change, before this element resizes itself.
        /// </summary>
        protected virtual void OnVisibleChanged()
        {
            this.layoutChanged = true;
            SetPreferredSize();
            if (parent != null)
            {
                parent.ReLayout();
            }
            if (VisibleChangedEvent != null) VisibleChangedEvent(this, EventArgs.Empty);
            if (layoutChanged) Resize();
        }
        protected virtual void OnEnabledChanged()
        {
            this.layoutChanged = true;
            SetPreferredSize();
            if (parent != null)
            {
                parent.ReLayout();
            }
            if (EnabledChanged != null) EnabledChanged(this, EventArgs.Empty);
            if (layoutChanged) Resize();
        }

        protected virtual void OnMinSizeChanged()
        {
            if (this.MinSizeChanged != null) this.MinSizeChanged(this, EventArgs.Empty);
            // If either dimension is below the minimum, the whole minimum is assigned. Example:
            // size 300x10 with min 50x20 becomes 50x20, so the width shrinks as well.
            if (!minSize.IsEmpty)
            {
                if (this.size.Height < this.minSize.Height |
                    this.size.Width < this.minSize.Width) this.Size = this.minSize;
            }
        }

        protected virtual void OnLocationChanged()
        {
            if (this.LocationChanged != null) this.LocationChanged(this, EventArgs.Empty);
            this.InternalResize();
        }
        protected virtual void OnSizeChanged()
        {
            if (this.SizeChanged != null) this.SizeChanged(this, EventArgs.Empty);
            this.InternalResize();

        }
        protected virtual void OnMaxSizeChanged()
        {
            if (this.MaxSizeChanged != null) this.MaxSizeChanged(this, EventArgs.Empty);
            // Unlike OnMinSizeChanged, this clamps each dimension separately: size 300x50 with max
            // 200x100 becomes 200x50.
            if (!maxSize.IsEmpty)
            {
                if (this.size.Height > this.maxSize.Height ||
                    this.size.Width > this.maxSize.Width) this.Size = new Size(Math.Min(this.size.Width, this.maxSize.Width), Math.Min(this.size.Height, this.maxSize.Height));
            }
        }
        /// <summary>
        /// The preferred size is recomputed first, then the client rectangle is rebuilt from the
        /// new margin.
        /// </summary>
        protected virtual void OnMarginChanged()
        {
            this.SetPreferredSize();
            if (this.MarginChanged != null) this.MarginChanged(this, EventArgs.Empty);
            this.InternalResize();
        }
        #endregion

        protected virtual void ReLayout()
        {
            this.layoutChanged = true;
            this.SetPreferredSize();

            if (layoutChanged) Resize();
        }
        /// <summary>
        /// The parent lays out again first, then the event fires, then this element resizes if
        /// nothing has cleared layoutChanged in the meantime.
        /// </summary>
        protected internal virtual void OnPreferredSizeChanged()
        {
            this.layoutChanged = true;
            if (parent != null)
            {
                parent.ReLayout();
            }
            if (this.PreferredSizeChanged != null) this.PreferredSizeChanged(this, EventArgs.Empty);
            if (layoutChanged) Resize();
        }
        /// <summary>
        /// Example: location (10,20), size 100x50, margin 3 on all sides gives client rectangle
        /// (13,23,94,44). The width or height turns negative when the margins are larger than the
        /// size.
        /// </summary>
        private void InternalResize()
        {
            int left = location.X + Margin.Left;
            int top = location.Y + Margin.Top;
            int width = size.Width - margin.Left - margin.Right;
            int height = size.Height - margin.Top - margin.Bottom;
            this.ClientRectangle = new Rectangle(left, top, width, height);
        }
        /// <summary>
        /// A disabled or hidden element paints nothing, not even its children, and raises no
        /// events. An empty clip rectangle means the whole surface is repainted. The intersection
        /// test uses the client rectangle, but the clip covers the outer bounds including the
        /// margin.
        /// </summary>
        public void Paint(PaintEventArgs e)
        {
            if (this.enabled && this.visible)
            {
                this.OnPainting(e);
                if (e.ClipRectangle.IsEmpty ||
                    e.ClipRectangle.IntersectsWith(this.clientRectangle))
                {
                    e.Graphics.Clip = new Region(new Rectangle(this.location,this.size));
                    this.OnPaint(e);
                    e.Graphics.ResetClip();

                }
                this.OnPainted(e);
            }

        }
        #region Resizing
        /// <summary>
        /// While disabled, the resize hooks are skipped and layoutChanged stays set, but the outer
        /// bounds are still invalidated.
        /// </summary>
        internal void Resize()
        {
            if (this.Disposing) return;
            if (enabled)
            {
                this.OnResizing();
                this.OnResize();
                this.LayoutChanged = false;
                this.OnResized();
            }
            Refresh(new Rectangle(this.location, this.size));
        }

        internal void Refresh()
        {
            if (parentControl != null)
                parentControl.Invalidate();
        }

        internal void Refresh(Rectangle rect)
        {
            if (parentControl != null)
                parentControl.Invalidate(rect);
        }
        #endregion

        /// <summary>
        /// Falls back to the default type name when the name is null or empty.
        /// </summary>
        public override string ToString()
        {
            if (String.IsNullOrEmpty(name))
                return base.ToString();
            return name;
        }
    }
}
