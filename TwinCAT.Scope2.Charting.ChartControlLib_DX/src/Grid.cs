#pragma warning disable 414

using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Matrix = Microsoft.DirectX.Matrix;
using System.Collections.Generic;
using TwinCAT.Scope2.Charting.ChartingBase;
   

namespace TwinCAT.Scope2.Charting.ChartControlLib_DX
{

	public class Grid : IGrid, IDisposable
	{
		private bool					visible												= true;
		private bool					enabled												= true;
		private Microsoft.DirectX.Direct3D.Line gridLine;
		private int						lineWidth											= 1;
		private List<Vector3>			linePoints;
		private Matrix					Scale;

		private DxChartCanvas			parentCanvas;
		private Axis					parentAxis;

		internal Grid(Axis axis, DxChartCanvas canvas)
		{
			parentAxis										= axis;
			this.ParentCanvas								= canvas;

			if (axis.Grid == null)
			{
				color											= Color.DarkGray;
				pen												= new Pen(color, (float)lineWidth);
			}
				
			else
			{
				// Takes over the colour and a copy of the pen of the axis's existing grid.
				color											= axis.Grid.Color;
				pen												= (Pen)axis.Grid.Pen.Clone();
			}

			Scale											= new Matrix();
			// InitGridLine must run before SetGrid, because SetGrid fills the point list it
			// creates.
			InitGridLine();
			Resize();
			SetGrid();
			
			parentAxis.VisibleBaseTicksChanged				+= new EventHandler(parentAxis_BaseTicksChanged);
			ParentAxis.VisibleChangedEvent					+= new EventHandler(ParentAxis_VisibleChangedEvent);
			ParentAxis.EnabledChanged						+= new EventHandler(ParentAxis_EnabledChanged);
		}

		private void InitGridLine()
		{
			if(parentCanvas.Device == null) return;

			linePoints										= new List<Vector3>();
			gridLine										= new Microsoft.DirectX.Direct3D.Line(parentCanvas.Device);
			gridLine.Pattern								= 0x55555555;
			gridLine.PatternScale							= 1.0f;
		}

		internal DxChartCanvas ParentCanvas
		{
			get{return parentCanvas;}
			set
			{
				// Event handlers are detached only when the old canvas's chart no longer holds the
				// axis in either axis list. The axis reference is then dropped.
				if(parentCanvas != null)
				{
					if(parentAxis != null && !parentCanvas.ParentChart.XAxes.Contains(parentAxis) && !parentCanvas.ParentChart.YAxes.Contains(parentAxis))
					{
						parentAxis.VisibleBaseTicksChanged		-= new EventHandler(parentAxis_BaseTicksChanged);
						ParentAxis.VisibleChangedEvent			-= new EventHandler(ParentAxis_VisibleChangedEvent);
						ParentAxis.EnabledChanged				-= new EventHandler(ParentAxis_EnabledChanged);
						parentAxis								= null;
					}
				}

				parentCanvas									= value;
			}
		}


		/// <summary>
		/// ParentAxis
		/// </summary>
		public Axis ParentAxis
		{
			get{return parentAxis;}
		}

		//========== Visible Property

		/// <summary>
		/// Indicates whether the object will be visible
		/// </summary>
		public bool Visible
		{
			get{return visible;}
			set
			{
				if (visible != value)
				{
					visible									= value;
					OnVisibleChanged();
				}
			}
		}

		/// <summary>
		/// Visibility Changed Event. Will be raised when the Visible-Property changed.
		/// </summary>
		public event EventHandler VisibleChanged;

		/// <summary>
		/// Raise the VisibleChanged Event
		/// </summary>
		protected virtual void OnVisibleChanged()
		{
			if (VisibleChanged != null)
			{
				VisibleChanged(this, EventArgs.Empty);
			}

			if(parentCanvas != null) parentCanvas.Invalidate();
		}
		
		//========== Enabled Property

		/// <summary>
		/// Indicates whether the object is enabled
		/// </summary>
		public bool Enabled
		{
			get{return enabled;}
			set
			{
				if (enabled != value)
				{
					enabled									= value;
					OnEnabledChanged();
				}

				// Runs on every set, even when the value is unchanged.
				if(enabled) Resize();

				if(parentCanvas != null) parentCanvas.Invalidate();
			}
		}
		
