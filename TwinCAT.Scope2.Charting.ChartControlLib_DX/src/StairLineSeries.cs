/*
 * Draws a data series as a step line. Every value after the first is stored as two vertices, a
 * step vertex at the new X with the previous Y and then the value itself, so value k sits at
 * vertex 2k and n values take 2n - 1 vertices. The add, insert and remove methods keep that layout
 * and refresh the marker vertex buffer, which holds only the value vertices, one per value. Render
 * draws the vertex list as strips of up to 400 and the markers from that buffer; in select mode it
 * first maps SelectedRange from value indices to vertex indices and then splits the line into
 * three strips. Resize records the plot rectangle and builds Scale, which both Render and HitPoint
 * depend on, and HitPoint tests only value vertices and returns a value index.
 */
using System;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace TwinCAT.Scope2.Charting.ChartControlLib_DX
{
    internal class StairLineSeries : SeriesBase
    {
        /// <summary>
        /// Pan and scale for the line, rebuilt on each Render.
        /// </summary>
        Matrix transformLine;
        /// <summary>
        /// Pan translation for the marker draws, rebuilt before each of them.
        /// </summary>
        Matrix transformMarks;
        /// <summary>
        /// Plot area in pixels from the last Resize, read by HitPoint.
        /// </summary>
        RectangleF sizeRect;

        internal StairLineSeries(DxChartCanvas parentChart)
            : base(parentChart)
        {
            this.transformLine = new Matrix();
            this.transformMarks = new Matrix();
        }

        /// <summary>
        /// E.g. adding (0,1) and then (10,3) stores (0,1), (10,1), (10,3): a horizontal run at the
        /// old Y followed by a vertical step at the new X.
        /// </summary>
        public override void AddValue(float xItem, float yItem)
        {
			if (graphPoints.Count > 0) {
                // We need to correctly clone the previous Y pos.
				graphPoints.Add(new Vector3(xItem, graphPoints[graphPoints.Count - 1].Y, 0));
			}
			graphPoints.Add(new Vector3(xItem, yItem, 0));
			if (Marks) {
				// The marker buffer holds one vertex per value, (Count + 1) / 2. Each marker sits at
				// an even vertex, and a grown buffer starts empty, so every marker is written again.
				CheckVBSize((graphPoints.Count + 1) / 2);
				ResetVBValues();
			}
			// Asks the parent control to redraw so the new value appears.
			parentControl.Invalidate();
		}

        /// <summary>
        /// Builds the same pairing as AddValue for each point in order, with one marker refresh and
        /// one repaint for the whole batch. A null or empty array changes nothing and asks for no
        /// repaint.
        /// </summary>
        public override void AddValues(PointF[] points)
        {
			if (points == null || points.Length == 0)
				return;
			foreach (PointF p in points) {
				if( graphPoints.Count > 0 ) {
					graphPoints.Add(new Vector3(p.X, graphPoints[graphPoints.Count-1].Y, 0));
				}
				graphPoints.Add(new Vector3(p.X, p.Y, 0));
			}
			if (Marks) {
				// One marker per value, (Count + 1) / 2. A grown buffer starts empty, so every
				// marker is written again.
				CheckVBSize((graphPoints.Count + 1) / 2);
				ResetVBValues();
			}
			parentControl.Invalidate();
        }

        /// <summary>
        /// Points are inserted at the front from last to first, so they end up in array order ahead
        /// of the existing data. Before each new value, a vertex is inserted at the current front's
        /// X with the new Y, so the layout stays value, step, value. E.g. inserting (0,1) before a
        /// series that starts at (10,3) gives (0,1), (10,1), (10,3), the same as AddValue would
        /// build.
        /// </summary>
        public override void InsertValues(PointF[] points)
        {
            for (int j = points.Length - 1; j >= 0; j--)
            {
                if (graphPoints.Count > 0)
                {
                    graphPoints.Insert(0, new Vector3(graphPoints[0].X, points[j].Y, 0));
                }
                graphPoints.Insert(0, new Vector3(points[j].X, points[j].Y, 0));
            }
            if (Marks)
            {
                CheckVBSize(points.Length + graphPoints.Count / 2);
                ResetVBValues();
            }
        }

        /// <summary>
        /// begin counts values removed from the front and end counts values removed from the back.
        /// E.g. with 5 values (9 vertices), begin 2 removes vertices 0..3, so value 2 becomes
        /// vertex 0 and the list still starts on a value.
        /// </summary>
        public override void RemoveValues(int begin, int end)
        {
			// Values are removed as pairs of vertices. The first value has no step vertex, so
			// removing every value at the tail takes one fewer than 2 * end.
			graphPoints.RemoveRange(0, begin * 2);
			// E.g. end 1 removes the last value and its step vertex, which is 2 vertices. With 3
			// values (5 vertices) and end 3, 2 * end is 6, which is clamped to 5, so the list is
			// emptied.
			int tail = Math.Min(end * 2, graphPoints.Count);
			graphPoints.RemoveRange(graphPoints.Count - tail, tail);
			if (Marks)
				ResetVBValues();
		}

        /// <summary>
        /// Locks the whole marker buffer (offset 0, size 0) and copies vertex 2i into marker i for
        /// each value. Count / 2 + 1 equals the value count n because Count is 2n - 1; e.g. 5
        /// vertices give markers from vertices 0, 2 and 4. Unlock must follow every Lock, so it
        /// runs whether or not any vertex was copied.
        /// </summary>
        protected override void ResetVBValues()
        {
            CustomVertex.PositionOnly[] result = (CustomVertex.PositionOnly[])MarkerPoints.Lock(0, 0);
            if (graphPoints.Count > 0)
            {
                for (int i = 0; i < graphPoints.Count / 2 + 1; i++)
                {
                    result[i] = new CustomVertex.PositionOnly(graphPoints[i * 2]);
                }
            }
            MarkerPoints.Unlock();
        }

        internal override void Render()
        {
            if (this.Visible == false)
                return;

            int xPos = 0;
            int drawPointsCount = this.graphPoints.Count;
            // The pan is applied in data units first, then Scale.
            this.transformLine = Matrix.Multiply(Matrix.Translation(transX, transY, 0), this.Scale);

            // As per notes at https://msdn.microsoft.com/en-us/library/microsoft.directx.direct3d.line.drawtransform.aspx
            // the batching required by Line.DrawTransform(), which is technically necessary in cooperation with
            // DriectX should be limited to a maximum total of 400 vertices.
            if (this.SelectMode == false) {
                // Strips overlap by one vertex (xPos = endRange - 1), so the step line has no
                // gaps, and a single left-over vertex is not drawn because it cannot form a
                // segment. E.g. 1000 vertices give strips 0..399, 399..798 and 798..999.
                while (drawPointsCount > 1) {
                    int endRange = (drawPointsCount < 400) ? this.graphPoints.Count : xPos + 400;
                    int countRange = endRange - xPos;
                    // Save some memory allocations by minimizing invocacations of this conversions
                    // per SeriesBase::Render() refresh. 
                    Vector3[] range = this.graphPoints.GetRange(xPos, countRange).ToArray();
                    // This is the standard version converting between static world space and view space,
                    // as well as posing.
                    this.graph.DrawTransform(range, this.transformLine, Pen.Color);
                    xPos = endRange - 1;
                    drawPointsCount = this.graphPoints.Count - endRange;
                }

                // Marks
                if (this.Marks == true && this.graphPoints.Count > 0) {
                    // Markers go through the device's fixed pipeline, so the pan is applied by
                    // multiplying View by a translation built from transX/transY and Scale's
                    // translation row, and View is restored afterwards. Count / 2 + 1 markers are
                    // drawn, one per value.
                    Matrix viewBackup = this.parentControl.Device.Transform.View;
                    this.transformMarks = Matrix.Translation(-transX*Scale.M41, -transY*Scale.M42, 0);
                    this.parentControl.Device.Transform.View = Matrix.Multiply(this.parentControl.Device.Transform.View, transformMarks);
                    this.parentControl.Device.Material = this.markerMaterial;
                    this.parentControl.Device.RenderState.PointSize = MarkSize;
                    this.parentControl.Device.SetStreamSource(0, this.MarkerPoints, 0);
                    this.parentControl.Device.DrawPrimitives(PrimitiveType.PointList, 0, this.graphPoints.Count / 2 + 1);
                    this.parentControl.Device.Transform.View = viewBackup;
                }
            } else {
                // These settings are shared by every marker draw in select mode.
                this.parentControl.Device.RenderState.PointSize = MarkSize;
                this.parentControl.Device.SetStreamSource(0, this.MarkerPoints, 0);
                // Every value is stored as two vertices.
                int firstIndex = this.SelectedRange.Min * 2;
                // E.g. values Min 1 and Max 3 sit at vertices 2 and 6.
                int lastIndex = this.SelectedRange.Max * 2;

                // Points before the selection
                if (this.SelectedRange.Min > 0) {
                    // The strip runs through vertex firstIndex, so the normal line ends on the
                    // first selected value, where the selected strip begins; xPos is left at
                    // firstIndex.
                    drawPointsCount = firstIndex + 1;
                    while (drawPointsCount > 1) {
                        int endRange = (drawPointsCount < 400) ? firstIndex + 1 : xPos + 400;
                        int countRange = endRange - xPos;
                        Vector3[] range = this.graphPoints.GetRange(xPos, countRange).ToArray();
                        this.graph.DrawTransform(range, this.transformLine, Pen.Color);
                        xPos = endRange - 1;
                        drawPointsCount = firstIndex + 1 - endRange;
                    }
                    if (this.Marks == true) {
                        Matrix viewBackup = this.parentControl.Device.Transform.View;
                        this.transformMarks = Matrix.Translation(-transX*Scale.M41, -transY*Scale.M42, 0);
                        this.parentControl.Device.Transform.View = Matrix.Multiply(this.parentControl.Device.Transform.View, transformMarks);
                        this.parentControl.Device.Material = this.markerMaterial;
                        // Markers 0..Min-1 are the values before the selection; markers are
                        // counted in values, not vertices.
                        this.parentControl.Device.DrawPrimitives(PrimitiveType.PointList, 0, this.SelectedRange.Min);
                        this.parentControl.Device.Transform.View = viewBackup;
                    }
                }

                // Selected points
                int selectedCount = lastIndex - firstIndex;
                // selectedCount counts the vertices between the first and last selected values. It
                // is 0 when Min equals Max, so no line is drawn, though the marker below still is.
                if (selectedCount > 0) {
                    drawPointsCount = selectedCount;
                    while (drawPointsCount > 0) {
                        int endRange = (drawPointsCount < 400) ? lastIndex + 1 : xPos + 400;
                        int countRange = endRange - xPos;
                        Vector3[] range = this.graphPoints.GetRange(xPos, countRange).ToArray();
                        this.graph.DrawTransform(range, this.transformLine, this.ColorInvers);
                        xPos = endRange - 1;
                        drawPointsCount = lastIndex + 1 - endRange;
                    }
                }
                if (this.Marks == true) {
                    Matrix viewBackup = this.parentControl.Device.Transform.View;
                    this.transformMarks = Matrix.Translation(-transX*Scale.M41, -transY*Scale.M42, 0);
                    this.parentControl.Device.Transform.View = Matrix.Multiply(this.parentControl.Device.Transform.View, transformMarks);
                    this.parentControl.Device.Material = this.markerInversMaterial;
                    // Max - Min + 1 value markers are drawn, starting at Min, in the inverse
                    // material.
                    this.parentControl.Device.DrawPrimitives(PrimitiveType.PointList, this.SelectedRange.Min, this.SelectedRange.Max - this.SelectedRange.Min + 1);
                    this.parentControl.Device.Transform.View = viewBackup;
                }

                // Points after the selection
                int remainingCount = this.graphPoints.Count - 1 - lastIndex;
                // remainingCount is the number of vertices after lastIndex, and the strip starts
                // at lastIndex (xPos) to join the selection. E.g. 5 values (9 vertices) with Min 1
                // and Max 3 give strips 0..2, 2..6 and 6..8.
                if (remainingCount > 0) {
                    drawPointsCount = remainingCount;
                    while (drawPointsCount > 1) {
                        int endRange = (drawPointsCount < 400) ? this.graphPoints.Count : xPos + 400;
                        int countRange = endRange - xPos;
                        Vector3[] range = this.graphPoints.GetRange(xPos, countRange).ToArray();
                        this.graph.DrawTransform(range, this.transformLine, Pen.Color);
                        xPos = endRange - 1;
                        drawPointsCount = this.graphPoints.Count - endRange;
                    }
                    if (this.Marks == true) {
                        Matrix viewBackup = this.parentControl.Device.Transform.View;
                        this.transformMarks = Matrix.Translation(-transX*Scale.M41, -transY*Scale.M42, 0);
                        this.parentControl.Device.Transform.View = Matrix.Multiply(this.parentControl.Device.Transform.View, transformMarks);
                        this.parentControl.Device.Material = this.markerMaterial;
                        // Count / 2 is n - 1 for n values, so Count / 2 - Max is the number of
                        // values after Max. In the example above that is 4 - 3 = 1 marker, at
                        // value 4.
                        this.parentControl.Device.DrawPrimitives(PrimitiveType.PointList, this.SelectedRange.Max + 1, this.graphPoints.Count / 2 - this.SelectedRange.Max);
                        this.parentControl.Device.Transform.View = viewBackup;
                    }
                }
            }
        }

        /// <summary>
        /// Data in 0..10000 is scaled by 0.0002 to 0..2, shifted to -1..1 and stretched by the
        /// rect/client ratio, in that order, since Multiply applies its left matrix first.
        /// </summary>
        internal override void Resize(Rectangle rect)
        {
            sizeRect = new RectangleF(rect.Location, rect.Size);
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
        /// Returns early if the series is already disposed; otherwise it defers to the base class.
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
        /// Converts the mouse position, and a box of hitSnap pixels around it, into data units:
        /// take the offset from sizeRect, scale it to 0..10000, flip Y and remove the pan. Returns
        /// the index of the nearest value inside the box by Manhattan distance, or -1 if there is
        /// none or the series is empty.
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
                Vector2 lowerLimit = new Vector2(
                    (point.X - sizeRect.Left - hitSnap) * 10000 / sizeRect.Width - transX,
                    (sizeRect.Height - point.Y + sizeRect.Top - hitSnap) * 10000 / sizeRect.Height - transY);
                Vector2 upperLimit = new Vector2(
                    (point.X - sizeRect.Left + hitSnap) * 10000 / sizeRect.Width - transX,
                    (sizeRect.Height - point.Y + sizeRect.Top + hitSnap) * 10000 / sizeRect.Height - transY);
                Vector2 pointVect = new Vector2(
                    (point.X - sizeRect.Left) * 10000 / sizeRect.Width - transX,
                    (sizeRect.Height - point.Y + sizeRect.Top) * 10000 / sizeRect.Height - transY);

                float minDistance = 0;
                // Stepping by 2 tests only value vertices and skips the step vertices; i / 2 turns
                // a vertex index into a value index, e.g. vertex 6 is value 3.
                for (int i = 0; i < graphPoints.Count; i+=2)
                {
                    if (graphPoints[i].X > lowerLimit.X &&
                        graphPoints[i].Y > lowerLimit.Y &&
                        graphPoints[i].X < upperLimit.X &&
                        graphPoints[i].Y < upperLimit.Y)
                    {
                        float distance = Math.Abs(pointVect.Y - graphPoints[i].Y) + Math.Abs(pointVect.X - graphPoints[i].X);
                        // Zero stands for no match yet; an exact hit stops the search.
                        if (minDistance == 0 || distance < minDistance)
                        {
                            minDistance = distance;
                            minDistanceIndex = i/2;
                            if (distance == 0)
                                break;
                        }
                    }
                }//for(
            }

            return minDistanceIndex;
        }
    }
}
