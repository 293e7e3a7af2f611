using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Drawing;
using Drawing2D=System.Drawing.Drawing2D;


namespace TwinCAT.Scope2.Charting.ChartControlLib_DX
{
    #region SubGrid

    /// <summary>
    /// The sub grid for a ChartCanvas belonging to a chart axis.
    /// </summary>
    public class SubGrid : TwinCAT.Scope2.Charting.ChartingBase.ISubGrid, TwinCAT.Scope2.Charting.ChartingBase.IGrid, IDisposable
    {
        #region Fields

        /// <summary>
        /// gridLine and linePoints are created together in InitGridLine and stay null while the
        /// canvas has no device.
        /// </summary>
        private Line gridLine;
        private List<Vector3> linePoints;
        /// <summary>
        /// Maps the fixed 0..1000 grid space onto the canvas. Resize rebuilds it.
        /// </summary>
        private Matrix Scale;
        private DxChartCanvas parentCanvas;
        private int subDivisions;
        private TwinCAT.Scope2.Charting.ChartingBase.Axis parentAxis;
        private Drawing2D.DashStyle dashStyle;
        private Color color;
        private Pen pen;
        private int subGridDivisions;
        private bool visible = true;
        private bool enabled = true;
        private int lineWidth = 1;
        protected bool disposed = false;

        #endregion

        #region Constructor
        /// <summary>
        /// Form internal for event handling.
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="canvas"></param>
        internal SubGrid(TwinCAT.Scope2.Charting.ChartingBase.Axis axis, DxChartCanvas canvas)
        {
            parentAxis = axis;
            ParentCanvas = canvas;
            // If the axis has no sub grid yet, the defaults are light grey, width 1 and five
            // subdivisions. Otherwise colour and a copy of the pen come from the axis Grid, and
            // subdivisions stay 0, which yields no lines until set.
            if (axis.SubGrid == null)
            {
                color = Color.LightGray;
                pen = new Pen(color, lineWidth);
                // This goes through the setter while linePoints is still null, so
                // OnSubDivisionsChanged skips the rebuild.
                SubDivisions = 5;
            }

            else
            {
                color = axis.Grid.Color;
                pen = (Pen)axis.Grid.Pen.Clone();
            }
            // InitGridLine must run before SetGrid, which fills the list it creates. Resize
            // replaces this placeholder Scale.
            Scale = new Matrix();
            InitGridLine();
            Resize();
            SetGrid();
            // Tick and log-mode changes rebuild the lines, while visibility and enable changes
            // only repaint.
            parentAxis.VisibleBaseTicksChanged += new EventHandler(parentAxis_BaseTicksChanged);
            ParentAxis.VisibleChangedEvent += new EventHandler(ParentAxis_VisibleChangedEvent);
            ParentAxis.EnabledChanged += new EventHandler(ParentAxis_EnabledChanged);
            ParentAxis.LogarithmicChanged += new EventHandler(ParentAxis_LogarithmicChanged);
        }

        void InitGridLine()
        {
            // Without a device neither the line nor the point list exists. SetGrid makes the same
            // check, and OnSubDivisionsChanged tests linePoints for null.
            if (parentCanvas.Device == null) return;
            linePoints = new List<Vector3>();
            gridLine = new Line(parentCanvas.Device);
            // Four equal bytes give the same value whatever byte order BitConverter uses.
            gridLine.Pattern = System.BitConverter.ToInt32(new byte[] { 85, 85, 85, 85 }, 0);
            // OnLineWidthChanged later replaces this with the line width.
            gridLine.PatternScale = 3;
        }
        #endregion

        #region Properties

        internal DxChartCanvas ParentCanvas
        {
            get { return parentCanvas; }
            set
            {

                // The axis is released only if the old canvas's chart no longer lists it as an X
                // or Y axis. Afterwards parentAxis is null and Invalidate stops repainting.
                if (parentCanvas != null)
                {
                    if (parentAxis != null && !parentCanvas.ParentChart.XAxes.Contains(parentAxis) && !parentCanvas.ParentChart.YAxes.Contains(parentAxis))
                    {
                        parentAxis.VisibleBaseTicksChanged -= new EventHandler(parentAxis_BaseTicksChanged);
                        parentAxis.VisibleChangedEvent -= new EventHandler(ParentAxis_VisibleChangedEvent);
                        parentAxis.EnabledChanged -= new EventHandler(ParentAxis_EnabledChanged);
                        parentAxis.LogarithmicChanged -= new EventHandler(ParentAxis_LogarithmicChanged);
                        parentAxis = null;
                    }
                }
                parentCanvas = value;
            }
        }
        
