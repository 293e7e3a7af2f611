/*
 * Draws one chart cursor as a straight line across the canvas rectangle. A CursorLine listens to
 * its Cursor and to its GdiChartCanvas. Any cursor change triggers a repaint. Position, direction
 * or canvas-rectangle changes first recompute the two cached end points. The line is drawn from
 * the canvas Paint event with the cursor's own pen.
 */
using System.Drawing;
using System;
using System.Windows.Forms;
using TwinCAT.Scope2.Charting.ChartingBase;

namespace TwinCAT.Scope2.Charting.ChartControlLib_GDI
{
	class CursorLine: IDisposable
	{
		/// <summary>
		/// End points in canvas pixels, cached by SetPoints so that Paint only draws.
		/// </summary>
		private PointF point1;
		private PointF point2;

		private TwinCAT.Scope2.Charting.ChartingBase.Cursor cursor;

		private GdiChartCanvas parentCanvas;

		protected bool disposed = false;

		internal CursorLine(GdiChartCanvas parentCanvas, TwinCAT.Scope2.Charting.ChartingBase.Cursor cursor)
		{
			// Both properties are assigned before SetPoints, because it reads the cursor's
			// direction and position and the canvas rectangle.
			Cursor = cursor;
			ParentCanvas = parentCanvas;
			SetPoints();
		}


		#region Properties

		internal TwinCAT.Scope2.Charting.ChartingBase.Cursor Cursor
		{
			get { return cursor; }
			set 
			{
				// Handlers come off the old cursor before the new one is hooked, so a replaced or
				// nulled cursor no longer moves or repaints this line; RemoveCursor relies on
				// setting null here.
				if (cursor != null)
				{
					cursor.PositionChanged -= new EventHandler(cursor_PositionChanged);
					cursor.VisibleChanged -= new EventHandler(cursor_VisibleChanged);
					cursor.LineWidthChanged -= new EventHandler(cursor_LineWidthChanged);
					cursor.DirectionChanged -= new EventHandler(cursor_DirectionChanged);
					cursor.DashStyleChanged -= new EventHandler(cursor_DashStyleChanged);
					cursor.ColorChanged -= new EventHandler(cursor_ColorChanged);
				}
				cursor = value;
				if (cursor != null)
				{
					cursor.PositionChanged += new EventHandler(cursor_PositionChanged);
					cursor.VisibleChanged += new EventHandler(cursor_VisibleChanged);
					cursor.LineWidthChanged += new EventHandler(cursor_LineWidthChanged);
					cursor.DirectionChanged += new EventHandler(cursor_DirectionChanged);
					cursor.DashStyleChanged += new EventHandler(cursor_DashStyleChanged);
					cursor.ColorChanged += new EventHandler(cursor_ColorChanged);
				}
			}
		}
		private void cursor_ColorChanged(object sender, EventArgs e)
		{
			parentCanvas.Invalidate();
		}
		private void cursor_DashStyleChanged(object sender, EventArgs e)
		{
			parentCanvas.Invalidate();
		}
		private void cursor_DirectionChanged(object sender, EventArgs e)
		{
			parentCanvas.Invalidate();
			SetPoints();
		}
		private void cursor_LineWidthChanged(object sender, EventArgs e)
		{
			parentCanvas.Invalidate();
		}
		private void cursor_VisibleChanged(object sender, EventArgs e)
		{
			parentCanvas.Invalidate();
		}
		private void cursor_PositionChanged(object sender, EventArgs e)
		{
			// Points are recomputed before invalidating, so the queued repaint draws at the new
			// position.
			SetPoints();
			parentCanvas.Invalidate();
		}

		internal GdiChartCanvas ParentCanvas
		{
			get { return parentCanvas; }
			set 
			{
				// This swap works like the one in Cursor; unhooking Paint is what stops a detached
				// line from drawing.
				if (parentCanvas != null)
				{
					parentCanvas.Paint -= new PaintEventHandler(parentCanvas_Paint);
					parentCanvas.CanvasRectChanged -= new EventHandler(parentCanvas_CanvasRectChanged);
				}
				parentCanvas = value;
				if (parentCanvas != null)
				{
					parentCanvas.Paint += new PaintEventHandler(parentCanvas_Paint);
					parentCanvas.CanvasRectChanged += new EventHandler(parentCanvas_CanvasRectChanged);
				}
			}
		}
		private void parentCanvas_CanvasRectChanged(object sender, EventArgs e)
		{
			SetPoints();
		}
		
		private void parentCanvas_Paint(object sender, PaintEventArgs e)
		{
			// Reads cursor without a null check, so the canvas should only be attached while a
			// cursor is set.
			if (cursor.Visible)
			{
				e.Graphics.DrawLine(cursor.Pen,point1,point2);
			}

		}

		#endregion
		

		#region private methodes
		
		/// <summary>
		/// Position acts as a fraction of the canvas rectangle. Horizontal: y counts up from the
		/// bottom, e.g. Top 10, Height 200, Position 0.25 gives y = 10 + 200 - 50 = 160, spanning
		/// Left to Right. Vertical: x = Left + Width * Position, spanning Top to Bottom.
		/// </summary>
		private void SetPoints()
		{
			if (cursor.Direction == CursorDirection.Horizontal)
			{
				float d = parentCanvas.CanvasRect.Top + 
					parentCanvas.CanvasRect.Height - 
					parentCanvas.CanvasRect.Height * cursor.Position;
				
				point1 = new PointF(
					parentCanvas.CanvasRect.Left,
					d);
				point2 = new PointF(
					parentCanvas.CanvasRect.Right,
					d);
			}
			else
			{
				float d = parentCanvas.CanvasRect.Left + 
					parentCanvas.CanvasRect.Width * cursor.Position;
				
				point1 = new PointF(
					d,
					parentCanvas.CanvasRect.Top);
				point2 = new PointF(
					d,
					parentCanvas.CanvasRect.Bottom);
			}


		}


		#endregion


		#region IDisposable Members

		public bool Disposed 
		{
			get { return disposed; }
		}

		/// <summary>
		/// The cursor is disposed only on an explicit Dispose; the finalizer path just marks this
		/// object disposed.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if(!disposed)
			{
				if( disposing )
				{
					if (cursor != null) 
						cursor.Dispose();
				}
			}
			disposed = true;
		}

		~CursorLine()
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
