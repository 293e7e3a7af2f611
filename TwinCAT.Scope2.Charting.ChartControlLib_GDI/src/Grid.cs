using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using TwinCAT.Scope2.Charting.ChartingBase;
namespace TwinCAT.Scope2.Charting.ChartControlLib_GDI
{
    /// <summary>
    /// The grid object.
    /// </summary>
    /// <remarks>
    /// Before grid can be drawn it has to be added to Axis and attached
    /// to a ChartCanvas control.
    /// </remarks>
    /// <seealso cref="Axis">Axis object</seealso>
    public class Grid : IGrid, IDisposable
    {
        private GraphicsPath gPath;
        private Rectangle DrawRectangle;
        private Matrix scaleMatrix;
        private GdiChartCanvas parentCanvas;
        private Axis parentAxis;
        private bool visible = true;
        private bool enabled = true;
        private int lineWidth = 1;

        internal Grid(Axis axis, GdiChartCanvas canvas)
        {
            this.parentAxis = axis;
            this.ParentCanvas = canvas;
            if(axis.Grid == null)
            {
                this.color = Color.DarkGray;
                this.pen = new Pen(color, lineWidth);
                this.pen.DashStyle = DashStyle.Dot;
            }
            else
            {
                this.color = axis.Grid.Color;
                this.pen = (Pen)axis.Grid.Pen.Clone();
            }
            this.dashStyle = this.pen.DashStyle;
            gPath = new GraphicsPath();
            DrawRectangle = new Rectangle(0,0,100,100);
            scaleMatrix = new Matrix();
            parentAxis.VisibleBaseTicksChanged += new EventHandler(parentAxis_BaseTicksChanged);
            parentAxis.VisibleChangedEvent += new EventHandler(ParentAxis_VisibleChangedEvent);
            parentAxis.EnabledChanged += new EventHandler(ParentAxis_EnabledChanged);
        
            SetGrid();
            Resize();       
        }
        internal GdiChartCanvas ParentCanvas
        {
            get
            {
                return parentCanvas;
            }
            set
            {
                if(parentCanvas != null)
                {
                    parentCanvas.Paint -= new PaintEventHandler(parentCanvas_Paint);
                    parentCanvas.Resize -= new EventHandler(parentCanvas_Resize);
                    if(parentAxis != null && !parentCanvas.ParentChart.XAxes.Contains(parentAxis) && !parentCanvas.ParentChart.YAxes.Contains(parentAxis))
                    {
                        parentAxis.VisibleBaseTicksChanged -= new EventHandler(parentAxis_BaseTicksChanged);
                        parentAxis.VisibleChangedEvent -= new EventHandler(ParentAxis_VisibleChangedEvent);
                        parentAxis.EnabledChanged -= new EventHandler(ParentAxis_EnabledChanged);
                        parentAxis = null;
                    }
                }
               
                parentCanvas = value;
                if(parentCanvas != null)
                {
                    
                    parentCanvas.Resize += new EventHandler(parentCanvas_Resize);
                    parentCanvas.Paint += new PaintEventHandler(parentCanvas_Paint);
                }
            }
        }
        
        /// <summary>
        /// Gets parent <see cref="Axis">Axis object</see>.
        /// </summary>
        public Axis ParentAxis
        {
            get{return parentAxis;}
        }

        #region Properties
        
        /// <summary>
        /// Gets/Sets the value that determines whether the grid is visible.
        /// </summary>
        public bool Visible
        {
            get{return visible;}
            set
            {
                if(visible != value)
                {
                    visible = value;
                    OnVisibleChanged();
                }
            }
        }
        /// <summary>
        /// This event is raised when <see cref="Visible">Visible</see> property is changed
        /// </summary>
        public event EventHandler VisibleChanged;
        /// <summary>
        /// Raises the <see cref="VisibleChanged">VisibleChanged</see>event.
        /// </summary>
        protected virtual void OnVisibleChanged()
        {
            if(VisibleChanged != null)
            {
                VisibleChanged(this, EventArgs.Empty);
            }

            if(parentCanvas != null) parentCanvas.Invalidate();
        }
        DashStyle dashStyle;
        /// <summary>
        /// DashStyle of the grid.
        /// </summary>
        public DashStyle DashStyle
        {
            get
            {
                return dashStyle;
            }
            set
            {
                if(dashStyle != value)
                {
                    dashStyle = value;
                    pen.DashStyle = dashStyle;
                    OnDashStyleChanged();
                }
            }
        }

