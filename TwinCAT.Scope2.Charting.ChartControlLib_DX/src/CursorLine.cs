/*
 * Draws one chart cursor as a two-point Direct3D line on a DxChartCanvas. The line's endpoints
 * live in a 0..1000 square derived from the cursor position, and a Scale matrix maps that square
 * onto the canvas rectangle relative to the client area. Handlers on cursor and canvas events
 * recompute the points, pattern, width or scale and ask the canvas to repaint. Render draws the
 * current state, Reset rebuilds the Line on the canvas's current device, and disposal releases
 * both the Line and the cursor.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using TwinCAT.Scope2.Charting.ChartingBase;
using Drawing2D=System.Drawing.Drawing2D;

namespace TwinCAT.Scope2.Charting.ChartControlLib_DX
{
    #region CursorLine

    /// <summary>
    /// A line drawn for a Cursor.
    /// </summary>
    public class CursorLine : IDisposable
    {
      
        // Fields

        private Vector3[] points;
        /// <summary>
        /// Bound to the canvas device that existed when it was created; Reset replaces it with one
        /// on the current device.
        /// </summary>
        private Microsoft.DirectX.Direct3D.Line drawLine;
        /// <summary>
        /// Rebuilt whenever the canvas rectangle changes, so Render always uses the latest mapping
        /// from the 0..1000 square to the device.
        /// </summary>
        private Matrix Scale;
        private Cursor cursor;
        private DxChartCanvas parentCanvas;
        /// <summary>
        /// Set by the first Dispose call, so later calls release nothing again.
        /// </summary>
        protected bool disposed = false;

        #region Constructor
        /// <summary>
        /// Creates a new DirectX line.
        /// </summary>
        /// <param name="parentCanvas"></param>
        /// <param name="cursor"></param>
        internal CursorLine(DxChartCanvas parentCanvas, Cursor cursor)
        {
            // Assigned first because SetPattern and SetPoints below read the cursor's fields.
            Cursor = cursor;
            ParentCanvas = parentCanvas;
            // Requires ParentCanvas to already hold a device.
            drawLine = new Line(parentCanvas.Device);
            drawLine.Width = cursor.LineWidth;
            drawLine.Antialias = false;
            SetPattern();
            Scale = new Matrix();
            points = new Vector3[2];
            SetPoints();
            // Called directly with a null sender to build the initial Scale; it reads
            // parentCanvas, so ParentCanvas must be assigned before this.
            parentCanvas_CanvasRectChanged(null, EventArgs.Empty);
            
        }
        #endregion

        #region Properties
        internal Cursor Cursor
        {
            get { return cursor; }
            set 
            {
                // Detaching from the old cursor stops a replaced cursor from still moving or
                // repainting this line. Reassigning the same cursor removes and re-adds each
                // handler, leaving one subscription.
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

        internal DxChartCanvas ParentCanvas
        {
            get { return parentCanvas; }
            set
            {
                // Same detach-then-attach pattern, so only the current canvas's rectangle changes
                // rebuild Scale.
                if (parentCanvas != null)
                {
                    parentCanvas.CanvasRectChanged -= new EventHandler(parentCanvas_CanvasRectChanged);
                }
                parentCanvas = value;
                if (parentCanvas != null)
                {
                    parentCanvas.CanvasRectChanged += new EventHandler(parentCanvas_CanvasRectChanged);
                }
            }
        }
        #endregion

        #region Event Handling
        void cursor_ColorChanged(object sender, EventArgs e)
        {
            parentCanvas.Invalidate();
        }

        void cursor_DashStyleChanged(object sender, EventArgs e)
        {
            SetPattern();
            parentCanvas.Invalidate();
        }

        void cursor_DirectionChanged(object sender, EventArgs e)
        {
            parentCanvas.Invalidate();
            SetPoints();
        }

        void cursor_LineWidthChanged(object sender, EventArgs e)
        {
            // Here the pattern scale follows the width for every dash style, including DashDotDot,
            // which SetPattern leaves unscaled.
            drawLine.Width = cursor.LineWidth;
            drawLine.PatternScale = cursor.LineWidth;
            parentCanvas.Invalidate();
        }

        void cursor_VisibleChanged(object sender, EventArgs e)
        {
            parentCanvas.Invalidate();
        }

        void cursor_PositionChanged(object sender, EventArgs e)
        {
            SetPoints();
            parentCanvas.Invalidate();
        }

        void parentCanvas_CanvasRectChanged(object sender, EventArgs e)
        {
            // This is the fraction of the client area that the canvas covers, for example 800 /
            // 1000 = 0.8. A zero client width or height makes the float division yield infinity or
            // NaN.
            float scaleX = (float)parentCanvas.CanvasRect.Width / parentCanvas.ClientRectangle.Width;
            float scaleY = (float)parentCanvas.CanvasRect.Height /parentCanvas.ClientRectangle.Height;

            // DirectX multiplies row vectors, so a point goes through the 0.002 scaling first,
            // then the translation, then the canvas ratio. For example, x = 1000 becomes 2, then
            // 1, then scaleX, and x = 500 becomes 1, then 0, then 0. The 0..1000 square therefore
            // lands on -1..1, shrunk to the canvas fraction.
            Scale = Matrix.Scaling(scaleX, scaleY, 1);
            Scale = Matrix.Multiply(Matrix.Translation(-1, -1, 0), Scale);
            Scale = Matrix.Multiply(Matrix.Scaling(.002f, .002f, 1), Scale);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Force render to device.
        /// </summary>
        internal void Render()
        {
            // Skips drawing while the cursor is hidden, or after the Line has been disposed and
            // before Reset replaces it.
            if (cursor.Visible && !drawLine.Disposed)
            {
                drawLine.DrawTransform(points, Scale, cursor.Color);
            }
        }
        
        /// <summary>
        /// Sets the correct points for the line.
        /// </summary>
        private void SetPoints()
        {
            if (cursor.Direction == CursorDirection.Horizontal)
            {
                // The position is scaled into the 0..1000 square. For example, 0.25 on a
                // horizontal cursor gives a line from (0, 250) to (1000, 250), so positions 0..1
                // span the canvas.
                float y = cursor.Position * 1000;
                points[0] = new Vector3(0, y, 0);
                points[1] = new Vector3(1000, y, 0);
            }
            else
            {
                float x= cursor.Position * 1000;
                points[0] = new Vector3(x, 0, 0);
                points[1] = new Vector3(x, 1000, 0);

            }
        }

        /// <summary>
        /// Disposes the old Line if needed and builds a new one on the device the canvas holds now.
        /// Width and pattern are reapplied from the cursor.
        /// </summary>
        internal void Reset()
        {
            if (drawLine != null)
            {
                if (!drawLine.Disposed) drawLine.Dispose();
                drawLine = null;
            }
            drawLine = new Line(ParentCanvas.Device);
            drawLine.Width = cursor.LineWidth;
            SetPattern();
        }

        private void SetPattern()
        {
            // Guards against calls made while no Line exists.
            if (drawLine == null) return;
            switch (cursor.DashStyle)
            {
                // Custom and Solid both set every bit of the pattern, which draws a continuous
                // line. Styles not listed leave the previous pattern in place.
                case Drawing2D.DashStyle.Custom: drawLine.Pattern = -1;
                    break;
                case Drawing2D.DashStyle.Dash: drawLine.Pattern = System.BitConverter.ToInt32(new byte[] { 119, 119, 119, 119 }, 0);
                    drawLine.PatternScale = cursor.LineWidth;
                    break;
                case Drawing2D.DashStyle.DashDot: drawLine.Pattern = System.BitConverter.ToInt32(new byte[] { 39,39,39,39 }, 0);
                    drawLine.PatternScale = cursor.LineWidth;
                    break;
                // Unlike the other dashed cases, this one keeps whatever pattern scale the Line
                // already had.
                case Drawing2D.DashStyle.DashDotDot: drawLine.Pattern = System.BitConverter.ToInt32(new byte[] { 87, 87, 87, 87 }, 0);
                    break;
                case Drawing2D.DashStyle.Dot: drawLine.Pattern = System.BitConverter.ToInt32(new byte[] { 85, 85, 85, 85 }, 0);
                    drawLine.PatternScale = cursor.LineWidth;
                    break;
                case Drawing2D.DashStyle.Solid: drawLine.Pattern = -1;
                    break;
            }
        }
        #endregion

        #region IDisposable

        /// <summary>
        /// Gets whether the cursor line is disposed.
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
                
                // The managed cursor is released only on explicit disposal, because from the
                // finalizer it may already have been collected.
                if (disposing)
                {
                    // Release the managed resources you added in
                    // this derived class here.
                    if(cursor != null) cursor.Dispose();
                }
                // Release the native unmanaged resources you added in
                // this derived class here.
                if (drawLine != null) drawLine.Dispose();
            }
            disposed = true;
        }

        /// <summary>
        /// Finalizer for the CursorLine.
        /// </summary>
        ~CursorLine()
        {
            // Only the Line is released on this path.
            Dispose(false);
        }

        /// <summary>
        /// Implements IDisposable.
        /// </summary>
        public void Dispose()
        {
            // After explicit disposal there is nothing left for the finalizer to do.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

    }
    #endregion
}
