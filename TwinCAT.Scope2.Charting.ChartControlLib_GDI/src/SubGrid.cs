using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Diagnostics;

using TwinCAT.Scope2.Charting.ChartingBase;

namespace TwinCAT.Scope2.Charting.ChartControlLib_GDI
{
	/// <summary>
	/// Represents a subgrid for an axis. If the axis already owns a subgrid, its color and a copy
	/// of its pen are reused; otherwise the subgrid is initialized with default style values.
	/// </summary>
	public class SubGrid : ISubGrid
	{
		// default property values
		private bool visible = true;
		private bool enabled = true;
		private int lineWidth = 1;

		/// <summary>Path of all grid lines</summary>
		private System.Drawing.Drawing2D.GraphicsPath gPath;
		/// <summary>Rectangle the path was last transformed to</summary>
		private System.Drawing.Rectangle DrawRectangle;
		/// <summary>scale matrix</summary>
		private System.Drawing.Drawing2D.Matrix scaleMatrix;

		// parent controls
		/// <summary>Reference to the ChartCanvas</summary>
		private GdiChartCanvas parentCanvas;

		/// <summary>Number of subdivisions</summary>
		private int subDivisions;

		public event EventHandler SubDivisionsChanged;

		private System.Drawing.Drawing2D.DashStyle dashStyle;

		public event EventHandler DashStyleChanged;

		/// <summary>Reference to his parent</summary>
		private Axis parentAxis;

		public event EventHandler VisibleChanged;

		public event EventHandler EnabledChanged;

		/// <summary>Color of the grid</summary>
		private System.Drawing.Color color;
		public event EventHandler ColorChanged;

		private int subGridDivisions;

		public event EventHandler SubGridDivisionsChanged;

		public event EventHandler LineWidthChanged;

		private System.Drawing.Pen pen;

		protected bool disposed = false;

		/// <summary>Creates a new SubGrid instance</summary>
		/// <param name="axis"></param>
		/// <param name="canvas"></param>
		internal SubGrid(Axis axis, GdiChartCanvas canvas)
		{
			// parentAxis is assigned before ParentCanvas, because the canvas setter reads it when
			// a previous canvas is replaced.
			this.parentAxis = axis;
			this.ParentCanvas = canvas;

			// if not null, reuse the parent grid style
			if (axis.SubGrid == null) 
			{
				color = Color.LightGray;
				pen = new System.Drawing.Pen(color, lineWidth);
				// The custom pattern is 1 unit on and 10 off, scaled by the pen width.
				dashStyle = DashStyle.Custom;
				pen.DashStyle = dashStyle;
				pen.DashPattern = new float[] { 1.0F, 10.0F, 1.0F, 10.0F };
                // This goes through the property, so the change event fires. gPath is still null
                // here, so the rebuild is skipped and left to SetGrid and Resize at the end of the
                // constructor.
                SubDivisions = 5;
            } 
			else 
			{
				color = axis.SubGrid.Color;
				pen = (System.Drawing.Pen)axis.SubGrid.Pen.Clone();
			}

			// create new gPath
			gPath = new System.Drawing.Drawing2D.GraphicsPath();
			// The grid is built in a 100 x 100 unit square. Resize maps from DrawRectangle, so it
			// must start as that square.
			this.DrawRectangle = new System.Drawing.Rectangle(0, 0, 100, 100);
			this.scaleMatrix = new System.Drawing.Drawing2D.Matrix();
			
			parentAxis.VisibleBaseTicksChanged += new EventHandler(parentAxis_BaseTicksChanged);
			parentAxis.VisibleChangedEvent += new EventHandler(ParentAxis_VisibleChangedEvent);
			parentAxis.EnabledChanged += new EventHandler(ParentAxis_EnabledChanged);
			parentAxis.LogarithmicChanged += new EventHandler(parentAxis_LogarithmicChanged);

			SetGrid();
			Resize();
		}
		#region Properties