		/// <summary>
		/// Enabled Changed Event. Will be raised when the Enabled-Property changed.
		/// </summary>
		public event EventHandler EnabledChanged;

		/// <summary>
		/// Raise the EnabledChanged Event
		/// </summary>
		protected internal virtual void OnEnabledChanged()
		{
			if (EnabledChanged != null)
			{
				EnabledChanged(this, EventArgs.Empty);
			}

			if(enabled)
			{
				Resize();
				SetGrid();
			}

			if(parentCanvas != null) parentCanvas.Invalidate();
		}

		//========== DashStyle Property

		private DashStyle				dashStyle;

		/// <summary>
		/// Gets or sets the DashStyle of the line used to draw the grid.
		/// </summary>
		public DashStyle DashStyle
		{
			get{return dashStyle;}
			set
			{
				if (dashStyle != value)
				{
					dashStyle								= value;
					OnDashStyleChanged();
				}
			}
		}
		
		/// <summary>
		/// DashStyle Changed Event. Will be raised when the DashStyle-Property changed.
		/// </summary>
		public event EventHandler DashStyleChanged;

		/// <summary>
		/// Raise the DashStyleChanged Event
		/// </summary>
		protected virtual void OnDashStyleChanged()
		{
			if (DashStyleChanged != null)
			{
				DashStyleChanged(this, EventArgs.Empty);
			}
			Invalidate();
		}

		//========== Color Property

		private Color					color;

		/// <summary>
		/// Gets or sets the color of the line used to draw the grid.
		/// </summary>
		public System.Drawing.Color Color
		{
			get{return color;}
			set
			{
				if (color != value)
				{
					color									= value;
					OnColorChanged();
				}
			}
		}
		
		/// <summary>
		/// Color Changed Event. Will be raised when the Color-Property changed.
		/// </summary>
		public event EventHandler ColorChanged;

		/// <summary>
		/// Raise the ColorChanged Event
		/// </summary>
		protected virtual void OnColorChanged()
		{
			pen.Color										= color;

			if (ColorChanged != null)
			{
				ColorChanged(this, EventArgs.Empty);
			}
			Invalidate();
		}

		//========== LineWidth Property

		/// <summary>
		/// Gets or sets the width of the line used to draw the grid.
		/// </summary>
		public int LineWidth
		{
			get{return lineWidth;}
			set
			{
				// Widths below 1 are raised to 1.
				if (value < 1) value						= 1;
				if (lineWidth != value)
				{
					lineWidth								= value;
					pen.Width								= (float)lineWidth;

					OnLineWidthChanged();
				}
			}
		}
		
		/// <summary>
		/// LineWidth Changed Event. Will be raised when the LineWidth-Property changed.
		/// </summary>
		public event EventHandler LineWidthChanged;

		/// <summary>
		/// Raise the LineWidthChanged Event
		/// </summary>
		protected virtual void OnLineWidthChanged()
		{
			// Without a device there is no line yet to take the width.
			if (gridLine != null)
			{
				gridLine.Width								= (float)lineWidth;
				// The dash pattern scales with the width, so dashes stay in proportion to thicker
				// lines.
				gridLine.PatternScale						= (float)lineWidth;
			}

			if (LineWidthChanged != null)
			{
				LineWidthChanged(this, EventArgs.Empty);
			}
			Invalidate();
		}

		private Pen						pen;
		/// <summary>
		/// Gets the pen used to draw the grid line.
		/// </summary>
		public Pen Pen
		{
			get{return pen;}
		}

		private void parentAxis_BaseTicksChanged(object sender, EventArgs e)
		{
			SetGrid();
		}

		private void ParentAxis_EnabledChanged(object sender, EventArgs e)
		{
			if(parentCanvas != null) parentCanvas.Invalidate();
		}

		private void ParentAxis_VisibleChangedEvent(object sender, EventArgs e)
		{
			if(parentCanvas != null) parentCanvas.Invalidate();
		}

		//========== IDisposable Members

		protected bool					disposed											= false;

		/// <summary>
		/// Indicates whether the object is disposed
		/// </summary>
		public bool Disposed
		{
			get{return disposed;}
		}