        /// <summary>
        /// The number of subpoints per range.
        /// For linear axes this reflects the number of
        /// the smaller ticks between two main ticks.
        /// For logarithmical axes this reflects how many
        /// different steps are drawn between the log points.
        /// </summary>
        public int SubDivisions
        {
            get { return subDivisions; }
            set 
            {
                // Only an upper bound of 25 applies. Values of 0 or 1 produce no sub lines, since
                // the loops in SetGrid start at j = 1 and stop before SubDivisions.
                if (value > 25) value = 25;
                if (subDivisions != value)
                {
                    subDivisions = value;
                    OnSubDivisionsChanged();
                }
            }
        }

        /// <summary>
        /// Notifies about changes to the number of subSubdivisions.
        /// </summary>
        public event EventHandler SubDivisionsChanged;
        protected virtual void OnSubDivisionsChanged()
        {
            if (SubDivisionsChanged != null)
            {
                SubDivisionsChanged(this, EventArgs.Empty);
            }
            // This is null when no device existed as InitGridLine ran, as during construction.
            if (linePoints != null)
            {
                SetGrid();
                Resize();
            }
        }

        /// <summary>
        /// The axis this grid belongs to.
        /// </summary>
        public TwinCAT.Scope2.Charting.ChartingBase.Axis ParentAxis
        {
            get
            {
                return parentAxis;
            }
        }

        /// <summary>
        /// Gets or sets whether the subgrid is visible.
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

        /// <summary>
        /// Occurs when the visible property of this subgrid has changed.
        /// </summary>
        public event EventHandler VisibleChanged;

        protected virtual void OnVisibleChanged()
        {
            if (VisibleChanged != null)
            {
                VisibleChanged(this, EventArgs.Empty);
            }
            // This calls the canvas directly rather than Invalidate(), because that one skips
            // repainting while this grid is hidden, and hiding must still repaint.
            if (parentCanvas != null) parentCanvas.Invalidate();
        }

        /// <summary>
        /// Gets whether the subgrid is enabled depending
        /// on the axis being enabled.
        /// </summary>
        public bool Enabled
        {
            get { return enabled; }
            set
            {
                if (enabled != value)
                {
                    enabled = value;
                    OnEnabledChanged();
                }
                // Resizes and repaints on every assignment, even when the value is unchanged.
                if (enabled) Resize();
                if (parentCanvas != null) parentCanvas.Invalidate();
            }
        }

        /// <summary>
        /// Notifies that the enabled property changed.
        /// </summary>
        public event EventHandler EnabledChanged;
        protected internal virtual void OnEnabledChanged()
        {
            
            if (EnabledChanged != null)
            {
                EnabledChanged(this, EventArgs.Empty);
            }
            if (enabled)
            {
                Resize();
                SetGrid();
            }
            if(parentCanvas != null) parentCanvas.Invalidate();
        }

        /// <summary>
        /// Gets or sets DashStyle of the subgrid.
        /// </summary>
        public Drawing2D.DashStyle DashStyle
        {
            get { return dashStyle; }
            set
            {
                if (dashStyle != value)
                {
                    dashStyle = value;
                    OnDashStyleChanged();
                }
            }
        }

        /// <summary>
        /// Occurs when DashStyle property has changed.
        /// </summary>
        public event EventHandler DashStyleChanged;
        protected virtual void OnDashStyleChanged()
        {
            if (DashStyleChanged != null)
            {
                DashStyleChanged(this, EventArgs.Empty);
            }
            Invalidate();
        }

        /// <summary>
        /// Gets or sets the color of the subgrid.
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

        /// <summary>
        /// Occurs when the Color property has changed.
        /// </summary>
        public event EventHandler ColorChanged;
        protected virtual void OnColorChanged()
        {
            // The pen is kept in step for users of Pen, but Render draws with the colour field.
            pen.Color = color;
            if (ColorChanged != null)
            {
                ColorChanged(this, EventArgs.Empty);
            }
            Invalidate();
        }

        /// <summary>
        /// Gets or sets the linewidth of the subgrid.
        /// Lowest possible setting value is 1.
        /// </summary>
        public int LineWidth
        {
            get { return lineWidth; }
            set 
            {
                // Widths below 1 are raised to 1.
                if (value < 1) value = 1;
                if (lineWidth != value)
                {
                    lineWidth = value;
                    pen.Width = lineWidth;
                    OnLineWidthChanged();
                }
            }
        }

