/*
 * Draws a data series as a connected polyline with optional point markers, and finds the point
 * under a mouse position. Resize records the plot rectangle and builds Scale, which maps the
 * 0..10000 data range into device space. Render combines Scale with the pan offsets for the line,
 * and HitPoint reverses the same mapping, so Resize must have run before either. The polyline is
 * sent in overlapping strips of up to 400 vertices. In select mode it is split into three strips
 * around SelectedRange that share their boundary points so the line stays unbroken, and the middle
 * strip is drawn in the inverse colour.
 */
using System;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace TwinCAT.Scope2.Charting.ChartControlLib_DX
{
    internal class LineSeries : SeriesBase
    {
        /// <summary>
        /// Pan and scale for the polyline, rebuilt at the start of each Render.
        /// </summary>
        private Matrix transformLine;
        /// <summary>
        /// Pan translation applied to the device View for the marker draws, rebuilt before each of
        /// them.
        /// </summary>
        private Matrix transformMarks;
        /// <summary>
        /// Plot area in pixels from the last Resize, used by HitPoint.
        /// </summary>
        private RectangleF sizeRect;

        internal LineSeries(DxChartCanvas parentChart)
            : base(parentChart)
        {
            this.transformLine = new Matrix();
            this.transformMarks = new Matrix();
        }

        internal override void Render()
        {
            if (this.Visible == false)
                return;

            int xPos = 0;
            int newRange = this.graphPoints.Count;
            // Multiply applies the pan translation first, in data units, and then Scale.
            this.transformLine = Matrix.Multiply(Matrix.Translation(transX, transY, 0), this.Scale);

            // As per notes at https://msdn.microsoft.com/en-us/library/microsoft.directx.direct3d.line.drawtransform.aspx
            // the batching required by Line.DrawTransform(), which is technically necessary in cooperation with
            // DriectX should be limited to a maximum total of 400 vertices.
            if (this.SelectMode == false) {
                // A strip needs at least two vertices, so the loop stops when one remains. Each
                // strip starts at the last vertex of the strip before it (xPos = endRange - 1), so
                // there is no gap. E.g. 1000 points give strips 0..399, 399..798 and 798..999.
                while (newRange > 1) {
                    int endRange = (newRange < 400) ? this.graphPoints.Count : xPos + 400;
                    int countRange = endRange - xPos;
                    // Save some memory allocations by minimizing invocacations of this conversions
                    // per SeriesBase::Render() refresh. 
                    Vector3[] range = this.graphPoints.GetRange(xPos, countRange).ToArray();
                    // This is the standard version converting between static world space and view space,
                    // as well as posing.
                    this.graph.DrawTransform(range, this.transformLine, Pen.Color);
                    xPos = endRange - 1;
                    newRange = this.graphPoints.Count - xPos;
                }

                // Marks
                if (this.Marks == true && this.graphPoints.Count > 0) {
                    // Markers come from the MarkerPoints vertex buffer through the device's fixed
                    // pipeline, not through DrawTransform. The pan is therefore applied by
                    // multiplying View by a translation built from transX/transY and the
                    // translation row of Scale (M41, M42). The saved View is put back afterwards
                    // so later draws on the device are not shifted.
                    Matrix viewBackup = this.parentControl.Device.Transform.View;
                    this.transformMarks = Matrix.Translation(-transX * Scale.M41, -transY * Scale.M42, 0);
                    this.parentControl.Device.Transform.View = Matrix.Multiply(this.parentControl.Device.Transform.View, transformMarks);
                    this.parentControl.Device.Material = this.markerMaterial;
                    this.parentControl.Device.RenderState.PointSize = MarkSize;
                    this.parentControl.Device.SetStreamSource(0, this.MarkerPoints, 0);
                    this.parentControl.Device.DrawPrimitives(PrimitiveType.PointList, 0, this.graphPoints.Count);
                    this.parentControl.Device.Transform.View = viewBackup;
                }
            } else {
                // Point size and stream source are shared by all the marker draws in select mode.
                this.parentControl.Device.RenderState.PointSize = MarkSize;
                this.parentControl.Device.SetStreamSource(0, this.MarkerPoints, 0);

                // Points before the selection
                if (this.SelectedRange.Min > 0) {
                    // The strip runs through index Min inclusive, so the normal-coloured line
                    // reaches the first selected point and joins the selected strip there; xPos is
                    // left at Min.
                    newRange = this.SelectedRange.Min + 1;
                    while (newRange > 1) {
                        int endRange = (newRange < 400) ? this.SelectedRange.Min + 1 : xPos + 400;
                        int countRange = endRange - xPos;
                        Vector3[] range = this.graphPoints.GetRange(xPos, countRange).ToArray();
                        this.graph.DrawTransform(range, this.transformLine, Pen.Color);
                        xPos = endRange - 1;
                        newRange = this.SelectedRange.Min + 1 - xPos;
                    }
                    if (this.Marks == true) {
                        Matrix viewBackup = this.parentControl.Device.Transform.View;
                        this.transformMarks = Matrix.Translation(-transX * Scale.M41, -transY * Scale.M42, 0);
                        this.parentControl.Device.Transform.View = Matrix.Multiply(this.parentControl.Device.Transform.View, transformMarks);
                        this.parentControl.Device.Material = this.markerMaterial;
                        // Only the Min markers before the selection are drawn here; the marker at
                        // Min belongs to the selected group.
                        this.parentControl.Device.DrawPrimitives(PrimitiveType.PointList, 0, this.SelectedRange.Min);
                        this.parentControl.Device.Transform.View = viewBackup;
                    }
                }

                // Selected points
                int selectedCount = this.SelectedRange.Max - this.SelectedRange.Min;
                // selectedCount counts segments, not points: Max - Min. When Min equals Max no
                // line is drawn, but the marker below still is. The strip starts at xPos, which
                // equals Min.
                if (selectedCount > 0) {
                    newRange = selectedCount;
                    while (newRange > 0) {
                        int endRange = (newRange < 400) ? this.SelectedRange.Max + 1 : xPos + 400;
                        int countRange = endRange - xPos;
                        Vector3[] range = this.graphPoints.GetRange(xPos, countRange).ToArray();
                        this.graph.DrawTransform(range, this.transformLine, this.ColorInvers);
                        xPos = endRange - 1;
                        newRange = this.SelectedRange.Max + 1 - endRange;
                    }
                }
                if (this.Marks == true) {
                    Matrix viewBackup = this.parentControl.Device.Transform.View;
                    this.transformMarks = Matrix.Translation(-transX * Scale.M41, -transY * Scale.M42, 0);
                    this.parentControl.Device.Transform.View = Matrix.Multiply(this.parentControl.Device.Transform.View, transformMarks);
                    this.parentControl.Device.Material = this.markerInversMaterial;
                    // Max - Min + 1 markers are drawn, starting at vertex Min, in the inverse
                    // material.
                    this.parentControl.Device.DrawPrimitives(PrimitiveType.PointList, this.SelectedRange.Min, selectedCount + 1);
                    this.parentControl.Device.Transform.View = viewBackup;
                }

                // Points after the selection
                int remainingCount = this.graphPoints.Count - 1 - this.SelectedRange.Max;
                // remainingCount is the number of points after Max. The strip starts one point
                // earlier, at Max (xPos), which gives remainingCount + 1 vertices and links it to
                // the selection. E.g. 10 points with Min 3 and Max 5 give strips 0..3, 3..5 and
                // 5..9, and markers 0..2, 3..5 and 6..9.
                if (remainingCount > 0) {
                    newRange = remainingCount + 1;
                    while (newRange > 1) {
                        int endRange = (newRange < 400) ? this.graphPoints.Count : xPos + 400;
                        int countRange = endRange - xPos;
                        Vector3[] range = this.graphPoints.GetRange(xPos, countRange).ToArray();
                        this.graph.DrawTransform(range, this.transformLine, Pen.Color);
                        xPos = endRange - 1;
                        newRange = this.graphPoints.Count - xPos;
                    }
                    if (this.Marks == true) {
                        Matrix viewBackup = this.parentControl.Device.Transform.View;
                        this.transformMarks = Matrix.Translation(-transX * Scale.M41, -transY * Scale.M42, 0);
                        this.parentControl.Device.Transform.View = Matrix.Multiply(this.parentControl.Device.Transform.View, transformMarks);
                        this.parentControl.Device.Material = this.markerMaterial;
                        this.parentControl.Device.DrawPrimitives(PrimitiveType.PointList, this.SelectedRange.Max + 1, remainingCount);
                        this.parentControl.Device.Transform.View = viewBackup;
                    }
                }
            }
        }// Render(

        /// <summary>
        /// The mapping steps apply in the order Multiply gives them: the 0.0002 scale turns
        /// 0..10000 into 0..2, the shift makes that -1..1, and the rect/client ratio stretches it.
        /// E.g. Y = 5000 lands on 0 for any rect height.
        /// </summary>
        internal override void Resize(Rectangle rect)
        {
            this.sizeRect = new RectangleF(rect.Location, rect.Size);
            float scaleX = (float)rect.Width / (float)this.parentControl.ClientRectangle.Width;
            float scaleY = (float)rect.Height / (float)this.parentControl.ClientRectangle.Height;
            // Stretchting
            this.Scale = Matrix.Scaling(scaleX, scaleY, 1);
            // Zero Shift
            this.Scale = Matrix.Multiply(Matrix.Translation(-1, -1, 0), this.Scale);
            // Scale Mas data front device coordinates
            this.Scale = Matrix.Multiply(Matrix.Scaling(0.0002f, 0.0002f, 1), this.Scale);
        }

        /// <summary>
        /// Returns early if the series is already disposed; otherwise it defers to the base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this.disposed == true)
                return;
            if (disposing == true)
            {
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Returns the index of the nearest point inside a box of hitSnap pixels around the mouse,
        /// using Manhattan distance in data units, or -1 if no point lies inside or the series is
        /// empty.
        /// </summary>
        public override int HitPoint(Point point)
        {
			int index = -1;
			int hitSnap = 5; 
			if (graphPoints.Count <= 0) {
				return -1;
			}
            
            // Assert the point in  TwinCAT logical chart resolution coordinates (000 .. 9999).
            Microsoft.DirectX.Vector2 lowerLimit = new Microsoft.DirectX.Vector2(
				(point.X - sizeRect.Left - hitSnap) * 10000 / sizeRect.Width - transX,
				(sizeRect.Height - point.Y + sizeRect.Top - hitSnap) * 10000 / sizeRect.Height - transY);
			Microsoft.DirectX.Vector2 upperLimit = new Microsoft.DirectX.Vector2(
				(point.X - sizeRect.Left + hitSnap) * 10000 / sizeRect.Width - transX,
				(sizeRect.Height - point.Y + sizeRect.Top + hitSnap) * 10000 / sizeRect.Height - transY);
			// pointVect is the mouse position itself in data units; Y is measured up from the
			// bottom of sizeRect, since screen Y grows downward.
			Microsoft.DirectX.Vector2 pointVect = new Microsoft.DirectX.Vector2(
				(point.X - sizeRect.Left) * 10000 / sizeRect.Width - transX,
				(sizeRect.Height - point.Y + sizeRect.Top) * 10000 / sizeRect.Height - transY);
            
            // Zero stands for no match yet. An exact hit ends the loop, and with a strict
            // comparison the earliest of equally near points is kept.
            float minDistance = 0;
			for (int i = 0; i < graphPoints.Count; i++)
            {
                if( graphPoints[i].X > lowerLimit.X && 
                    graphPoints[i].Y > lowerLimit.Y &&
                    graphPoints[i].X < upperLimit.X &&
                    graphPoints[i].Y < upperLimit.Y)
                {
                    float distance = Math.Abs(pointVect.Y-graphPoints[i].Y) + Math.Abs(pointVect.X-graphPoints[i].X);
                    if (minDistance == 0 || distance < minDistance) {
                        minDistance = distance;
                        index = i;
                        if (distance == 0)
                            break;
                    }
                }
            }// for(

			return index;
		}
    }// class LineSeries
} // TwinCAT.Scope2.Charting.ChartControlLib_DX
