/*
 * Holds the styling, selection and offset state shared by chart series. Every change follows one
 * pattern: a setter compares the new value, stores it, and calls a virtual On...Changed handler.
 * The handler keeps dependent pens in step, raises the matching event and asks the parent canvas
 * to repaint. Subclasses supply geometry through Resize, ResetGPath and Paint, and read
 * needResetGraph to learn when cached paths are stale. The line pen and the mark pen each have an
 * inverted twin with flipped RGB bits, which is used for the selected range. Shift and panning
 * combine into transX and transY, which subclasses add to their samples.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using TwinCAT.Scope2.Charting.ChartingBase;

namespace TwinCAT.Scope2.Charting.ChartControlLib_GDI
{
    abstract class SeriesBase : ISeries, IDisposable
        {
        internal ChartCanvasBase Parent;
        /// <summary>
        /// Set by changes that alter geometry; the subclass rebuilds its paths on the next paint
        /// and clears the flag.
        /// </summary>
        internal bool needResetGraph;
        /// <summary>
        /// Data-unit offset added before scaling, equal to -shift + panning for its axis and
        /// recomputed by the shift and panning setters.
        /// </summary>
        protected float transX;
        protected float transY;
        #region private Field

        Pen pen;
        Pen penInvers;
        float lineWidth;
        Color color;
        bool antialias;
        DashStyle dashStyle;
        float xZero;
        float yZero;
        float xShift;
        float yShift;
        float xPanning;
        float yPanning;
        bool marks;
        float markSize=1;
        Color markColor;
        Pen markInvers;
        Brush markInversBrush;
        Pen markPen;
        bool visible=true;
        bool selectMode;
        Range<int> selectedRange = new Range<int>();

        protected bool disposed=false;


        #endregion

        #region Constructor

        /// <summary>
        /// Order matters here. PenInvers must exist before Pen is assigned, and MarkPen and
        /// MarkInvers must exist before MarkSize and MarkColor, because those handlers write to
        /// them. Parent is set afterwards, so Redraw calls made by these setters do nothing. Resize
        /// is virtual and runs the subclass override; C# has already run the subclass field
        /// initializers at this point, so its matrix exists.
        /// </summary>
        internal SeriesBase(ChartCanvasBase parent)
        {
            PenInvers = new Pen(Color.Red);
            Pen = Pens.Red;
            MarkPen = new Pen(Brushes.Red);
            MarkInvers = new Pen(Brushes.Red);
            MarkColor = Color.Red;
            MarkSize = 3f;
            this.Parent = parent;


            Resize(parent.CanvasRect);
        }
        #endregion

        #region Private Method

        /// <summary>
        /// All repaints go through the parent's Invalidate; this does nothing while Parent is null,
        /// as during construction.
        /// </summary>
        protected internal virtual void Redraw()
        {
            if (Parent != null)
                Parent.Invalidate();
        }

        internal Pen MarkPen
        {
            get { return markPen; }
            set
            {
                if (markPen != value)
                {
                    markPen = value;
                    OnMarkPenChanged();
                }
            }
        }

        /// <summary>
        /// Fill for marks inside the selected range; OnMarkColorChanged rebuilds it from the
        /// inverted mark colour.
        /// </summary>
        public Brush MarkInversBrush
        {
            get { return markInversBrush; }
            private set { markInversBrush = value; }
        }

        #endregion

        #region Events

        public event EventHandler PenChanged;

        #region internal Event

        internal event EventHandler MarkColorChanged;
        internal event EventHandler MarkSizeChanged;
        internal event EventHandler MarksChanged;
		internal event EventHandler MarkPenChanged;

        #endregion

        #region ISeries-Events
        public event EventHandler VisibleChanged;
        
        public event EventHandler ColorChanged;
        public event EventHandler LineWidthChanged;
        public event EventHandler DashstyleChanged;
        public event EventHandler AntialiasChanged;

        public event EventHandler SelectedRangeChanged;
	    #endregion

	    public event EventHandler SelectModeChanged;

	    #endregion

        #region Abstracts

        internal abstract void Paint(Graphics g);

        internal abstract void Resize(Rectangle rect);

        protected abstract void ResetGPath();

        public abstract void ClearValues();

        public abstract void AddValue(float xItem, float yItem);

        public abstract void AddValues(PointF[] points);

        public abstract void InsertValues(PointF[] points);

        public abstract void RemoveValues(int begin, int end);

        public abstract int HitPoint(Point point);
        #endregion

		#region Virtual Eventhandler
		/// <summary>
		/// Copies width, dash style and, for solid pens, colour from the new pen into the fields
		/// through their setters, which run their own handlers. A changed width or colour makes
		/// OnLineWidthChanged or OnColorChanged assign a fresh Pen, which re-enters this method.
		/// Afterwards pen can therefore be a different object from the one assigned.
		/// </summary>
		virtual protected void OnPenChanged()
		{
		    LineWidth = pen.Width;
            Dashstyle = pen.DashStyle;

            if (pen.Brush is SolidBrush)
		        Color = pen.Color;

		    if (PenChanged != null)
		    {
		        PenChanged(this, EventArgs.Empty);
		    }

            // Flat caps and a bevel join are set on pen and copied to penInvers, so both strokes
            // have the same shape.
            pen.SetLineCap(LineCap.Flat, LineCap.Flat, DashCap.Flat);
            pen.LineJoin = LineJoin.Bevel;


            // XOR with 0xffffff flips the red, green and blue bits and keeps alpha: opaque red
            // 0xFFFF0000 becomes 0xFF00FFFF, cyan.
            PenInvers.Color = Color.FromArgb(color.ToArgb() ^ 0xffffff);
            penInvers.Width = pen.Width;
            penInvers.SetLineCap(LineCap.Flat, LineCap.Flat, DashCap.Flat);
            penInvers.LineJoin = LineJoin.Bevel;


            Redraw();
		}





		/// <summary>
		/// Builds a new Pen from the stored colour and width, and assigning it runs OnPenChanged.
		/// The new pen has a solid dash style, which OnPenChanged copies back into Dashstyle.
		/// </summary>
		virtual protected void OnLineWidthChanged()
		{
            Pen =  new Pen(color, lineWidth);
		    if (LineWidthChanged != null)
		    {
		        LineWidthChanged(this, EventArgs.Empty);
		    }
		    Redraw();
		}

		virtual protected void OnColorChanged()
		{
            Pen =new Pen(color, lineWidth);
		    if (ColorChanged != null)
		    {
		        ColorChanged(this, EventArgs.Empty);
		    }
            Redraw();
		}

        virtual protected void OnAntialiasChanged()
        {
            if (AntialiasChanged != null)
            {
                AntialiasChanged(this, EventArgs.Empty);
            }
            Redraw();
        }

        /// <summary>
        /// Alters the existing pen in place instead of replacing it, so OnPenChanged does not run.
        /// </summary>
        virtual protected void OnDashstyleChanged()
        {
            Pen.DashStyle = dashStyle;
            if (DashstyleChanged != null)
            {
                DashstyleChanged(this, EventArgs.Empty);
            }
            Redraw();
        }

		#region internal Handler
        /// <summary>
        /// Mark squares are part of the cached paths, so toggling them flags the geometry as stale.
        /// This calls Parent.Invalidate directly, so Parent must already be set.
        /// </summary>
        virtual protected void OnMarksChanged()
        {
            if (MarksChanged != null)
            {
                MarksChanged(this, EventArgs.Empty);
            }
            needResetGraph = true;
            Parent.Invalidate();
        }

		/// <summary>
		/// Keeps both mark pens' widths equal to markSize; the subclass rebuilds the mark squares
		/// themselves.
		/// </summary>
		virtual protected void OnMarkSizeChanged()
		{
            MarkPen.Width = markSize;
            markInvers.Width = markSize;

		    if (MarkSizeChanged != null)
		    {
		        MarkSizeChanged(this, EventArgs.Empty);
		    }
		    Redraw();
		}
		/// <summary>
		/// Recolours the mark pen in place, then rebuilds the inverted mark pen and its solid brush
		/// from the XOR-inverted colour, the same inversion used for the line pen.
		/// </summary>
		virtual protected void OnMarkColorChanged()
		{
            markPen.Color = markColor;
            MarkInvers = new Pen(Color.FromArgb(markColor.ToArgb() ^ 0xffffff), lineWidth);
            markInversBrush = new SolidBrush(markInvers.Color);

		    if (MarkColorChanged != null)
		    {
		        MarkColorChanged(this, EventArgs.Empty);
		    }
            Redraw();
		}

        virtual protected void OnMarkPenChanged()
        {
            if (MarkPenChanged != null)
            {
                MarkPenChanged(this, EventArgs.Empty);
            }
            Redraw();
        }
		#endregion
	    #endregion

        #region Internal Property

        public float XZero
        {
            get { return xZero; }
            set { xZero = value; }
        }

        public float YZero
        {
            get { return yZero; }
            set { yZero = value; }
        }

        public float XShift
        {
            get { return xShift; }
            set
            {
                xShift = value;
                // Example: xShift 200 and xPanning 50 give transX −150, which moves every sample
                // 150 units toward lower X before scaling.
                transX = -xShift + xPanning;
                needResetGraph = true;
            }
        }

        public float YShift
        {
            get { return yShift; }
            set
            {
                // Unlike XShift, this does not set needResetGraph; the new transY reaches the
                // drawing at the next path rebuild.
                yShift = value;
                transY = -yShift + yPanning;
            }
        }

        /// <summary>
        /// Updates only transX and does not flag the paths, so the change shows at the next
        /// rebuild.
        /// </summary>
        internal float XPanning
        {
            get { return xPanning; }
            set
            {
                xPanning = value;
                transX = -xShift + xPanning;
            }
        }

        internal float YPanning
        {
            get { return yPanning; }
            set
            {
                yPanning = value;
                transY = -yShift + yPanning;
                // Rebuilds the paths at once instead of flagging them; no repaint is requested
                // here.
                ResetGPath();
            }
        }

        internal Pen PenInvers
        {
            get { return penInvers; }
            private set { penInvers = value; }
        }

        internal Pen MarkInvers
        {
            get { return markInvers;}
            private set { markInvers = value; }
        }
        /// <summary>
        /// OnSelectedRangeChanged switches this, and the event fires only when the value actually
        /// flips.
        /// </summary>
        internal bool SelectMode
        {
            get { return selectMode; }
            set
            {
                if (selectMode != value)
                {
                    selectMode = value;
                    OnSelectModeChanged();
                }
            }
        }

        public bool Marks
        {
            get { return marks; }
            set
            {
                if (marks != value)
                {
                    marks = value;
                    OnMarksChanged();
                }
            }
        }
        #endregion ---
        #region ISeries-Member
        public Pen Pen
        {
            get { return pen; }
            set
            {
                if (pen != value && value != null)
                {
                    pen = value;
                    OnPenChanged();
                }
            }
        }

        public float LineWidth
        {
            get { return lineWidth; }
            set
            {
                if (lineWidth != value)
                {
                    lineWidth = value;
                    OnLineWidthChanged();
                }
            }
        }

        public Color Color
        {
            get { return color; }
            set
            {
                if (color != value)
                {
                    color = value;
                    OnColorChanged();
                }
            }
        }

        public bool Antialias
        {
            get { return antialias; }
            set
            {
                if (antialias != value)
                {
                    antialias = value;
                    OnAntialiasChanged();
                }
            }
        }

        public DashStyle Dashstyle
        {
            get { return dashStyle; }
            set
            {
                // DashStyle.Custom is refused and the stored style is left as it was.
                if (dashStyle != value && value != DashStyle.Custom)
                {
                    dashStyle = value;
                    OnDashstyleChanged();
                }
            }
        }

        public float MarkSize
        {
            get { return markSize; }
            set
            {
                // Values below 1 are ignored without error; the field starts at 1 and changes only
                // here, so markSize stays at least 1.
                if (value < 1)
                    return;
                if (markSize != value)
                {
                    markSize = value;
                    OnMarkSizeChanged();
                }
            }
        }

        public Color MarkColor
        {
            get { return markColor; }
            set
            {
                if (markColor != value)
                {
                    markColor = value;
                    OnMarkColorChanged();
                }
            }
        }

        public bool Visible
        {
            get { return visible; }
            set
            {
                if (visible != value)
                {
                    visible = value;
                    OnVisibleChanged();
                }
            }
        }

		protected internal virtual void OnVisibleChanged()
		{
		    if (VisibleChanged != null)
		    {
		        VisibleChanged(this, EventArgs.Empty);
		    }
		    Redraw();
		}

		/// <summary>
		/// Only raises the event; the repaint comes from OnSelectedRangeChanged, which calls Redraw
		/// after setting SelectMode.
		/// </summary>
		protected internal virtual void OnSelectModeChanged()
		{
		    if (SelectModeChanged != null)
		    {
		        SelectModeChanged(this, EventArgs.Empty);
		    }
		}


	    public Range<int> SelectedRange
        {
            get { return selectedRange; }
            set
            {
                if (selectedRange != value)
                {
                    selectedRange = value;
                    OnSelectedRangeChanged();
                }
            }
        }

        /// <summary>
        /// Select mode turns on when both bounds are zero or greater and off when either is
        /// negative. Example: Min 2 and Max 5 select samples 2 to 5, while Min −1 turns selection
        /// drawing off and the range stays stored.
        /// </summary>
        protected internal virtual void OnSelectedRangeChanged()
        {
                SelectMode = selectedRange.Min >= 0 && selectedRange.Max >= 0 ;

            if (SelectedRangeChanged != null)
            {
                SelectedRangeChanged(this, EventArgs.Empty);
            }
            Redraw();
        }
	    #endregion

        #region IDisposable-member

        public bool Disposed
        {
            get { return disposed;}
        }

        #region Dispose, Finalizer

        /// <summary>
        /// Pens are disposed only on an explicit Dispose call; from the finalizer only the flag is
        /// set, because other managed objects may already be finalized.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!disposed)
            {
                // If disposing equals true, dispose all managed 
                // and unmanaged resources.
                if (disposing)
                {
                    // Dispose managed resources.
                    if (pen != null)
                        pen.Dispose();
                    if (markPen != null)
                        markPen.Dispose();
                    if (penInvers != null)
                        penInvers.Dispose();
                    if (markInvers != null)
                        markInvers.Dispose();
                }

                // Note disposing has been done.
                disposed = true;
            }
        }

        // Use C# destructor syntax for finalization code.
        ~SeriesBase()
        {
            // Simply call Dispose(false).
            Dispose(false);
        }

        /// <summary>
        /// Disposal has already run, so SuppressFinalize keeps the finalizer from running it again.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #endregion
    }
}
