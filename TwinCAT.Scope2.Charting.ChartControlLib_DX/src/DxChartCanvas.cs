/*
 * Hosts a Windows Forms canvas that draws a chart entirely with a Direct3D device. Series, grids,
 * subgrids, cursor lines and an optional zoom rectangle are kept by the canvas, and each renders
 * itself onto the shared device exposed by the Device property. InitD3D creates the device when
 * the control becomes visible. The device is disposed when the control is hidden, and recreated
 * when the client size or the monitor under the control changes. Each paint runs Render, which
 * checks the device's cooperative level and sets up a 10000 by 10000 coordinate space. It then
 * draws series, grids, subgrids, the zoom rectangle and cursors in that order, so later items lie
 * on top.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing.Printing;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using TwinCAT.Scope2.Charting.ChartingBase;
using System.Drawing;
using Cursor = TwinCAT.Scope2.Charting.ChartingBase.Cursor;

namespace TwinCAT.Scope2.Charting.ChartControlLib_DX
{
	/// <summary>
	/// A control that is used in the chart to draw the series the grid, and ...
	/// </summary>
	public class DxChartCanvas : ChartCanvasBase
	{
		#region private members

		/// <summary>
		/// Drawable layers created with this canvas; each renders and resizes through it, and all
		/// are disposed in OnHandleDestroyed.
		/// </summary>
		private List<SeriesBase> series = new List<SeriesBase>();
		private List<Grid> grids = new List<Grid>();
		private List<SubGrid> subGrids = new List<SubGrid>();
		
		private System.ComponentModel.IContainer components = null;
		private ZoomRect zoomRect;
		/// <summary>
		/// Cursor lines that wrap the chart's cursors; Render draws them last, so they lie over
		/// everything else.
		/// </summary>
		private List<CursorLine> cursors;

		//Direct3D
		private Device device;
		/// <summary>
		/// Kept so InitD3D can create the device and then reset it with the same settings.
		/// </summary>
		private PresentParameters presentParams;
		/// <summary>
		/// Index into Screen.AllScreens, passed as the adapter when the device is created and
		/// compared later to detect a move to another monitor.
		/// </summary>
		int activeScreen;

		#endregion

		#region construction and destruction
		internal DxChartCanvas(Chart parent) : base(parent)
		{
			cursors = new List<CursorLine>();

			// A device is only created for a visible control; otherwise OnVisibleChanged or
			// SetVisibleCore create it later.
			if (Visible)
				InitD3D();
		}

		#endregion

		#region overrides

		/// <summary>
		/// Releases each drawable's resources first and the device they were created on last.
		/// </summary>
		protected override void OnHandleDestroyed(EventArgs e)
		{
			base.OnHandleDestroyed (e);

			if (cursors != null)
			{
				foreach (CursorLine c in cursors)
				{
					c.Dispose();
				}
			}

			if (grids != null)
			{
				foreach (Grid g in grids)
				{
					g.Dispose();
				}
			}

			if (subGrids != null)
			{
				foreach (SubGrid sg in subGrids)
				{
					sg.Dispose();
				}
			}

			if (series != null)
			{
				foreach (SeriesBase s in series)
				{
					s.Dispose();
				}
			}

			if (zoomRect != null)
				zoomRect.Dispose();

			if (device != null) device.Dispose();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// All drawing goes through Direct3D; base.OnPaint runs afterwards to raise the Paint
			// event.
			Render();
			base.OnPaint(e);
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			base.OnPaintBackground (e);
		}

		/// <summary>
		/// Series receive the new plotting rectangle directly, while grids and subgrids resize
		/// without arguments.
		/// </summary>
		protected override void OnCanvasRectChanged()
		{
			base.OnCanvasRectChanged();

			foreach (SeriesBase s in series)
			{
				s.Resize(CanvasRect);
			}

			foreach (Grid g in grids)
			{
				g.Resize();
			}

			foreach (SubGrid sg in subGrids)
			{
				sg.Resize();
			}
		}
		#endregion

		#region implementing abstract base

		/// <summary>
		/// Creates the series for the requested type, registers it for rendering and resizing, and
		/// repaints.
		/// </summary>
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
			Grid grid = new Grid(axis, this);

			grids.Add(grid);

			Invalidate();

			return grid;
		}

		/// <summary>
		/// Unlinks the grid from this canvas before dropping it from the list; returns false when
		/// it was not registered.
		/// </summary>
		public override bool RemoveGrid(IGrid grid)
		{
			(grid as Grid).ParentCanvas = null;

			return grids.Remove(grid as Grid);
		}

		public override ISubGrid AddSubGrid(Axis axis)
		{
			SubGrid subGrid = new SubGrid(axis, this);

			subGrids.Add(subGrid);

			Invalidate();

			return subGrid;
		}

		/// <summary>
		/// Unlinks the subgrid from this canvas before dropping it; returns false when it was not
		/// registered.
		/// </summary>
		public override bool RemoveSubGrid(ISubGrid grid)
		{
			(grid as SubGrid).ParentCanvas = null;

			return subGrids.Remove(grid as SubGrid);
		}

		#endregion

		/// <summary>
		/// Converts a pixel offset into the 10000-unit drawing space; y is negated because screen y
		/// grows downward while drawing y grows upward. Example: x = 50 on a 500-pixel-wide canvas
		/// gives 50 * 10000 / 500 = 1000.
		/// </summary>
		protected override void SetPanning(int x, int y, bool redraw)
		{
			float xPanning = x * 10000f / CanvasRect.Width;
			float yPanning = -y * 10000f / CanvasRect.Height;

			foreach (SeriesBase s in series)
			{
				s.XPanning = xPanning;
				s.YPanning = yPanning;
			}

			if (redraw)
				Invalidate();
		}

		/// <summary>
		/// A zero-size rectangle removes the overlay; any other rectangle creates the overlay on
		/// first use and moves it.
		/// </summary>
		protected override void SetZoom(Rectangle rect)
		{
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
				if (zoomRect == null)
					zoomRect = new ZoomRect(this);

				zoomRect.ZoomRectangle = rect;
			}
		}

		#region Cursors

		public override void AddCursor(Cursor cursor)
		{
			cursors.Add(new CursorLine(this, cursor));
			Invalidate();
		}

		public override bool RemoveCursor(Cursor cursor)
		{
			// Matches by reference; the object casts keep any overloaded == on Cursor out of the
			// comparison.
			CursorLine cl = cursors.Find(delegate(CursorLine cur) { return (object)cur.Cursor == (object)cursor; });

			if (cl == null)
				return false;

			// Links to the cursor and canvas are cleared before disposal; then the entry is
			// dropped and the canvas repainted.
			cl.Cursor = null;
			cl.ParentCanvas = null;
			cl.Dispose();

			cursors.Remove(cl);

			Invalidate();
			return true;
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Exceptions from the base resize are reported in debug builds and swallowed in all
		/// builds.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			try
			{
				base.OnResize(e);
			}
			catch (Exception ex)
			{
				Debug.Fail(ex.Message, ex.ToString());
			}
		}
		#endregion



		#region Direct3D Funcs

		#region properties

		internal Device Device
		{
			get 
			{
				return device;
			}
		}
		#endregion

		#region init

		private void InitD3D()
		{
			try 
			{
				// Opaque painting without double buffering leaves the whole client area to
				// Direct3D, so WinForms does not paint a background over the rendered frame.
				SetStyle(ControlStyles.AllPaintingInWmPaint, true);
				SetStyle(ControlStyles.OptimizedDoubleBuffer, false);
				SetStyle(ControlStyles.Opaque, true);
				
				SetStyle(ControlStyles.CacheText, true);

				// Monitor locks are reentrant, so this also works when InitD3D is called from
				// inside the lock in OnVisibleChanged.
				lock(this) 
				{
					if ((device != null) && (!device.Disposed))
						device.Dispose();

					SetPresentParameter();

					activeScreen = GetActiveScreen();

					// FpuPreserve stops Direct3D from switching the FPU to single precision for
					// the rest of the process.
					CreateFlags flags = CreateFlags.SoftwareVertexProcessing | CreateFlags.MultiThreaded | CreateFlags.FpuPreserve;
					device = new Device(activeScreen, DeviceType.Hardware, this, flags, 
					                    new PresentParameters[]{presentParams});
				}

				device.DeviceLost+=new System.EventHandler(device_DeviceLost);
				device.DeviceReset+=new System.EventHandler(device_DeviceReset);
				device.DeviceResizing+=new System.ComponentModel.CancelEventHandler(device_DeviceResizing);

				// The explicit Reset raises DeviceReset, whose handler applies SetRenderStates;
				// ResetSubDraws then tells each drawable about the new device.
				device.Reset(new PresentParameters[]{presentParams});

				ResetSubDraws();
			} 
			catch (Exception e)
			{
				// Any failure during setup surfaces as one exception that wraps the cause.
				throw new Exception("Error on initializing DirectX-Device.",e);
			}
		}

		protected virtual void SetPresentParameter()
		{
			presentParams = new PresentParameters();
			// Presents windowed into this control; Copy keeps the back buffer contents after
			// Present.
			presentParams.Windowed = true;
			presentParams.SwapEffect = SwapEffect.Copy;
		}

		/// <summary>
		/// Sets up a flat 2D pipeline: no culling, depth test, alpha test, dithering or point
		/// sprites, with standard alpha blending for drawables that enable AlphaBlendEnable. Each
		/// state is written only when it differs.
		/// </summary>
		protected virtual void SetRenderStates()
		{
			if (Device.RenderState.CullMode != Cull.None)
				Device.RenderState.CullMode = Cull.None;
			if (Device.RenderState.ShadeMode != ShadeMode.Gouraud)
				Device.RenderState.ShadeMode = ShadeMode.Gouraud;
			if (Device.RenderState.ZBufferEnable)
				Device.RenderState.ZBufferEnable = false;
			if (Device.RenderState.AlphaTestEnable)
				Device.RenderState.AlphaTestEnable = false;
			if (Device.RenderState.DitherEnable)
				Device.RenderState.DitherEnable = false;
			if (Device.RenderState.PointSpriteEnable)
				Device.RenderState.PointSpriteEnable = false;
			if (Device.RenderState.PointScaleEnable)
				Device.RenderState.PointScaleEnable = false;

			if (Device.RenderState.SourceBlend != Blend.SourceAlpha)
				Device.RenderState.SourceBlend = Blend.SourceAlpha;
			if (Device.RenderState.DestinationBlend != Blend.InvSourceAlpha)
				Device.RenderState.DestinationBlend = Blend.InvSourceAlpha;
			//fix at highlighting issue with lights & colorarrays
			if (device.RenderState.AmbientMaterialSource != ColorSource.Material)
				device.RenderState.AmbientMaterialSource = ColorSource.Material;
		}

		/// <summary>
		/// The camera looks along +z at an orthographic 10000 by 10000 volume centred on the
		/// origin. The world transform shifts drawing coordinates from 0..10000 to -5000..5000,
		/// then scales them by the canvas-to-client ratio. Example: a canvas width of 400 in a
		/// client width of 500 gives an x scale of 0.8, so x = 10000 maps to 4000.
		/// </summary>
		protected virtual void SetMatrices()
		{
			//Setting camera
			device.Transform.View = Matrix.LookAtLH(new Vector3(0,0,-5), new Vector3(0,0,0), new Vector3(0,1,0));
			device.Transform.Projection = Matrix.OrthoLH(10000, 10000, -5, 5);
			device.Transform.World = Matrix.Multiply(
				Matrix.Translation(-5000, -5000, 0)
				,Matrix.Scaling((float)CanvasRect.Width/ClientRectangle.Width, (float)CanvasRect.Height/ClientRectangle.Height, 1)
				);
		}
         
		/// <summary>
		/// Lighting stays on with white ambient light; ZoomRect switches lighting off while it
		/// draws its vertex colours.
		/// </summary>
		protected virtual void SetupLights()
		{
			Device.RenderState.Lighting = true;
			Device.RenderState.Ambient = Color.White;
		}

		private bool AttemptRecovery()
		{
			// This value is never read, because CheckCooperativeLevel assigns hr through the out
			// parameter.
			int hr = unchecked((int)0x8876086C);

			try 
			{
				device.CheckCooperativeLevel(out hr);

				// A device that reports not reset is recreated in full, and a cooperative device
				// needs nothing. Any other code, or an exception, returns false, and Render skips
				// the frame.
				switch (hr) 
				{
					case ((int)ResultCode.DeviceNotReset): // 0x88760869
						InitD3D();
						return true;
					case ((int)ResultCode.Success): // 0x00000000
						return true;
				}
			}
			catch (Exception)
			{}

			return false;
		}

		/// <summary>
		/// True only when the cooperative level reports success, which is 0.
		/// </summary>
		private bool CheckDevice()
		{
			int hr;
			device.CheckCooperativeLevel(out hr);
			return (hr == 0);
		}


		#endregion

		#region render

		private void Render()
		{
			try
			{
				// Nothing is drawn while the control is hidden, because the device is then
				// disposed or null.
				if (device == null || device.Disposed)
					return;

				//check device status
				if (!CheckDevice())
				{
					if (!AttemptRecovery())
						return;
				}

				//clear
				device.Clear( ClearFlags.Target, BackColor, 1.0f, 0);

				device.BeginScene();

				//set format
				device.VertexFormat = VertexFormats.Position;

				// Matrices and lights are set every frame, so a change in canvas or client size
				// takes effect on the next paint.
				SetMatrices();
				SetupLights();

				//perform drawing
				foreach (SeriesBase s in series)
				{
					s.Render();
				}

				foreach (Grid grid in grids)
				{
					grid.Render();
				}

				foreach (SubGrid sg in subGrids)
				{
					sg.Render();
				}

				if (zoomRect != null)
					zoomRect.Render();

				foreach (CursorLine cl in cursors)
				{
					cl.Render();
				}

				// EndScene is only called while the device is still cooperative; Present runs
				// either way.
				if (CheckDevice())
					device.EndScene();

				//present
				device.Present();
			}
			catch (Exception)
			{
				// On any failure the scene is closed if possible, and the frame is dropped.
				try
				{
					device.EndScene();
				}
				catch (Exception)
				{}
			}
		}


		private void device_DeviceLost(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Render states are lost on a reset, so they are reapplied here.
		/// </summary>
		private void device_DeviceReset(object sender, System.EventArgs e)
		{
			SetRenderStates();
		}

		/// <summary>
		/// Cancels the automatic back-buffer resize while the client area is empty or the control
		/// is hidden, so the device is never reset to zero size.
		/// </summary>
		private void device_DeviceResizing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (ClientRectangle.Width <= 0 || ClientRectangle.Height <= 0)
				e.Cancel = true;
			
			if (!Visible)
				e.Cancel = true;
		}

		#endregion

		#region Window Methods

		protected override void OnVisibleChanged (EventArgs e)
		{
			base.OnVisibleChanged(e);

			// Showing the control creates the device, or recreates it when the viewport no longer
			// matches the client size; hiding it disposes the device.
			lock(this) 
			{
				if (Visible)
				{
					//device may be null
					if (device == null || device.Disposed)
						InitD3D();
					else
					{
						//recognize new clientsize
						if (device.Viewport.Width != ClientRectangle.Width 
							|| device.Viewport.Height != ClientRectangle.Height)
						{
							InitD3D();
						}

						device.Reset(new PresentParameters[]{device.PresentationParameters});
					}
				}
				else
				{
					if (device != null)
					{
						device.Dispose();
						device = null;
					}
				}
			}
		}

		/// <summary>
		/// Disposes the device as soon as the control is hidden and creates one when it is shown
		/// without a device.
		/// </summary>
		protected override void SetVisibleCore (bool value)
		{
			base.SetVisibleCore (value);
			
			if(!value)
			{//this virtual class is fully rendered by directx so we have to dispose not to affect the other renderprocess!
				if (device != null && !device.Disposed)
				{
					device.Dispose();
					device = null;
				}
			} 
			else
			{
				if (device == null)
					InitD3D();
			}
		}

		#endregion

		/// <summary>
		/// Tells each series, grid, subgrid and cursor line that the device was created again; the
		/// zoom rectangle is not included.
		/// </summary>
		private void ResetSubDraws()
		{
			foreach (SeriesBase s in series)
			{
				s.Reset();
			}

			foreach (Grid grid in grids)
			{
				grid.Reset();
			}

			foreach (SubGrid sg in subGrids)
			{
				sg.Reset();
			}

			foreach (CursorLine cl in cursors)
			{
				cl.Reset();
			}
		}

		protected override void InitLayout()
		{
			base.InitLayout();

			// Move tracking is only needed when more than one monitor is attached.
			if (ParentForm != null && SystemInformation.MonitorCount > 1)
				ParentForm.Move += new EventHandler(ParentForm_Move);

			// Recreates the device if the control now sits on a different screen from the one the
			// device was created for.
			if (activeScreen != GetActiveScreen() && Visible)
				InitD3D();
		}

		private void ParentForm_Move(object sender, EventArgs e)
		{
			//Since Chart is a custom ViewChart a lot of methods cannot be overridden in
			//a way that could recognize moveevents. So DxChartCanvas recognizes the event
			//here and reinitializes the device when the screen has changed
			
			if (!Visible)
				return;

			if (activeScreen == GetActiveScreen())
			{
				return;
			}

			// The canvas moved to another monitor, so the device is recreated on that monitor's
			// adapter index.
			InitD3D();
		}

		/// <summary>
		/// Returns the index in Screen.AllScreens of the screen that holds the control's top-left
		/// corner. Returns 0 without a parent form or when no entry matches.
		/// </summary>
		private int GetActiveScreen()
		{
			if (ParentForm == null)
				return 0;

			Point locationOfCanvasOnScreen = PointToScreen(Point.Empty);
			Screen activeScreen = Screen.FromPoint(locationOfCanvasOnScreen);

			for (int i = 0; i < Screen.AllScreens.Length; i++)
			{
				if (activeScreen.Equals(Screen.AllScreens[i]))
					return i;
			}

			return 0;
		}

		/// <summary>
		/// Only disposes the designer container; Direct3D resources are released in
		/// OnHandleDestroyed and when the control is hidden.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			//
			// DxChartCanvas
			//
			this.components = new System.ComponentModel.Container();
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		}
		#endregion

		#endregion

		#region Methods

		private delegate void ResetDelegate(object o);
		#endregion
	}
}
