/*
 * Draws the translucent zoom-selection rectangle as a two-triangle quad stored in a vertex buffer
 * on the canvas's device. Setting ZoomRectangle converts pixel coordinates into the canvas's
 * 10000-unit drawing space, refills the buffer and repaints. DxChartCanvas.Render calls Render
 * each frame until the canvas disposes the object.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Drawing;

namespace TwinCAT.Scope2.Charting.ChartControlLib_DX
{
	/// <summary>
	/// Summary description for ZoomRect.
	/// </summary>
	class ZoomRect : IDisposable
	{
		#region fields

		protected bool disposed = false;
		private VertexBuffer pane;
		private bool visible;
		/// <summary>
		/// Edges in drawing units, 0..10000 across the canvas, with y increasing upward.
		/// </summary>
		private float left, right, bottom, top;
		private Rectangle zoomRect;
		private Color color;
		private DxChartCanvas parentCanvas;
		#endregion

		#region public methods

		internal ZoomRect(DxChartCanvas parentCanvas)
		{
			this.parentCanvas = parentCanvas;

			// An alpha of 100 out of 255 makes the pane translucent under the canvas's
			// SourceAlpha/InvSourceAlpha blending.
			color = Color.FromArgb(100, Color.Blue);
			visible = true;
			// Four vertices for one triangle strip; the managed pool keeps the buffer contents
			// across device resets.
			pane = new VertexBuffer( typeof(CustomVertex.PositionColored), 4, parentCanvas.Device, 
				Usage.WriteOnly, CustomVertex.PositionColored.Format, Pool.Managed);
		}

		#endregion

		#region properties
		public DxChartCanvas ParentCanvas
		{
			get
			{
				return parentCanvas;
			}
		}

		public bool Visible 
		{
			get 
			{
				return visible;
			}
			set
			{
				visible = value;
				// Only the area of the rectangle is repainted.
				parentCanvas.Invalidate(zoomRect);
			}
		}

		public Rectangle ZoomRectangle 
		{
			get 
			{
				return zoomRect;
			}
			set
			{
				// Example: Left 60, Margin.Left 10 and a canvas width of 500 give left = 50 *
				// 10000 / 500 = 1000. Vertical edges are flipped: Bottom 300 with Margin.Bottom 0
				// on a 400-pixel canvas gives bottom = 100 * 25 = 2500.
				zoomRect = value;

				left = (zoomRect.Left - parentCanvas.Margin.Left)
					* 10000f / parentCanvas.CanvasRect.Width;

				right = (zoomRect.Right - parentCanvas.Margin.Left)
					* 10000f / parentCanvas.CanvasRect.Width;

				bottom = (parentCanvas.CanvasRect.Height - zoomRect.Bottom + parentCanvas.Margin.Bottom)
					* 10000f / parentCanvas.CanvasRect.Height;

				top = (parentCanvas.CanvasRect.Height - zoomRect.Top + parentCanvas.Margin.Top)
					* 10000f / parentCanvas.CanvasRect.Height;

				FillPane();
				parentCanvas.Invalidate();
			}
		}

		public Color Color
		{
			get 
			{
				return color;
			}
			set
			{
				color = value;
				FillPane();
				parentCanvas.Invalidate();
			}
		}

		#endregion

		#region D3D

		private void FillPane()
		{
			// Without a device nothing is written, and the buffer keeps its previous vertices.
			if (parentCanvas.Device == null)
				return;

			int colorInt = color.ToArgb();

			CustomVertex.PositionColored[] vertices = new CustomVertex.PositionColored[4]; 

			//  (1)-----(3)
			//   |     / |
			//   |    /  |
			//   |   /   |
			//  (0)-----(2)

			//0:
			vertices[0] =
				new CustomVertex.PositionColored( left, bottom, 0, colorInt);

			//1:
			vertices[1] =
				new CustomVertex.PositionColored( left, top, 0, colorInt);

			//2:
			vertices[2] =
				new CustomVertex.PositionColored(right, bottom, 0, colorInt);

			//3:
			vertices[3] =
				new CustomVertex.PositionColored(right, top, 0, colorInt);

			// Overwrites all four vertices at once.
			pane.SetData(vertices, 0, LockFlags.None);
		}

		public void Render()
		{
			if (!disposed)
			{
				if (visible)
				{
					Device m_Device = parentCanvas.Device;

					// Blending makes the pane see-through, and lighting is off so vertex colours
					// are used; both states are restored afterwards for the next drawable.
					m_Device.RenderState.AlphaBlendEnable = true;
					m_Device.RenderState.Lighting = false;

					//set vertex format
					m_Device.VertexFormat = CustomVertex.PositionColored.Format;

					//draw pane
					m_Device.SetStreamSource(0, pane, 0);

					// Two triangles from the four strip vertices: 0-1-2 and 1-2-3.
					m_Device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);

					m_Device.RenderState.Lighting = true;
					m_Device.RenderState.AlphaBlendEnable = false;
				}
			}
		}
		#endregion

		#region IDisposable Members



		/// <summary>
		/// The parent is repainted only on explicit disposal, because the finalizer path must not
		/// touch other managed objects; the buffer is released in both cases.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					// Dispose managed resources.
					if (parentCanvas != null)
						parentCanvas.Invalidate();
				}

				// Free the vertex buffer.
				if (pane != null) pane.Dispose();
			}
			disposed = true;
		}
		public bool Disposed
		{
			get { return disposed; }
		}

		~ZoomRect()
		{
			Dispose(false);
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			// Call Dispose(true) to free managed and native resources.
			Dispose(true);

			// Take this object off the finalization queue.
			GC.SuppressFinalize(this);
		}

		#endregion


	}


}