		internal GdiChartCanvas ParentCanvas
		{
			get { return parentCanvas; }
			set
			{
				// The old canvas handlers are removed first so the grid never paints or rescales
				// on two canvases. The axis handlers are dropped only once the axis is in neither
				// axis list of the chart.
				if(parentCanvas != null)
				{
					parentCanvas.Paint -= new PaintEventHandler(parentCanvas_Paint);
					parentCanvas.Resize -= new EventHandler(parentCanvas_Resize);

					// if isDisposing
					if((parentAxis != null) && (!parentCanvas.ParentChart.XAxes.Contains(parentAxis)) && (!parentCanvas.ParentChart.YAxes.Contains(parentAxis))) 
					{
						// unsubscribe events
						parentAxis.VisibleBaseTicksChanged -= new EventHandler(parentAxis_BaseTicksChanged);
						parentAxis.VisibleChangedEvent -= new EventHandler(ParentAxis_VisibleChangedEvent);
						parentAxis.EnabledChanged -= new EventHandler(ParentAxis_EnabledChanged);
						parentAxis.LogarithmicChanged -= new EventHandler(parentAxis_LogarithmicChanged);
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
		/// The amounts of subdivisions in the defined grid without originalGrid.
		/// </summary>
		public int SubDivisions
		{
			get { return subDivisions; }
			set
			{
				// Values above 25 are clamped. There is no lower limit, and 1 or less produces no
				// linear subgrid lines.
				if (value > 25) value = 25; // maximal allowed value
				if(subDivisions != value)
				{
					subDivisions = value;
					OnSubDivisionsChanged();
				}
			}
		}
		/// <summary>Raises the SubDivisionsChanged event.</summary>
		protected virtual void OnSubDivisionsChanged()
		{
			// raise event
			if(SubDivisionsChanged != null)	SubDivisionsChanged(this, EventArgs.Empty);

			// reset on premature initialization
			if(gPath != null) 
			{
				// gPath is null while the constructor sets the default, so the rebuild is skipped
				// then.
				SetGrid();
				Resize();
			}
		}

		/// <summary>
		/// Gets or sets the dashstyle of the grid line.
		/// </summary>
		public System.Drawing.Drawing2D.DashStyle DashStyle
		{
			get { return dashStyle; }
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
		/// <summary>Raises the DashStyleChanged event.</summary>
		protected virtual void OnDashStyleChanged()
		{
			// raise event
			if(DashStyleChanged != null) DashStyleChanged(this, EventArgs.Empty);

			// invalidate only if it is visible
			Invalidate();
		}
		
		#region Base parent classes

		/// <summary>
		/// Gets the parent <see cref="Axis"/>.
		/// </summary>
		/// <value>The Axis to which this grid is added.</value>
		/// <remarks>Read Only property.</remarks>
		public Axis ParentAxis
		{
			get
			{
				return parentAxis;
			}
		}
		/// <summary>
		/// Gets or sets whether this grid is visible or invisible.
		/// </summary>
		/// <value>bool: True if grid should be visible, false otherwise</value>
		public bool Visible
		{
			get { return this.visible; }
			set 
			{ 
				if (this.visible != value)
				{
					this.visible = value;
				
					OnVisibleChanged();
				}
			}
		}
		/// <summary>Raises the VisibleChanged event.</summary>
		protected virtual void OnVisibleChanged()
		{
			// raise event
			if(VisibleChanged != null) VisibleChanged(this, EventArgs.Empty);

			if(parentCanvas != null) parentCanvas.Invalidate();
		}
		/// <summary>
		/// If Enables is true this grid is painted
		/// </summary>
		public bool Enabled
		{
			get { return this.enabled; }
			set 
			{ 
				if (this.enabled != value)
				{
					this.enabled = value;
				
					OnEnabledChanged();
				}
			}
		}
		/// <summary>Raises the EnabledChanged event.</summary>
		protected internal virtual void OnEnabledChanged()
		{
			// raise event
			if(EnabledChanged != null) EnabledChanged(this, EventArgs.Empty);

			// recalculate grid
			if (enabled) { SetGrid(); Resize(); }
			
			if(parentCanvas != null) parentCanvas.Invalidate();
		}
		/// <summary>
		/// Gets or sets the color of the grid.
		/// </summary>
		/// <value>Any valid Color</value>
		public System.Drawing.Color Color
		{
			set 
			{
				if (color != value)
				{
					color = value;
					
					pen.Color = color;

					OnColorChanged();
				}
			}
			get 
			{ 
				return color;
			}
		}
		/// <summary>Raises the ColorChanged event.</summary>
		protected virtual void OnColorChanged()
		{
			// raise event
			if(ColorChanged != null) ColorChanged(this, EventArgs.Empty);

			Invalidate();
		}
		#endregion
		#region logarithme properies

		/// <summary>
		/// The amounts of subdivisions of a logarithmic axis.
		/// </summary>
		public int SubGridDivisions
		{
			get { return subGridDivisions; }
			set
			{
				if(subGridDivisions != value)
				{
					subGridDivisions = value;
					OnSubGridDivisionsChanged();
				}
			}
		}
		/// <summary>Raises the SubGridDivisionsChanged event.</summary>
		protected internal virtual void OnSubGridDivisionsChanged()
		{
			// The path is rebuilt before the event is raised, so handlers already see the new
			// lines.
			SetGrid();
			Resize();
			// raise event
			if(SubGridDivisionsChanged != null) SubGridDivisionsChanged(this, EventArgs.Empty);
		}
		#endregion
		/// <summary>
		/// Gets or sets the width of the grid line in pixels.
		/// </summary>
		public int LineWidth
		{
			get { return this.lineWidth; }
			set 
			{ 
				if(value < 1)	value = 1;
				if (this.lineWidth != value)
				{
					this.lineWidth = value;

					pen.Width = this.lineWidth;
					
					OnLineWidthChanged();
				}
			}
		}

		/// <summary>Raises the LineWidthChanged event.</summary>
		protected virtual void OnLineWidthChanged()
		{
			// raise event
			if(LineWidthChanged != null) LineWidthChanged(this, EventArgs.Empty);

			Invalidate();
		}

		/// <summary>Gets the used <see cref="System.Drawing.Pen"/> pen</summary>
        public System.Drawing.Pen Pen
        {
            get { return this.pen; }
        }

		#endregion Properties

		// event and handler
		private void parentAxis_LogarithmicChanged(object sender, EventArgs e)
		{
			this.SetGrid();
			Resize();
		}

		private void parentCanvas_Paint(object sender, PaintEventArgs e)
		{
			this.Paint(e.Graphics);
		}

		private void parentCanvas_Resize(object sender, EventArgs e)
		{
			this.Resize();
		}

		private void parentAxis_BaseTicksChanged(object sender, EventArgs e)
		{
			this.SetGrid();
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

		private void parentAxis_SubGridDivisionsChanged(object sender, EventArgs e)
		{
			// create grid
			SetGrid();

			// scale made grid to machine size
			Resize();		
		}

		/// <summary>
		/// Creates a gPath of all lines of the grid.
		/// </summary>
		private void SetGrid()
		{
			gPath.Reset();
			// The path is emptied first, so without a canvas or while disabled nothing is drawn.
			if(parentCanvas == null)	return;

			if(!this.enabled) return;

			int baseticks = this.parentAxis.VisibleBaseTicks;
			// calculate steps per grid
			float width = 100, height = 100;
			// Each main division is 100 / baseticks units. With 4 ticks that is 25 units, and 5
			// subdivisions put lines at 5, 10, 15 and 20 units inside it.
			float stepsPerLine = height / baseticks;
			if(!parentAxis.Logarithmic)
			{
				if(parentAxis.Direction == Orientation.Horizontal)
				{	
					// j runs through baseticks inclusive, so the last group lies beyond 100 units.
					// n starts at 1, so the main tick positions themselves get no line.
					for(int j = 0; j <= baseticks; j++) 
					{
						for(int n = 1; n < SubDivisions; n++) 
						{
							float stepSubPerLine = stepsPerLine / SubDivisions;
							float currentHeight = j * stepsPerLine + (n * stepSubPerLine);
							gPath.StartFigure();
							gPath.AddLine(new PointF(currentHeight, 0), new PointF(currentHeight, height));
							gPath.CloseFigure();
						}
					}
				}
				else
				{
					for(int j = 0; j <= baseticks; j++) 
					{
						for(int n = 1; n < SubDivisions; n++) 
						{
							float stepSubPerLine = stepsPerLine / SubDivisions;
							float currentWidth = j * stepsPerLine + (n * stepSubPerLine);
							gPath.StartFigure();
							gPath.AddLine(new PointF(0, currentWidth), new PointF(width, currentWidth));
							gPath.CloseFigure();
						}
					}
				}
			}
			else
			{
				// logarythmic scale
				if(parentAxis.Direction == Orientation.Horizontal)
				{
					// horizontal axis
					if(parentAxis.DisplayRange.Difference / baseticks > 1)
					{
						for(int j = 0; j <= baseticks; j++) 
						{
							for(int nn = 1; nn < parentAxis.DisplayRange.Difference / baseticks; nn++) 
							{
								float currentHeight = j * stepsPerLine + nn * (float)(stepsPerLine / (parentAxis.DisplayRange.Difference / baseticks));
								gPath.StartFigure();
								gPath.AddLine(new PointF(currentHeight, 0), new PointF(currentHeight, height));
								gPath.CloseFigure();
							}
						}
					}
					else
					{
						for(int j = 0; j <= baseticks; j++) 
						{
							for(int m = 1; m < SubDivisions; m++) 
							{

								// With 5 subdivisions, m = 1..4 gives log10 of 2, 4, 6 and 8,
								// about 0.30, 0.60, 0.78 and 0.90 of the division.
								float currentHeightLogarithmic = (float)System.Math.Log10((10f / SubDivisions * m));
								float currentHeight = j * stepsPerLine + currentHeightLogarithmic * stepsPerLine;
								gPath.StartFigure();
								gPath.AddLine(new PointF(currentHeight, 0), new PointF(currentHeight, height));
								gPath.CloseFigure();
							}
						}
					}
				}
				else
				{
					// vertical axis
					if(SubGridDivisions > 1)
					{
						if(SubGridDivisions < 10)
						{
							for(int j = 0; j <= baseticks; j++) 
							{
								for(int n = 1; n < SubGridDivisions; n++) 
								{
									float currentWidth = j * stepsPerLine + n * (stepsPerLine / SubGridDivisions);
									gPath.StartFigure();
									// Offsets are taken up from the bottom edge, so divisions
									// count upward like the axis values.
									gPath.AddLine(new PointF(0, height-currentWidth), new PointF(width, height-currentWidth));
									gPath.CloseFigure();
								}
							}
						}
					}
					else
					{
						for(int j = 0; j <= baseticks; j++) 
						{
							for(int m = 1; m < SubDivisions; m++) 
							{
								float currentWidthLogarithmic = (float)System.Math.Log10((10f / SubDivisions * m));
								float currentWidth = j * stepsPerLine + currentWidthLogarithmic * stepsPerLine;
								gPath.StartFigure();
								gPath.AddLine(new PointF(0, height-currentWidth), new PointF(width, height-currentWidth));
								gPath.CloseFigure();
							}	
						}
					}
				}
			}

			// The rebuilt path is in unit-square coordinates again, so the next Resize must map
			// from the unit square, not from the last canvas rectangle.
			DrawRectangle = new System.Drawing.Rectangle(0, 0, 100, 100);

			Invalidate();
		}

		/// <summary>
		/// Transforms the gPath to the canvas size.
		/// </summary>
		private void Resize()
		{
			// resize only if it's enabled
			if(!this.enabled) return;

			//validate parent
			if(parentCanvas != null) 
			{
				// This maps DrawRectangle onto the canvas by its upper-left, upper-right and
				// lower-left corners. Storing CanvasRect afterwards makes the next resize map the
				// already scaled path from the old canvas size to the new one.
				scaleMatrix = new System.Drawing.Drawing2D.Matrix(this.DrawRectangle, 
					new System.Drawing.Point[] {
												   parentCanvas.CanvasRect.Location,
												   new Point(parentCanvas.CanvasRect.Right, parentCanvas.CanvasRect.Top),
												   new Point(parentCanvas.CanvasRect.Left, parentCanvas.CanvasRect.Bottom)
											   });

				//store last rect
				DrawRectangle = parentCanvas.CanvasRect;
			}


			// The path is transformed in place, so gPath holds canvas coordinates from here on.
			gPath.Transform(scaleMatrix);

			Invalidate();
		}

		private void Invalidate()
		{
			// The canvas is repainted only for a visible grid that is still attached to an axis
			// and a canvas.
			if ((parentCanvas != null) && (parentAxis != null) && (this.Visible)) parentCanvas.Invalidate();
		}

		/// <summary>
		/// Paints the grid to a graphic object
		/// </summary>
		/// <param name="g">Graphics object to draw on</param>
		private void Paint(Graphics g)
		{
			try 
			{
				// paint only if it's visible
				if(visible & enabled)
				{
						// Grid lines are drawn without antialiasing, whatever mode other drawing
						// left on the shared Graphics.
						g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
						g.DrawPath(pen, gPath);
				}
			}
			catch (Exception ex)
			{
				// The exception is swallowed so the rest of the canvas still paints. Debug.Fail
				// reports it only in debug builds.
				Debug.Fail(ex.Message, ex.ToString());
			}
		}

		#region Disposing
		
		/// <summary>Gets whether the object has been disposed.</summary>
		public bool Disposed
		{
			get { return disposed; }
		}

		/// <summary>
		/// This method is called by .NET framework to cleanup. This method can be called by our
		/// programs too. It will release all resources by calling Dispose against those objects.
		/// If this method is called with this disposing set to false, the method
		/// was called by .NET framework's cleanup function.
		/// </summary>
		/// <param name="disposing"></param>
		protected virtual void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					if(parentAxis != null)
					{
						parentAxis.VisibleBaseTicksChanged -= new EventHandler(parentAxis_BaseTicksChanged);
						parentAxis.VisibleChangedEvent -= new EventHandler(ParentAxis_VisibleChangedEvent);
						parentAxis.EnabledChanged -= new EventHandler(ParentAxis_EnabledChanged);
						parentAxis.LogarithmicChanged -= new EventHandler(parentAxis_LogarithmicChanged);
					}
					ParentCanvas = null;
					if(pen != null) pen.Dispose();
					if(gPath != null) gPath.Dispose();
					if(scaleMatrix != null) scaleMatrix.Dispose();
				}
			}
			// The object is marked disposed on both paths, including the finalizer path, where
			// managed objects are left alone.
			disposed = true;
		}

		/// <summary>
		/// The Garbage Collector calls our Finalize method that cleans up unmanaged
		/// resources only, leaving the managed ones to be dealt with through IDisposable.
		/// </summary>
		~SubGrid()
		{
			Dispose(false);
		}

		/// <summary>
		/// User can call to Dispose to free all resources. This method calls the real
		/// dispose method with disposing set to true.
		/// </summary>
		public void Dispose() 
		{
			// The disposing parameter should be false when called from a finalizer, 
			// and true when called from the IDisposable.Dispose method. 
			// In other words, it is true when deterministically called 
			// and false when non-deterministically called.
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
