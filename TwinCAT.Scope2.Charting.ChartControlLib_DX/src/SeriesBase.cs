using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using TwinCAT.Scope2.Charting.ChartingBase;
using System.Drawing.Drawing2D;


namespace TwinCAT.Scope2.Charting.ChartControlLib_DX
{
    /// <summary>
    /// Base class for all graphable XY-Coordinate objects.
    /// </summary>
    /// <remarks>
    /// Creates GraphPoints list of Vectors.
    /// </remarks>
    abstract class SeriesBase : ISeries, IDisposable
    {
        #region private variables
            // main Objects for graphic Output
        protected VertexBuffer MarkerPoints = null;
        protected Material markerMaterial;
        protected Material markerInversMaterial;
        protected Line graph = null;
        /// <summary>
        /// Points are stored with z always 0.
        /// </summary>
        protected List<Vector3> graphPoints;

            //parent refactored into base class
        protected DxChartCanvas parentControl;

            // transformation matrix's
        protected Microsoft.DirectX.Matrix Scale;

        protected float transX;
        protected float transY;
        private float xZero = 0f;
        private float yZero = 0f;
        private float xShift = 0f;
        private float yShift = 0f;
        private float xPanning = 0f;
        private float yPanning = 0f;

        private Pen pen;
        private float markSize = 1f;

        #endregion //private variables

        /// <summary>
        /// Draws the series.
        /// </summary>
        internal abstract void Render();

        /// <summary>
        /// Adapts the series to a new drawing rectangle.
        /// </summary>
        /// <param name="rect">new drawing rectangle</param>
        internal abstract void Resize(Rectangle rect);

        /// <summary>
        /// Returns the index of the point hit at the given position.
        /// </summary>
        /// <param name="point">position to test</param>
        public abstract int HitPoint(Point point);

        /// <summary>
        /// The order matters: parentControl must be set first because every change handler calls
        /// parentControl.Invalidate, and the pen, width and antialias values must be set before
        /// InitGraph so the new Line takes them over.
        /// </summary>
        internal SeriesBase(DxChartCanvas parentControl)
            : base()
        {
            this.parentControl = parentControl;
            // Setting Pen cascades into LineWidth, Color and Dashstyle, whose handlers assign a
            // new Pen again; the chain ends because each setter returns early when its value is
            // unchanged.
            Pen = Pens.Red;
            MarkColor = Color.Red;
            // Writes the field directly, so no event is raised and the not yet created Line is not
            // touched.
            antialias = true;
            // Resize is abstract and runs here from the base constructor, before any derived
            // constructor body and before graphPoints exists, so overrides must not depend on
            // those.
            Resize(parentControl.CanvasRect);
            graphPoints = new List<Vector3>();
            InitGraph();
            InitMarker(1);
        }

        /// <summary>
   		/// initializes internal DX-line object
   		/// </summary>
        private void InitGraph()
        {
            if (parentControl.Device == null) return;
            // Controller settings
            graph = new Line(parentControl.Device);
            graph.Width = lineWidth;
            graph.Antialias = antialias;
            graph.GlLines = false; // Semisolid Lines
        }

        protected void InitMarker(int size)
        {
            if (parentControl.Device == null || parentControl.Device.Disposed) return;

            // Pool.Managed makes Direct3D keep a system-memory copy, so the buffer survives a
            // device reset, unlike the Line that Reset rebuilds.
            MarkerPoints = new VertexBuffer(typeof(Microsoft.DirectX.Direct3D.CustomVertex.PositionOnly), size, parentControl.Device, Usage.None, Microsoft.DirectX.Direct3D.VertexFormats.Position, Pool.Managed);
        }

        /// <summary>
        /// Reinitializesobject
        /// </summary>
        /// <remarks>
        ///  - is used if Device is reseted
        /// </remarks>
        protected internal virtual void Reset()
        {
            // Rebuilds the Line with the current width and antialias settings; if the device is
            // null, graph stays null and the change handlers skip it.
            InitGraph();
            // A series made while the canvas had no device gets its marker buffer here.
            if (MarkerPoints == null)
            {
                InitMarker(graphPoints.Count + 1);
                if (marks) ResetVBValues();
            }
        }