        /// <summary>
        /// Occurs when the LineWidth property has changed.
        /// </summary>
        public event EventHandler LineWidthChanged;
        protected virtual void OnLineWidthChanged()
        {
            // Without a device there is no line yet to take the width.
            if (gridLine != null)
            {
                gridLine.Width = lineWidth;
                // The pattern scale follows the width so the dash pattern widens with the line.
                gridLine.PatternScale = lineWidth;
            }
            if (LineWidthChanged != null)
            {
                LineWidthChanged(this, EventArgs.Empty);
            }       
            Invalidate();
        }

        /// <summary>
        /// Gets the actual pen of the Subgrid.
        /// </summary>
        public Pen Pen
        {
            get { return pen; }
        }

        /// <summary>
        /// For a linear axis this specifies between how many SubDivison
        /// plots the additional subGrid is drawn.
        /// For logarithmic the value is ignored.
        /// </summary>
        public int SubGridDivisions
        {
            // SetGrid reads this value only in its logarithmic branches. There a horizontal axis
            // gets one line midway between main ticks, and a vertical axis gets SubGridDivisions -
            // 1 evenly spaced lines. Values of 1 or less fall back to SubDivisions.
            get { return subGridDivisions; }
            set 
            {
                if (subGridDivisions != value)
                {
                    subGridDivisions = value;
                    OnSubGridDivisionsChanged();
                }
            }
        }

        /// <summary>
        /// Occurs when the SubGridDivisions property has changed.
        /// </summary>
        public event EventHandler SubGridDivisionsChanged;
        protected internal virtual void OnSubGridDivisionsChanged()
        {
            SetGrid();
            Resize();
            // This draws to the device at once, besides rebuilding the points.
            Render();
            if (SubGridDivisionsChanged != null)
            {
                SubGridDivisionsChanged(this, EventArgs.Empty);
            }
        }

        void ParentAxis_LogarithmicChanged(object sender, EventArgs e)
        {
            // Only the points are rebuilt, since Scale does not depend on the log mode.
            SetGrid();
        }

        void parentAxis_BaseTicksChanged(object sender, EventArgs e)
        {
            SetGrid();
        }

        void ParentAxis_EnabledChanged(object sender, EventArgs e)
        {
            if(parentCanvas != null) parentCanvas.Invalidate();
        }

        void ParentAxis_VisibleChangedEvent(object sender, EventArgs e)
        {
            if(parentCanvas != null) parentCanvas.Invalidate();
        }


        #endregion

        #region IDisposable

        /// <summary>
        /// Gets whether the subgrid was disposed.
        /// </summary>
        public bool Disposed
        {
            get { return disposed; }
        }

