/*
 * Draws the chart with GDI+ into an off-screen buffer that it manages itself. The canvas keeps the
 * series, grids, sub-grids and cursor lines it creates through the Add methods; the Remove methods
 * detach them and drop them. OnPaint clears the buffer, paints every series, lets the Paint
 * handlers draw on top and then copies the frame to the screen. Panning is passed to every series
 * in their 0..10000 units.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Collections.Generic;
using TwinCAT.Scope2.Charting.ChartingBase;

namespace TwinCAT.Scope2.Charting.ChartControlLib_GDI
{
	/// <summary>
	/// Basic Canvas for drawing
	/// </summary>
	public class GdiChartCanvas : ChartCanvasBase
	{
		private Brush backBrush;

		private BufferedGraphicsContext context;
		private BufferedGraphics		grafx;

		private ZoomRect zoomRect;

		List<SeriesBase> series = new List<SeriesBase>();
		List<Grid> grids = new List<Grid>();
		List<SubGrid> subGrids = new List<SubGrid>();
		List<CursorLine> cursors;

		internal GdiChartCanvas(Chart parent) : base (parent)
		{
			backBrush = new SolidBrush(BackColor);
			cursors = new List<CursorLine>();
			InitGfx();
		}

		private void InitGfx()
		{
			try
			{
				// The control is Opaque and its built-in double buffering is off, because OnPaint
				// fills the background and buffers the frame itself.
				SetStyle(ControlStyles.AllPaintingInWmPaint, true);
				SetStyle(ControlStyles.OptimizedDoubleBuffer, false);
				SetStyle(ControlStyles.Opaque, true);
				SetStyle(ControlStyles.CacheText, true);
				context = BufferedGraphicsManager.Current;
				// The context reuses a buffer only up to MaximumBuffer; one pixel more than the
				// control keeps a full-size buffer within that limit.
				context.MaximumBuffer = new Size(this.Width + 1, this.Height + 1);
				grafx = context.Allocate(CreateGraphics(), new Rectangle(0, 0, this.Width, this.Height));
			}
			catch (System.Exception)
			{
			}
		}

		private void ResetGrafix()
		{
			try
			{
				context.MaximumBuffer = new Size(this.Width + 1, this.Height + 1);
				if(grafx != null)
				{
					grafx.Dispose();
					grafx = null;
				}
				grafx = context.Allocate(CreateGraphics(), new Rectangle(0, 0, this.Width, this.Height));
			}
			catch (System.Exception)
			{
			}
		}

		protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
				if(grafx != null) 
					grafx.Dispose();
				if (context != null)
					context.Invalidate();
				if (backBrush != null) 
					backBrush.Dispose();

				if (cursors != null)
				{
					foreach (CursorLine item in cursors)
					{
						item.Dispose();
					}
				}
				if (grids != null)
				{
					foreach (Grid item in grids)
					{
						item.Dispose();
					}
				}
				if (series != null)
				{
					foreach (SeriesBase item in series)
					{
						item.Dispose();
					}
				}
				if (zoomRect != null) zoomRect.Dispose();
			}
			base.Dispose( disposing );
		}
#region Events

		protected override void OnPaint(PaintEventArgs e)
		{
			PaintEventArgs drawArgs = new PaintEventArgs(grafx.Graphics, e.ClipRectangle);
			// Only the clip rectangle is cleared, since Opaque stops the control from erasing its
			// background.
			grafx.Graphics.FillRectangle(backBrush, e.ClipRectangle);

			try
			{
				foreach (SeriesBase item in series)
				{
					// An exception from one series is swallowed, so the other series and the
					// overlays still draw.
					try
					{
						item.Paint(grafx.Graphics);
					}
					catch (Exception ex)
					{}
				}
			}
			catch (Exception ex)
			{}

			// Paint is raised with the buffer's Graphics, so the CursorLine and ZoomRect handlers
			// draw over the series before Render copies the finished frame.
			base.OnPaint (drawArgs);
			grafx.Render(e.Graphics);
		}

		protected override void OnCanvasRectChanged()
		{
			base.OnCanvasRectChanged ();
			foreach (SeriesBase item in series)
			{
				// Each series rebuilds its scale matrix for the new rectangle.
				item.Resize(CanvasRect);
			}
		}
		protected override void OnResize(EventArgs e)
		{
			// The buffer is reallocated at the new size before base handling, so later paints
			// cover the whole control.
			ResetGrafix();
			base.OnResize (e);
		}

		protected override void OnBackColorChanged(EventArgs e)
		{
			backBrush = new SolidBrush(BackColor);
			base.OnBackColorChanged (e);
		}

#endregion

#region Publice interface methodes

		public override ISeries AddSeries(SeriesTypes type)
		{
			SeriesBase newSeries = null;
			switch (type)
			{
				case SeriesTypes.Line:
					newSeries = new LineSeries(this);
					break;
				case SeriesTypes.Bar:
					newSeries = new BarSeries(this);
					break;
				case SeriesTypes.Stair:
					newSeries = new StairLineSeries(this);
					break;
			}

			series.Add(newSeries);
			Invalidate();
			return newSeries;
		}

		public override void RemoveSeries(ISeries series)
		{
			this.series.Remove(series as SeriesBase);
			Invalidate();
		}

		public override IGrid AddGrid(Axis axis)
		{
			Grid newGrid = new Grid(axis,this);
			grids.Add(newGrid);
			return newGrid;
		}

		public override bool RemoveGrid(IGrid grid)
		{
			(grid as Grid).ParentCanvas = null;
			return grids.Remove(grid as Grid);
		}

		public override ISubGrid AddSubGrid(Axis axis)
		{
			SubGrid newGrid = new SubGrid(axis,this);
			subGrids.Add(newGrid);
			return newGrid;
		}

		public override bool RemoveSubGrid(ISubGrid grid)
		{
			(grid as SubGrid).ParentCanvas = null;
			return subGrids.Remove(grid as SubGrid);
		}

		protected override void SetPanning(int x, int y, bool redraw)
		{
			// Pixel offsets become 0..10000 series units: with Width 500, x = 50 gives 50 * 10000
			// / 500 = 1000, a tenth of the range.
			float xPan = x * 10000f/CanvasRect.Width;
			//wegen korrektem Verhalten der y-Achse (Negativ dann ins Positive, Positiv nach unten) muss negiert werden
			float yPan = -y * 10000f/CanvasRect.Height;
			foreach (SeriesBase item in series)
			{
				item.XPanning = xPan;
				item.YPanning = yPan;
			}
			if (redraw)
				Invalidate();
		}

		protected override void SetZoom(Rectangle rect)
		{
			// An empty rectangle removes the overlay, and disposing ZoomRect invalidates its area.
			// Otherwise a single ZoomRect is created lazily and moved.
			if (rect.Width == 0 && rect.Height == 0)
			{
				if (zoomRect != null)
				{
					zoomRect.Dispose();
					zoomRect = null;
				}
			}
			else
			{
				if (zoomRect == null) zoomRect = new ZoomRect(this);
				zoomRect.ZoomRectangle = rect;
			}
		}

		public override void AddCursor(TwinCAT.Scope2.Charting.ChartingBase.Cursor cursor)
		{
			cursors.Add(new CursorLine(this,cursor));
			Invalidate();
		}
		public override bool RemoveCursor(TwinCAT.Scope2.Charting.ChartingBase.Cursor cursor)
		{
			// Matches by Cursor reference; with duplicates, only the first line is removed.
			CursorLine cursorLine = cursors.Find(delegate(CursorLine c) { return c.Cursor == cursor; });
			if (cursorLine == null) 
				return false;
			else
			{
				// Nulling both properties unhooks the line from cursor and canvas events, so it
				// stops drawing; the Cursor itself is not disposed.
				cursorLine.Cursor = null;
				cursorLine.ParentCanvas = null;
				cursors.Remove(cursorLine);
				Invalidate();
				return true;
			}
		}
#endregion
	}
}