        /// <summary>
        /// This event is raised when <see cref="DashStyle">DashStyle</see> property is changed
        /// </summary>
        public event EventHandler DashStyleChanged;
        /// <summary>
        /// Raises the <see cref="DashStyleChanged">DashStyleChanged</see> event.
        /// </summary>
        protected virtual void OnDashStyleChanged()
        {
            if(DashStyleChanged != null)
            {
                DashStyleChanged(this, EventArgs.Empty);
            }
            Invalidate();
        }

        /// <summary>
        /// Gets/Sets the value that determines whether the grid is to be drawn.
        /// </summary>
        /// <remarks>
        /// When Chart is resized grid recalculates and redraws it's bounds. If Grid is disabled
        /// it won't have resize code executed and won't be resized.
        /// </remarks>
        public bool Enabled
        {
            get{return enabled;}
            set
            {
                if(enabled != value)
                {
                    enabled = value;
                    OnEnabledChanged();
                }
            }
        }
        /// <summary>
        /// This event is raised when <see cref="Enabled">Enabled</see> property is changed.
        /// </summary>
        public event EventHandler EnabledChanged;
        /// <summary>
        /// Raises the <see cref="EnabledChanged">EnabledChanged</see> event.
        /// </summary>
        protected internal virtual void OnEnabledChanged()
        {
            if(EnabledChanged != null)
            {
                EnabledChanged(this, EventArgs.Empty);
            }
            if(enabled)
            {
                SetGrid();
                Resize();
            }
            if(parentCanvas != null) parentCanvas.Invalidate();
        }

        /// <summary>
        /// Gets/Sets color of the grid.
        /// </summary>
        public Color Color
        {
            get{return color;}
            set
            {
                if(color != value)
                {
                    color = value;
                    pen.Color = color;
                    OnColorChanged();
                }
            }
        }
        Color color;
        /// <summary>
        /// This event is raised when <see cref="Color">Color</see> property is changed
        /// </summary>
        public event EventHandler ColorChanged;
        /// <summary>
        /// Raises the <see cref="ColorChanged">ColorChanged</see> event.
        /// </summary>
        protected virtual void OnColorChanged()
        {
            if(ColorChanged != null)
            {
                ColorChanged(this, EventArgs.Empty);
            }
            Invalidate();
        }

        /// <summary>
        /// Gets/Sets width of the lines drawn for grid.
        /// </summary>
        public int LineWidth
        {
            get{return lineWidth;}
            set
            {
                if(value < 1)
                    value = 1;
                if(lineWidth != value)
                {
                    lineWidth = value;
                    pen.Width = lineWidth;
                    OnLineWidthChanged();
                }
            }
        }
        /// <summary>
        /// This event is raised when <see cref="LineWidth">LineWidth</see> property is changed.
        /// </summary>
        public event EventHandler LineWidthChanged;
        /// <summary>
        /// Raises the <see cref="LineWidthChanged">LineWidthChanged</see> event.
        /// </summary>
        protected virtual void OnLineWidthChanged()
        {
            if(LineWidthChanged != null)
            {
                LineWidthChanged(this, EventArgs.Empty);
            }
            Invalidate();
        }

        /// <summary>
        /// Gets pen for drawing grid lines. 
        /// </summary>
        public Pen Pen
        {
            get{return pen;}
        }
        Pen pen;
        #endregion

        #region Event Handling
        private void parentCanvas_Paint(object sender, PaintEventArgs e)
        {
            Paint(e.Graphics);
        }

        private void parentCanvas_Resize(object sender, EventArgs e)
        {
            Resize();
        }
        private void parentAxis_BaseTicksChanged(object sender, EventArgs e)
        {
            SetGrid();
            Resize();
        }
        private void ParentAxis_EnabledChanged(object sender, EventArgs e)
        {
            if(parentCanvas != null) parentCanvas.Invalidate();
        }