        /// <summary>
        /// Disposes all unmanaged resources.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                
                if (disposing)
                {
                    // Release the managed resources you added in
                    // this derived class here.
                    if (pen != null) pen.Dispose();
                }
                // Release the native unmanaged resources you added in
                // this derived class here.
                if (gridLine != null) gridLine.Dispose();
            }
            // This is set outside the check, so later calls release nothing further. On the
            // finalizer path only the Direct3D line is released, not the pen.
            disposed = true;
        }

        /// <summary>
        /// Finalizer for the SubGrid.
        /// </summary>
        ~SubGrid()
        {
            Dispose(false);
        }

        /// <summary>
        /// Disposes the SubGrid.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// Lines are laid out in a fixed 0..1000 space along the axis and stored as start/end
        /// pairs. Resize's Scale maps them onto the canvas.
        /// </summary>
        private void SetGrid()
        {
            // Without a device the points are left untouched, and a disabled grid is cleared and
            // keeps no points.
            if (parentCanvas.Device == null) return;
            linePoints.Clear();
            if (!enabled) return;
            int vTicks = parentAxis.VisibleBaseTicks;
            float height = 1000;
            float width = 1000;
            // This is the spacing of the main ticks, e.g. 4 visible ticks give 250. Zero ticks
            // give an infinite spacing, not an exception.
            float base_width = width / vTicks;

            if (!parentAxis.Logarithmic)
            {
                if (parentAxis.Direction == Orientation.Horizontal)
                {
                    // The loop includes i == vTicks, so its lines fall beyond 1000. With 4 ticks
                    // and 5 subdivisions that last pass gives 1050 to 1200.
                    for (int i = 0; i <= vTicks; ++i)
                    {
                        for (int j = 1; j < SubDivisions; ++j)
                        {
                            float sub_width = (float)base_width / SubDivisions;
                            // With a spacing of 250 and 5 subdivisions this gives 50, 100, 150,
                            // 200, then 300 after the tick at 250.
                            float x = i * base_width + j * sub_width;
                            linePoints.Add(new Vector3(x, 0, 0));
                            linePoints.Add(new Vector3(x, width, 0));
                        }
                    }
                }
                else
                {
                    for (int i = 0; i <= vTicks; ++i)
                    {
                        for (int j = 1; j < SubDivisions; ++j)
                        {
                            float sub_width = (float)base_width / SubDivisions;
                            float y = i * base_width + j * sub_width;
                            linePoints.Add(new Vector3(0, y, 0));
                            linePoints.Add(new Vector3(height, y, 0));
                        }
                    }
                }
            }
            else
            {
                if (parentAxis.Direction == Orientation.Horizontal)
                {
                    if (SubGridDivisions > 1)
                    {
                        for (int i = 0; i <= vTicks; ++i)
                        {
                            // This is one line halfway between main ticks, whatever the
                            // SubGridDivisions value.
                            float x = i * base_width + base_width / 2;
                            linePoints.Add(new Vector3(x, 0, 0));
                            linePoints.Add(new Vector3(x, width, 0));
                        }

                    }
                    else
                    {
                        for (int i = 0; i <= vTicks; i++)
                        {
                            for (int j = 1; j < SubDivisions; ++j)
                            {
                                // The position within a decade is log10 of evenly spaced
                                // multiples. With 5 subdivisions, j = 1..4 gives log10 of 2, 4, 6,
                                // 8 ≈ 0.301, 0.602, 0.778, 0.903, i.e. about 75, 151, 195, 226 for
                                // a spacing of 250. With 10 subdivisions, j = 1 gives 0, a line on
                                // the main tick itself.
                                float sub_width = (float)Math.Log10(((float)10 / SubDivisions) * j);
                                float x = i * base_width + sub_width * (float)base_width;
                                linePoints.Add(new Vector3(x, 0, 0));
                                linePoints.Add(new Vector3(x, width, 0));
                            }
                        }
                    }
                }
                else
                {
                    if (SubGridDivisions > 1)
                    {
                        for (int i = 0; i <= vTicks; ++i)
                        {
                            for (int j = 1; j < SubGridDivisions; ++j)
                            {
                                // The spacing inside each decade is linear, e.g. 4 divisions on a
                                // spacing of 250 give 62.5, 125, 187.5.
                                float y = i * base_width + j * (float)(base_width / SubGridDivisions);
                                linePoints.Add(new Vector3(0, y, 0));
                                linePoints.Add(new Vector3(height, y, 0));
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i <= vTicks; i++)
                        {
                            for (int j = 1; j < SubDivisions; ++j)
                            {
                                float sub_width = (float)Math.Log10(((float)10 / SubDivisions) * j);
                                float y = i * base_width + sub_width * (float)base_width;
                                linePoints.Add(new Vector3(0, y, 0));
                                linePoints.Add(new Vector3(height, y, 0));
                            }
                        }
                    }
                }
            }
            Invalidate();
        }

        internal void Render()
        {
            // Points come in pairs, so fewer than two means nothing to draw. Without a device
            // there are no points.
            if (linePoints == null || linePoints.Count <= 1) return;
            if (!visible | !enabled) return;
            for (int i = 0; i < linePoints.Count; i += 2)
            {
                // Each pair is drawn with its own call in the colour field's colour.
                gridLine.DrawTransform(new Vector3[] { linePoints[i], linePoints[i + 1] }, Scale, color);
            }
        }

        /// <summary>
        /// Recreates the Direct3D line on the current device and rebuilds the points into a new
        /// list.
        /// </summary>
        internal void Reset()
        {
            InitGridLine();
            SetGrid();
        }

        private void Invalidate()
        {
            // Repaints only while the axis is enabled and visible and this grid is visible.
            if (this.parentCanvas != null && this.parentAxis != null && this.parentAxis.Enabled && this.parentAxis.Visible && this.Visible) this.parentCanvas.Invalidate();
        }

        internal void Resize()
        {
            // A disabled grid keeps its previous Scale.
            if (enabled)
            {
                // This is the ratio of canvas rectangle to client area. A zero-sized client gives
                // an infinite or NaN factor rather than an exception.
                float scaleX = (float)parentCanvas.CanvasRect.Width / parentCanvas.ClientRectangle.Width;
                float scaleY = (float)parentCanvas.CanvasRect.Height /parentCanvas.ClientRectangle.Height;

                // The steps apply in order as scale by 0.002, shift by -1, then the ratios, so
                // 0..1000 becomes -1..1. For example, x = 1000 with a ratio of 0.8 ends at 0.8,
                // and x = 500 ends at 0.
                Scale = Matrix.Scaling(scaleX, scaleY, 1);
                Scale = Matrix.Multiply(Matrix.Translation(-1, -1, 0), Scale);
                Scale = Matrix.Multiply(Matrix.Scaling(.002f, .002f, 1), Scale);
            }
        }
    }
    #endregion
}