        protected void CheckVBSize( int length)
        {
            // Capacity in vertices is the buffer size in bytes divided by the vertex stride. The
            // buffer only ever grows here, never shrinks. This assumes MarkerPoints was created,
            // which InitMarker skips when there is no device.
            if (MarkerPoints.SizeInBytes / Microsoft.DirectX.Direct3D.CustomVertex.PositionOnly.StrideSize < length)
            {
                MarkerPoints.Dispose();
                // Grows with 20 % headroom to avoid a reallocation on every added point, e.g. a
                // need for 100 vertices allocates 120. The old buffer is disposed first, so its
                // contents are gone and the caller must write the vertices again.
                InitMarker((int)(length * 1.2f));

            }
        }

        /// <summary>
        /// Deletes coordinates in Memberpoint collection.
        /// </summary>
        public void ClearValues()
        {
            graphPoints.Clear();
            // Ensures a buffer of at least one vertex; the existing larger buffer is kept.
            CheckVBSize(1);
            parentControl.Invalidate();
        }

        /// <summary>
        /// Adds a coordinate to the Memberpoint collection.
        /// </summary>
        /// <param name="xItem">x-value of point</param>
        /// <param name="yItem">y-value of point</param>
        public virtual void AddValue(float xItem, float yItem)
        {
            graphPoints.Add(new Vector3(xItem, yItem,0));
            // Marker vertices are only kept up to date while marks are shown; turning marks on
            // refills the buffer from graphPoints.
            if (Marks)
            {
                VertexBuffer previous = MarkerPoints;
                CheckVBSize(graphPoints.Count);
                if (MarkerPoints != previous)
                    ResetVBValues();
                else
                    AddVBPoint(xItem, yItem);
            }
            parentControl.Invalidate();
        }

        protected void AddVBPoint(float xItem, float yItem)
        {
            Microsoft.DirectX.Direct3D.CustomVertex.PositionOnly[] verts = (Microsoft.DirectX.Direct3D.CustomVertex.PositionOnly[])MarkerPoints.Lock(0, LockFlags.None);

            // Writes the slot of the newest point, so the point must already be in graphPoints and
            // the buffer sized for graphPoints.Count.
            verts[graphPoints.Count-1] = new Microsoft.DirectX.Direct3D.CustomVertex.PositionOnly(xItem, yItem, 0);


            MarkerPoints.Unlock();
        }

        protected virtual void ResetVBValues()
        {
            Microsoft.DirectX.Direct3D.CustomVertex.PositionOnly[] verts = (Microsoft.DirectX.Direct3D.CustomVertex.PositionOnly[])MarkerPoints.Lock(0, LockFlags.None);

            for (int i=0; i < graphPoints.Count; i++)
            {
                // Vertex i mirrors graphPoints[i]; the buffer must already hold at least
                // graphPoints.Count vertices.
                verts[i] = new Microsoft.DirectX.Direct3D.CustomVertex.PositionOnly(graphPoints[i]);
            }

            MarkerPoints.Unlock();
        }

        /// <summary>
        /// Adds a collection of points and triggers a redraw.
        /// </summary>
        /// <param name="points"></param>
        public virtual void AddValues(PointF[] points)
        {
            foreach (PointF pointF in points)
                graphPoints.Add(new Vector3(pointF.X, pointF.Y, 0));

            if (Marks)
            {
                CheckVBSize(graphPoints.Count);
                ResetVBValues();
            }
            parentControl.Invalidate();
        }

        public virtual void InsertValues( PointF[] points)
        {
            // Inserting at index 0 from the last element backwards keeps the given order: [a, b]
            // in front of [c] gives [a, b, c].
            for (int i = (points.Length-1); i >=0; i--)
                graphPoints.Insert(0, new Vector3(points[i].X, points[i].Y, 0f));

            if (Marks)
            {
                CheckVBSize(points.Length + graphPoints.Count);
                ResetVBValues();
            }
            parentControl.Invalidate();
        }

        public virtual void RemoveValues(int begin, int end)
        {
            // begin and end are counts, not indices: begin points are removed from the front and
            // end points from the back. RemoveRange throws if either is negative or together they
            // exceed the point count.
            graphPoints.RemoveRange(0, begin);
            graphPoints.RemoveRange(graphPoints.Count - end, end);
            if (Marks)
                ResetVBValues();
        }