		protected virtual void Dispose(bool disposing)
		{
			if(!disposed)
			{
				// The pen is released only on an explicit Dispose. The Direct3D line is released
				// on both paths.
				if(disposing)
				{
					if (pen != null)
						pen.Dispose();
				}
				if (gridLine != null)
					gridLine.Dispose();
			}
			disposed										= true;
		}

		~Grid()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Lines are laid out in a fixed 0..1000 space, independent of pixel size, and Resize maps
		/// that space onto the plot area. With 10 visible ticks the spacing is 100, giving 11 lines
		/// and 22 points.
		/// </summary>
		private void SetGrid()
		{
			// When there is no device, InitGridLine has not created linePoints, so this exit must
			// come before the Clear.
			if(parentCanvas.Device == null) return;

			linePoints.Clear();
			// A disabled grid keeps an empty point list, so Render draws nothing.
			if(!enabled) return;

			int						visibleBaseTicks		= parentAxis.VisibleBaseTicks;
			float					canvasWidth				= 1000.0f;
			float					canvasHeight			= 1000.0f;
			float					tickSpacing				= canvasHeight/visibleBaseTicks;
			
			// The loops run to i equal to the tick count, so both edges of the range get a line.
			if(parentAxis.Direction == System.Windows.Forms.Orientation.Horizontal)
			{
				for (int i=0; i<=visibleBaseTicks; i++)
				{
					float				pos					= i*tickSpacing;
					linePoints.Add(new Vector3(pos, 0, 0));
					linePoints.Add(new Vector3(pos, canvasHeight, 0));
				}
			}
			else
			{
				for (int i=0; i<=visibleBaseTicks; i++)
				{
					float				pos					= i*tickSpacing;
					linePoints.Add(new Vector3(0, pos, 0));
					linePoints.Add(new Vector3(canvasWidth, pos, 0));
				}
			}
			Invalidate();
		}

		/// <summary>
		/// Main Rendering Method
		/// </summary>
		internal void Render()
		{
			if(linePoints.Count <= 1) return;
			if(!visible | !enabled) return;
			// Points are stored in pairs, one pair per grid line, so the loop steps by two.
			for(int i=0; i<linePoints.Count; i+=2)
			{
				gridLine.DrawTransform(new Vector3[] {linePoints[i], linePoints[i+1]}, Scale, color); 
			};
		}
		//==========================
		// internal Reset of the Grid
		//==========================
		/// <summary>
		/// Reset the Grid
		/// </summary>
		internal void Reset()
		{
			// Creates a new line object and point list for the current device, then rebuilds the
			// points.
			InitGridLine();
			SetGrid();
		}

		/// <summary>
		/// Repaints only while the axis is enabled and visible and the grid itself is visible.
		/// OnVisibleChanged bypasses this check so that hiding the grid still clears it from the
		/// screen.
		/// </summary>
		private void Invalidate()
		{
			if(	parentCanvas != null &&
				parentAxis != null && 
				parentAxis.Enabled && 
				parentAxis.Visible &&
				this.Visible)
				parentCanvas.Invalidate();
		}

		/// <summary>
		/// Scale is only refreshed while enabled, which is why enabling the grid calls Resize
		/// again.
		/// </summary>
		internal void Resize()
		{			
			if(enabled)
			{
				float					scaleX					= (float)parentCanvas.CanvasRect.Width / (float)parentCanvas.ClientRectangle.Width;
				float					scaleY					= (float)parentCanvas.CanvasRect.Height / (float)parentCanvas.ClientRectangle.Height;
				// Each Multiply puts the new matrix first, so the last line below is applied
				// first: scale by 0.002, shift by -1, then scale by the canvas-to-client ratio.
				Scale											= Matrix.Scaling(scaleX, scaleY, 1.0f);
				Scale											= Matrix.Multiply(Matrix.Translation(-1.0f, -1.0f, 0.0f), Scale);
				// For example, 0 maps to -1, 500 to 0 and 1000 to 1, before the plot area ratio is
				// applied.
				Scale											= Matrix.Multiply(Matrix.Scaling(0.002f, 0.002f, 1.0f), Scale);
			}

		}
	}
}
