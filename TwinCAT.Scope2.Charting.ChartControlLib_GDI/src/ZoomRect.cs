/*
 * Draws the zoom selection as a translucent rectangle over the canvas. It hooks the canvas Paint
 * event in the constructor and unhooks it on Dispose. Setting ZoomRectangle or Visible invalidates
 * only the affected area, so the canvas repaints just that part.
 */
using System.Drawing;
using System;
using System.Windows.Forms;

namespace TwinCAT.Scope2.Charting.ChartControlLib_GDI
{
	class ZoomRect : IDisposable
	{
		private SolidBrush brush;
		private GdiChartCanvas parentCanvas;

		private bool visible;
		private Rectangle zoomRect;
		private Color color;

		protected bool disposed = false;

		internal ZoomRect(GdiChartCanvas parentCanvas)
		{
			this.parentCanvas = parentCanvas;
			parentCanvas.Paint +=new PaintEventHandler(parentCanvas_Paint);
			visible = true;

			// Alpha 100 of 255 keeps the series visible beneath the filled rectangle.
			color = Color.FromArgb(100,Color.Blue);
			brush = new SolidBrush(color);

		}
		public GdiChartCanvas ParentCanvas
		{
			get{return parentCanvas;}
		}
		private void parentCanvas_Paint(object sender, PaintEventArgs e)
		{
			if (visible)
			{
				e.Graphics.FillRectangle(brush,zoomRect);
			}
		}
		
		public bool Visible 
		{
			get{return visible;}
			set{visible = value;
				parentCanvas.Invalidate(zoomRect);
			}
		}
		public Rectangle ZoomRectangle
		{
			get{return zoomRect;}
			// Both the old and the new area are invalidated, so the old rectangle is erased and
			// the new one is drawn.
			set{parentCanvas.Invalidate(zoomRect);
				zoomRect = value;
				parentCanvas.Invalidate(zoomRect);
			}
		}

		/// <summary>
		/// be aware of Alpha-Wert
		/// </summary>
		public Color Color
		{
			get{return color;}
			set{
				color = value;
				brush = new SolidBrush(color);
			}
		}

		#region IDisposable Members

		public bool Disposed 
		{
			get { return disposed; }
		}

		protected virtual void Dispose(bool disposing)
		{
			if(!disposed)
			{
				if( disposing )
				{
					if (brush != null) 
						brush.Dispose();
					if (parentCanvas != null)
					{
						// The area is invalidated before unhooking, so the next repaint no longer
						// shows the rectangle.
						parentCanvas.Invalidate(zoomRect);
						parentCanvas.Paint -=new PaintEventHandler(parentCanvas_Paint);
					}
				}
			}
			disposed = true;
		}

		~ZoomRect()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