        #region XShift, YShift, TransX, TransY
        public float XZero
        {
            get { return xZero; }
            set
            {
                xZero = value;
            }
        }

        public float YZero
        {
            get { return yZero; }
            set
            {
                yZero = value;
            }
        }

        /// <summary>
        /// Gets or sets the paint shift of the series in x-direction.
        /// </summary>
        public float XShift
        {
            get { return xShift; }
            set
            {
                xShift = value;
                transX = -xShift + xPanning;
            }
        }

        /// <summary>
        /// Gets or sets the paint shift of the member in y-direction.
        /// </summary>
        public float YShift
        {
            get { return yShift; }
            set
            {
                yShift = value;
                transY = -yShift + yPanning;
            }
        }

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
            }
        }

          #endregion

          #region Layout-Properties

        /// <summary>
        /// Gets or sets the pen of the series.
        /// </summary>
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

        public event EventHandler PenChanged;

        /// <summary>
        /// Evaluates if PenChanged Event is subscribed to and triggers it
        /// </summary>
        protected virtual void OnPenChanged()
        {
            // Copies the pen's width, colour and dash style into the series properties, which keep
            // the Line and the other settings in step.
            Pen newPen = Pen;
            LineWidth = newPen.Width;
            Color = newPen.Color;
            Dashstyle = newPen.DashStyle;
            if (PenChanged != null) PenChanged(this, new EventArgs());
            parentControl.Invalidate();
        }

        private Color color;

        /// <summary>
        /// Gets or sets the color of the series.
        /// </summary>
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

        public event EventHandler ColorChanged;

        protected virtual void OnColorChanged()
        {
            Pen = new Pen(color, lineWidth);
            // XOR with 0xffffff flips the RGB bits and keeps alpha, e.g. red 0xFFFF0000 becomes
            // cyan 0xFF00FFFF.
            colorInvers = Color.FromArgb(color.ToArgb() ^ 0xffffff);
            if (ColorChanged != null) ColorChanged(this, new EventArgs());
            parentControl.Invalidate();
        }

        private Color colorInvers;

        internal Color ColorInvers
        {
            get { return colorInvers; }
            set { colorInvers = value; }
        }

        private float lineWidth;

        /// <summary>
        /// Gets or sets the line width of the series.
        /// </summary>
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

        public event EventHandler LineWidthChanged;

        protected virtual void OnLineWidthChanged()
        {
            if (graph != null)
            {
                graph.Width = lineWidth;
                graph.PatternScale = lineWidth;
            }
            // Rebuilds the pen so its width follows the line width, keeping the current colour.
            Pen = new Pen(color, lineWidth);
            if (LineWidthChanged != null) LineWidthChanged(this, new EventArgs());
            parentControl.Invalidate();
        }

        private bool antialias;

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

        public event EventHandler AntialiasChanged;

        protected virtual void OnAntialiasChanged()
        {
            if (graph != null)
            {
                graph.Antialias = antialias;
            }
            if (AntialiasChanged != null) AntialiasChanged(this, new EventArgs());
            parentControl.Invalidate();
        }

        private DashStyle dashStyle;

        /// <summary>
        /// Gets or sets the dashstyle of the series.
        /// </summary>
        public DashStyle Dashstyle
        {
            get { return dashStyle; }
            set
            {
                // DashStyle.Custom is ignored and leaves the current style unchanged.
                if (dashStyle != value && value != DashStyle.Custom)
                {
                    dashStyle = value;
                    OnDashstyleChanged();
                }
            }
        }

        public event EventHandler DashstyleChanged;

        protected virtual void OnDashstyleChanged()
        {
            Pen.DashStyle = dashStyle;
            if (DashstyleChanged != null) DashstyleChanged(this, new EventArgs());
            parentControl.Invalidate();   
        }

          #region Marker-Properties

        private bool marks;

        /// <summary>
        /// Gets or sets, if the member marks are visible.
        /// </summary>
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
        internal event EventHandler MarksChanged;

        /// <summary>
        /// Evaluates if MarksChanged Event is subscribed to and triggers it
        /// </summary>
        protected virtual void OnMarksChanged()
        {
            // Sized one vertex more than the points, so the buffer holds at least one vertex even
            // for an empty series.
            InitMarker(graphPoints.Count +1);
            // Without a device there is no buffer yet; Reset fills it once the device exists.
            if (marks && MarkerPoints != null)
            {
                ResetVBValues();
            }
            if (MarksChanged != null) MarksChanged(this, new EventArgs());
            parentControl.Invalidate();
        }

        /// <summary>
        /// Gets or sets the size of the series marks.
        /// </summary>
        public float MarkSize
        {
            get { return markSize; }
            set
            {
                // Sizes below 1 are ignored.
                if (value < 1) return;
                if (markSize != value)
                {
                    markSize = value;
                    OnMarkSizeChanged();
                }
            }
        }

        internal event EventHandler MarkSizeChanged;

        /// <summary>
        /// Evaluates if MarkSizeChanged Event is subscribed to and triggers it
        /// </summary>
        protected virtual void OnMarkSizeChanged()
        {
            if (MarkSizeChanged != null) MarkSizeChanged(this, new EventArgs());
            parentControl.Invalidate();
        }

        private Color markColor;

        /// <summary>
        /// Gets or sets the color of the series marks.
        /// </summary>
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

        internal event EventHandler MarkColorChanged;

        /// <summary>
        /// Evaluates if MarkColorChanged Event is subscribed to and triggers it
        /// </summary>
        protected virtual void OnMarkColorChanged()
        {
            markerMaterial.Ambient = MarkColor;
            // Same RGB flip as colorInvers, for the inverted marker material.
            markerInversMaterial.Ambient = Color.FromArgb(markColor.ToArgb() ^ 0xffffff);
            if (MarkColorChanged != null) MarkColorChanged(this, new EventArgs());
            parentControl.Invalidate();
        }        
        #endregion

          #endregion

          #region Evaluation Properties
        private bool visible = true;

        /// <summary>
        /// Gets or sets if member is visible
        /// </summary>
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

        public event EventHandler VisibleChanged;

        protected internal virtual void OnVisibleChanged()
        {
            parentControl.Invalidate();
            if (VisibleChanged != null) VisibleChanged(this, new EventArgs());
        }

        private bool selectMode = false;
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

        public event EventHandler SelectModeChanged;

        protected internal virtual void OnSelectModeChanged()
        {
            if (SelectModeChanged != null) SelectModeChanged(this, new EventArgs());
        }

        private Range<int> selectedRange;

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

        public event EventHandler SelectedRangeChanged;

        protected internal virtual void OnSelectedRangeChanged()
        {
            // Writes the field directly, so SelectModeChanged is not raised here. A negative Min
            // or Max turns select mode off.
            selectMode = selectedRange.Min>=0 && selectedRange.Max >= 0;

            if (SelectedRangeChanged != null) SelectedRangeChanged(this, new EventArgs());
            if (parentControl != null) parentControl.Invalidate();
        }

        #endregion //Evaluation Properties

        #region IDisposable Support
        protected bool disposed = false;
        public bool Disposed
        {
            get { return disposed; }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                // If disposing equals true, dispose all managed 
                // and unmanaged resources.
                if (disposing)
                {
                    // Dispose managed resources.	
                    if (pen != null) pen.Dispose();
                }
                // The Line and the vertex buffer are released on both paths, including from the
                // finalizer; the pen only on an explicit Dispose.
                if (graph != null)
                    graph.Dispose();
                if (MarkerPoints != null)
                    MarkerPoints.Dispose();
            }
            // Further calls do nothing, since the block above runs only while disposed is false.
            disposed = true;
        }

        // Use C# destructor syntax for finalization code.
        // This destructor will run only if the Dispose method 
        // does not get called.
        // It gives your base class the opportunity to finalize.
        // Do not provide destructors in types derived from this class.
        ~SeriesBase()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }

        /// <summary>
        /// Releases the resources used by the Member.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code.  Put clean-up code in Dispose(bool disposing) above.
            Dispose(true);
            // Stops the finalizer from running Dispose(false) after the resources are released.
            GC.SuppressFinalize(this);
        }
        #endregion // IDisposable Support
    }
}
