/*
 * Draws a data series as vertical bars, one line segment from each stored point down to the YZero
 * baseline, with optional point markers, and finds which point lies under a mouse position. Resize
 * records the plot rectangle and builds the Scale matrix that maps the 0..10000 data range into
 * device space. Render combines Scale with the pan offsets transX/transY, and HitPoint reverses
 * the same mapping from pixels back into data units, so Resize has to run before either gives
 * sensible output. In select mode the bars and markers are split into three groups around
 * SelectedRange, and the selected group is drawn in the inverse colour and material.
 */
using System;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace TwinCAT.Scope2.Charting.ChartControlLib_DX
{
    class BarSeries : SeriesBase
    {
        DxChartCanvas parentChart;
        /// <summary>
        /// Combined pan and scale matrix, rebuilt at the start of every Render before it is used,
        /// so its initial value is never drawn.
        /// </summary>
        Matrix transform;
        /// <summary>
        /// Plot area in pixels as last passed to Resize; HitPoint measures mouse positions relative
        /// to it.
        /// </summary>
        RectangleF sizeRect;

        internal BarSeries(DxChartCanvas parentChart)
            : base(parentChart)
        {
            this.parentChart = parentChart;
            this.transform = new Matrix();
        }

        internal override void Render()
        {
            if (this.Visible == false)
                return;
            int xPos = 0;
            int drawPointsCount = this.graphPoints.Count;
            // Matrix.Multiply applies its left matrix first, so the pan offsets are added in data
            // units before Scale maps the result into device space.
            this.transform = Matrix.Multiply(Matrix.Translation(transX, transY, 0), this.Scale);

            // As per notes at https://msdn.microsoft.com/en-us/library/microsoft.directx.direct3d.line.drawtransform.aspx
            // the batching required by Line.DrawTransform(), which is technically necessary in cooperation with
            // DriectX should be limited to a maximum total of 400 vertices.
            if (this.SelectMode == false) {
                // The loop walks the points in blocks of up to 200 and ends once every index has
                // been drawn once. Each bar is its own two-vertex DrawTransform call, so the
                // blocks do not overlap. E.g. 450 points give blocks 0..199, 200..399 and
                // 400..449.
                while (drawPointsCount > 0) {
                    // NOTE: Only half as many vertices are required here for range selection since we draw
                    // vertical lines in pairs and don't connect between them.
                    int endRange = drawPointsCount < 200 ? this.graphPoints.Count : xPos + 200;
                    int countRange = endRange - xPos;
                    for (int i = xPos; i < endRange; ++i) {
                        // The second vertex shares the point's X and sits at YZero, which gives a
                        // vertical bar from the baseline to the value.
                        this.graph.DrawTransform(new Vector3[] { this.graphPoints[i], new Vector3(this.graphPoints[i].X, this.YZero, 0) }, this.transform, Pen.Color);
                    }
                    xPos = endRange;
                    drawPointsCount = this.graphPoints.Count - endRange;
                }

                if (this.Marks == true && this.graphPoints.Count > 0) {
                    // Markers are read from the MarkerPoints vertex buffer, one vertex per point,
                    // and drawn as a point list with the normal marker material through the
                    // device's own transforms rather than through the transform matrix.
                    this.parentControl.Device.Material = this.markerMaterial;
                    this.parentControl.Device.RenderState.PointSize = MarkSize;
                    this.parentControl.Device.SetStreamSource(0, this.MarkerPoints, 0);
                    this.parentControl.Device.DrawPrimitives(PrimitiveType.PointList, 0, this.graphPoints.Count);
                }
            } else {
                // Point size and stream source are set once here and are shared by all three
                // marker draws below.
                this.parentControl.Device.RenderState.PointSize = MarkSize;
                this.parentControl.Device.SetStreamSource(0, this.MarkerPoints, 0);

                // Bars before the selection
                if (this.SelectedRange.Min > 0) {
                    // Indices 0..Min-1 come before the selection. When Min is 0 this block is
                    // skipped and xPos stays 0, which is already the first selected index.
                    drawPointsCount = this.SelectedRange.Min;
                    while (drawPointsCount > 0) {
                        int endRange = drawPointsCount < 400 ? this.SelectedRange.Min : xPos + 400;
                        for (int i = xPos; i < endRange; ++i) {
                            this.graph.DrawTransform(new Vector3[] { this.graphPoints[i], new Vector3(this.graphPoints[i].X, this.YZero, 0) }, this.transform, Pen.Color);
                        }
                        xPos = endRange;
                        drawPointsCount = this.SelectedRange.Min - endRange;
                    }
                    if (this.Marks == true) {
                        this.parentControl.Device.Material = this.markerMaterial;
                        this.parentControl.Device.DrawPrimitives(PrimitiveType.PointList, 0, this.SelectedRange.Min);
                    }
                }

                // Selected bars
                int selectedCount = this.SelectedRange.Max - this.SelectedRange.Min;
                // Max is inclusive, so the selection holds Max - Min + 1 bars, and xPos already
                // equals Min from the block above. Indices up to Max are read directly, so
                // SelectedRange must lie inside graphPoints.
                drawPointsCount = selectedCount + 1;
                while (drawPointsCount > 0) {
                    int endRange = drawPointsCount < 400 ? this.SelectedRange.Max + 1 : xPos + 400;
                    for (int i = xPos; i < endRange; ++i) {
                        this.graph.DrawTransform(new Vector3[] { this.graphPoints[i], new Vector3(this.graphPoints[i].X, this.YZero, 0) }, this.transform, this.ColorInvers);
                    }
                    xPos = endRange;
                    drawPointsCount = this.SelectedRange.Max + 1 - endRange;
                }
                if (this.Marks == true) {
                    // Selected markers start at vertex Min of the buffer and use the inverse
                    // material to match the bar colour.
                    this.parentControl.Device.Material = this.markerInversMaterial;
                    this.parentControl.Device.DrawPrimitives(PrimitiveType.PointList, this.SelectedRange.Min, selectedCount + 1);
                }

                // Bars after the selection
                int remainingCount = this.graphPoints.Count - 1 - this.SelectedRange.Max;
                // remainingCount is the number of points after Max; e.g. 10 points with Max 5
                // leave indices 6..9, so it is 4.
                if (remainingCount > 0) {
                    drawPointsCount = remainingCount;
                    while (drawPointsCount > 0) {
                        int endRange = drawPointsCount < 400 ? this.graphPoints.Count : xPos + 400;
                        for (int i = xPos; i < endRange; ++i) {
                            this.graph.DrawTransform(new Vector3[] { this.graphPoints[i], new Vector3(this.graphPoints[i].X, this.YZero, 0) }, this.transform, Pen.Color);
                        }
                        xPos = endRange - 1;
                        drawPointsCount = this.graphPoints.Count - endRange;
                    }
                    if (this.Marks == true) {
                        this.parentControl.Device.Material = this.markerMaterial;
                        // Markers after the selection start at vertex Max + 1 of the buffer.
                        this.parentControl.Device.DrawPrimitives(PrimitiveType.PointList, this.SelectedRange.Max + 1, remainingCount);
                    }
                }
            }
        }// Render()

        /// <summary>
        /// Scale maps data coordinates to device space in three steps, applied in this order:
        /// multiply by 0.0002 so 0..10000 becomes 0..2, shift by -1 to get -1..1, then stretch by
        /// the ratio of rect to the client area. E.g. X = 10000 in a rect 400 wide on an 800-wide
        /// client gives 2, then 1, then 0.5.
        /// </summary>
        internal override void Resize(Rectangle rect)
        {
            this.sizeRect = new RectangleF(rect.Location, rect.Size);
            float scaleX = (float)rect.Width / (float)this.parentControl.ClientRectangle.Width;
            float scaleY = (float)rect.Height / (float)this.parentControl.ClientRectangle.Height;
            // Stretching
            this.Scale = Matrix.Scaling(scaleX, scaleY, 1);
            // Zero Shift
            this.Scale = Matrix.Multiply(Matrix.Translation(-1, -1, 0), this.Scale);
            // Scale Mas data front device coordinates
            this.Scale = Matrix.Multiply(Matrix.Scaling(0.0002f, 0.0002f, 1), this.Scale);
        }

        /// <summary>
        /// Returns at once if the series is already disposed; otherwise it passes on to the base
        /// class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if( this.disposed == true )
                return;
            if (disposing == true) {
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Returns the index of the point nearest the mouse within a box of hitSnap pixels around
        /// it, or -1 when no point lies inside or the series is empty.
        /// </summary>
        public override int HitPoint(Point point)
        {
            int minDistanceIndex = -1;
            int hitSnap = 5;
            if (graphPoints.Count <= 0)
            {
                return -1;
            }
            else
            {
                // Pixels are converted into data units by reversing Render's mapping: take the
                // offset from the rect, scale it to 0..10000, flip Y because screen Y grows
                // downward, and remove the pan. E.g. a rect at 0 that is 500 wide, with point.X
                // 250 and transX 0, gives 5000. The limits widen this by hitSnap pixels on each
                // side.
                Vector2 lowerLimit = new Vector2(
                    (point.X - sizeRect.Left - hitSnap) * 10000 / sizeRect.Width - transX,
                    (sizeRect.Height - point.Y + sizeRect.Top - hitSnap) * 10000 / sizeRect.Height - transY);
                Vector2 upperLimit = new Vector2(
                    (point.X - sizeRect.Left + hitSnap) * 10000 / sizeRect.Width - transX,
                    (sizeRect.Height - point.Y + sizeRect.Top + hitSnap) * 10000 / sizeRect.Height - transY);
                Vector2 pointVect = new Vector2(
                    (point.X - sizeRect.Left) * 10000 / sizeRect.Width - transX,
                    (sizeRect.Height - point.Y + sizeRect.Top) * 10000 / sizeRect.Height - transY);

                // Zero marks that no candidate has been found yet. A candidate at distance 0 ends
                // the search at once, so zero never has to be told apart from a real minimum.
                float minDistance = 0;
                for (int i = 0; i < graphPoints.Count; i++)
                {
                    if (graphPoints[i].X > lowerLimit.X &&
                        graphPoints[i].Y > lowerLimit.Y &&
                        graphPoints[i].X < upperLimit.X &&
                        graphPoints[i].Y < upperLimit.Y)
                    {
                        // Distance is the Manhattan sum of the X and Y gaps in data units. Because
                        // the comparison is strict, the earliest index wins among equally near
                        // points.
                        float distance = Math.Abs(pointVect.Y - graphPoints[i].Y) + Math.Abs(pointVect.X - graphPoints[i].X);
                        if (minDistance == 0 || distance < minDistance)
                        {
                            minDistance = distance;
                            minDistanceIndex = i;
                            if (distance == 0)
                                break;
                        }
                    }
                }//for(
            }
            return minDistanceIndex;
        }
    }// class BarSeries
}