        private void ParentAxis_VisibleChangedEvent(object sender, EventArgs e)
        {
            if(parentCanvas != null) parentCanvas.Invalidate();
        }

        #endregion
        #region Work Methods
        private void SetGrid()
        {
            gPath.Reset();
            if(parentCanvas == null)
                return;
            if(!enabled)
                return;
            float xx1 = 0f;
            float baseDist = 100f;
            float scaleSize = 100f;
            int baseTicks = parentAxis.VisibleBaseTicks;
            float step = scaleSize / baseTicks;
            if(parentAxis.Direction == Orientation.Horizontal) 
            {
                for(int i = 0; i <= baseTicks; i++)
                {
                    xx1 = i * step;
                    gPath.StartFigure();
                    gPath.AddLine(xx1, 0, xx1, scaleSize);
                    gPath.CloseFigure();
                }
                
            }
            else
            {
                for(int i = 0; i <= baseTicks; i++)
                {
                    xx1 = i * step;
                    gPath.StartFigure();
                    gPath.AddLine(0, xx1, baseDist, xx1);
                    gPath.CloseFigure();
                }
            }
            DrawRectangle = new Rectangle(0,0,100,100);
            Invalidate();
        }
        private void Resize()
        {
            if(!enabled)
                return;
            if(parentCanvas != null)
            {
                scaleMatrix = new Matrix(this.DrawRectangle,
                    new Point[]
                    {
                        parentCanvas.CanvasRect.Location,
                        new Point(parentCanvas.CanvasRect.Right, parentCanvas.CanvasRect.Top),
                        new Point(parentCanvas.CanvasRect.Left, parentCanvas.CanvasRect.Bottom)
                    });
                DrawRectangle = parentCanvas.CanvasRect;
            }
            gPath.Transform(scaleMatrix);
            Invalidate();
        }
        private void Invalidate()
        {
            if(parentCanvas != null && parentAxis != null && this.Visible)
                parentCanvas.Invalidate();
        }
        private void Paint(Graphics g)
        {
            try
            {
                if(visible && enabled) 
                {
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
                    g.DrawPath(pen, gPath);
                }
		
            }
            catch(Exception ex)
            {
                #if DEBUG
				Debug.Fail(ex.Message,ex.ToString());
				#endif

            }
        }
        #endregion

        #region Dispose members
        /// <summary>
        /// Gets value that determines whether this grid instance is disposed.
        /// </summary>
        /// <remarks>On disposed object property getters return default values, no exceptions are thrown.
        /// Property setters have not been tested yet, usualy nothing is thrown but value won't be set.</remarks>
        public bool Disposed{get{return disposed;}}
		
        /// <summary>
        /// Protected field that indicates whether Dispose method has already been called on this object.
        /// </summary>
        protected bool disposed = false;
		
        /// <summary>
        /// Finalizes this instance of the <see cref="Grid">Grid</see> class.
        /// </summary>
        ~Grid()
        {
            Dispose(false);
        }
		
        /// <summary>
        /// Disposes of resources used by this instance of the <see cref="Grid">Grid</see> class.
        /// </summary>
        virtual protected void Dispose(bool disposing)
        {
            if(!disposed)
            {
                if(disposing)
                {
                    if(parentAxis != null)
                    {
                        parentAxis.VisibleBaseTicksChanged -= new EventHandler(parentAxis_BaseTicksChanged);
                        parentAxis.VisibleChangedEvent -= new EventHandler(ParentAxis_VisibleChangedEvent);
                        parentAxis.EnabledChanged -= new EventHandler(ParentAxis_EnabledChanged);
                    }
                    ParentCanvas = null;
                    if(pen != null)
                        pen.Dispose();
                    if(gPath != null)
                        gPath.Dispose();
                    if(scaleMatrix != null)
                        scaleMatrix.Dispose();
                }
            }
            disposed = true;			
        }
        /// <summary>
        /// Disposes of resources used by this instance of the <see cref="Grid">Grid</see> class.
        /// </summary>
        /// <remarks>
        /// This method implements .NET Framework interface <see cref="IDisposable">IDisposable</see> that requires
        /// this method and parameterless version of Dispose to be public.
        /// </remarks>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
