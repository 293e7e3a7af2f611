/*
 * Holds a bar chart's data points and draws each one as a vertical line from the baseline YZero up
 * to its value, with an optional square marker. The add, insert and remove methods change the
 * point list and, while Marks is on, a matching list of marker squares; they then flag the paths
 * for rebuilding and request a redraw. ResetGPath sorts the lines and markers into separate paths
 * for points outside and inside SelectedRange and maps them to pixels with scaleMatrix plus the
 * transX/transY offset. Resize builds that matrix from the plot rectangle, Paint rebuilds stale
 * paths before drawing, and HitPoint reverses the same mapping to find the point under the mouse.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections.Generic;

using TwinCAT.Scope2.Charting.ChartingBase;

namespace TwinCAT.Scope2.Charting.ChartControlLib_GDI
{
    /// <summary>
    /// Bar Series object for GDI chart
    /// </summary>
    internal class BarSeries : SeriesBase
    {
        // list of all values for this series
        List<PointF> points = new List<PointF>();

        // transformation matrix
        Matrix scaleMatrix = new Matrix();

        /// <summary>GraphicPath of all visible points</summary>
        private GraphicsPath gp1 = new GraphicsPath();
        /// <summary>
        /// Square of side MarkSize centred on each point, in data units; it is kept index-for-index
        /// with points while Marks is on.
        /// </summary>
        List<RectangleF> markerRects = new List<RectangleF>();
        /// <summary>
        /// Marker squares of points outside the selected range, drawn with MarkPen.
        /// </summary>
        private GraphicsPath gp2 = new GraphicsPath();

        /// <summary>Graphic Path of all selected values</summary>
        private GraphicsPath gp3 = new GraphicsPath();
        /// <summary>
        /// Marker squares of points inside the selected range, drawn with MarkInvers.
        /// </summary>
        private GraphicsPath gp4 = new GraphicsPath();

        internal BarSeries(ChartCanvasBase parent)
            : base(parent)
        {
        }
        #region public methods

        public override void ClearValues()
        {
            points.Clear();
            markerRects.Clear();
            gp1.Reset();
            gp2.Reset();
            gp3.Reset();
            gp4.Reset();
            Redraw();
        }
        public override void AddValue(float xItem, float yItem)
        {
            points.Add(new PointF(xItem, yItem));
            // Example: MarkSize 4 and point (100, 50) give the square (98, 48, 4, 4). It is
            // transformed along with the path, so its on-screen size follows the plot scale.
            if (this.Marks) markerRects.Add(new RectangleF(xItem - MarkSize / 2f, yItem - MarkSize / 2f, MarkSize, MarkSize));
            needResetGraph = true;
            Redraw();
        }
        public override void AddValues(PointF[] points)
        {
            this.points.AddRange(points);
            if (Marks)
            {
                for (int i = 0; i < points.Length; i++)
                {
                    markerRects.Add(new RectangleF(points[i].X - MarkSize / 2f, points[i].Y - MarkSize / 2f, MarkSize, MarkSize));
                }
            }
            needResetGraph = true;
            Redraw();
        }
        public override void InsertValues(PointF[] points)
        {
            this.points.InsertRange(0, points);
            if (Marks)
            {
                // Inserting at index 0 from the last element backwards keeps the markers in the
                // same order as the points added at the front.
                for (int i = points.Length - 1; i >= 0; i--)
                {
                    markerRects.Insert(0, new RectangleF(points[i].X - MarkSize / 2f, points[i].Y - MarkSize / 2f, MarkSize, MarkSize));
                }
            }
            needResetGraph = true;
            Redraw();
        }
        /// <summary>
        /// begin and end are counts to drop from the front and back, not indexes. Example: 10
        /// points, begin 2, end 3 removes two from the front and then the last three, leaving 5. A
        /// count larger than the list skips that removal. The selection is cleared because the
        /// indexes have shifted.
        /// </summary>
        public override void RemoveValues(int begin, int end)
        {
            if (begin <= points.Count) points.RemoveRange(0, begin);
            if (end <= points.Count) points.RemoveRange(points.Count - end, end);
            if(Marks)
            {
                if (begin <= markerRects.Count) markerRects.RemoveRange(0, begin);
                if (end <= markerRects.Count) markerRects.RemoveRange(markerRects.Count - end, end);
            }
            if(SelectMode)
            {
                SelectedRange = new Range<int>();
            }
            needResetGraph = true;
            Redraw();
        }
        #endregion

        #region internal methods

        /// <summary>
        /// Rebuilds the graphic paths from the values.
        /// </summary>
        /// <remarks>Used by the Resize calculation. Cleanup old ressources.</remarks>
        protected override void ResetGPath()
        {
            // reset
            gp1.Reset();
            gp2.Reset();
            gp3.Reset();
            gp4.Reset();

            // if no points exist, we've no need to create paths and transform.
            if (points.Count > 0)
            {
                // Works on a clone so that the per-rebuild translation by transX/transY is not
                // added to scaleMatrix again on each call. Translate prepends by default, so the
                // offset applies in data units before scaling.
                using (Matrix transformMatrix = scaleMatrix.Clone())
                {
                    transformMatrix.Translate(transX, transY);

                    if (!SelectMode)
                    {
                        for (int i = 0; i < points.Count; i++)
                        {
                            gp1.StartFigure();
                            // Each bar is its own open figure, so no connecting line joins
                            // neighbouring bars.
                            gp1.AddLine(new PointF(points[i].X, YZero), points[i]);
                        }
                        if (this.Marks)
                        {
                            gp2.FillMode = FillMode.Alternate;
                            gp2.AddRectangles(markerRects.ToArray());
                        }
                    }
                    else
                    {
                        // The selection covers indexes Min up to but not including Max. Points
                        // below Min go to the unselected paths.
                        if (SelectedRange.Min > 0)
                        {
                            for (int i = 0; i < SelectedRange.Min; i++)
                            {
                                gp1.StartFigure();
                                gp1.AddLine(new PointF(points[i].X, YZero), points[i]);
                            }
                            if (this.Marks)
                            {
                                gp2.FillMode = FillMode.Alternate;
                                gp2.AddRectangles(markerRects.GetRange(0, SelectedRange.Min).ToArray());
                            }
                        }
                        int range = SelectedRange.Max - SelectedRange.Min;
                        if (range > 0)
                        {
                            for (int i = SelectedRange.Min; i < SelectedRange.Max; i++)
                            {
                                gp3.StartFigure();
                                gp3.AddLine(new PointF(points[i].X, YZero), points[i]);
                            }
                        }
                        if (this.Marks)
                        {
                            gp4.StartFigure();
                            gp4.FillMode = FillMode.Alternate;
                            // This takes range markers from Min, that is Min up to but not
                            // including Max.
                            gp4.AddRectangles(markerRects.GetRange(SelectedRange.Min, range).ToArray());
                        }
                        // Points from Max to the end also go to the unselected paths. When
                        // endRange is 0, GetRange returns an empty list and adds no markers.
                        int endRange = points.Count - SelectedRange.Max;
                        if (endRange > 0)
                        {
                            for (int i = SelectedRange.Max; i < points.Count; i++)
                            {
                                gp1.StartFigure();
                                gp1.AddLine(new PointF(points[i].X, YZero), points[i]);
                            }
                        }
                        if (this.Marks)
                        {
                            gp2.AddRectangles(markerRects.GetRange(SelectedRange.Max, endRange).ToArray());
                        }
                        gp3.Transform(transformMatrix);
                        gp4.Transform(transformMatrix);
                    }
                    gp1.Transform(transformMatrix);
                    gp2.Transform(transformMatrix);
                }
            }
            needResetGraph = false;
        }

        /// <summary>
        /// Resize itself to new plottarea size.
        /// </summary>
        internal override void Resize(Rectangle rect)
        {
            scaleMatrix.Reset();
            scaleMatrix.Translate(rect.Left, rect.Top);
            // Maps data space 0..10000 on both axes onto the rectangle, with y flipped. Example:
            // rect (10, 20, 800, 400). Data y 10000 becomes 0 after the inner translate, scales to
            // 0 and lands at pixel 20 (top). Data y 0 gives -10000 × -0.04 = 400, which lands at
            // pixel 420 (bottom). Data x 5000 lands at 10 + 5000 × 0.08 = 410.
            scaleMatrix.Scale(rect.Width / 10000f, -rect.Height / 10000f);
            scaleMatrix.Translate(0, -10000);
            needResetGraph = true;
            ResetGPath();
        }

        internal override void Paint(Graphics g)
        {
            if (!Visible) return;
            // Rebuilding here covers changes that only set the flag, such as added values, so the
            // paths are rebuilt once per paint rather than once per change.
            if (needResetGraph) ResetGPath();
            try
            {
                if (this.Antialias) g.SmoothingMode = SmoothingMode.AntiAlias;
                else g.SmoothingMode = SmoothingMode.None;
                g.DrawPath(Pen, gp1);
                if (Marks) g.DrawPath(MarkPen, gp2);
                if (SelectMode)
                {
                    g.DrawPath(PenInvers, gp3);
                    if (Marks) g.DrawPath(MarkInvers, gp4);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.Fail(ex.Message, ex.ToString());
                // On an OverflowException all points are dropped and the paths are rebuilt empty,
                // so later paints do not fail the same way.
                if (ex is System.OverflowException)
                {
                    points.Clear();
                    ResetGPath();
                }
            }
        }

        protected override void OnMarksChanged()
        {
            // The marker list is rebuilt from every point, because markers are recorded only while
            // Marks is on.
            markerRects.Clear();
            if (this.Marks)
            {
                for (int i = 0; i < points.Count; i++)
                {
                    markerRects.Add(new RectangleF(points[i].X - MarkSize / 2f, points[i].Y - MarkSize / 2f, MarkSize, MarkSize));
                }
            }
            base.OnMarksChanged();
        }

        protected internal override void OnSelectedRangeChanged()
        {
            base.OnSelectedRangeChanged();
            // The paths are rebuilt at once so the split between the selected and unselected paths
            // follows the new range.
            ResetGPath();
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposed) return;
            if (disposing)
            {
                if(points != null) points.Clear();
                if (gp1 != null) gp1.Dispose();
                if (markerRects != null) markerRects.Clear();
                if (gp2 != null) gp2.Dispose();
                if (scaleMatrix != null) scaleMatrix.Dispose();
                if (gp3 != null) gp3.Dispose();
                if (gp4 != null) gp4.Dispose();
            }
            // call the base Dispose
            base.Dispose(disposing);
        }

        public override int HitPoint(Point point)
        {
            // Returns the index of the nearest point within a box of plus or minus 5 pixels around
            // the mouse, or -1 if no point is inside the box.
            int lastIndex = -1;
            int tollerance = 5;

            if (points.Count <= 0) return -1;

            // convert screen to userspace
            PointF tmpPointMin = new PointF((point.X - tollerance - scaleMatrix.Elements[4]) / scaleMatrix.Elements[0] - transX, (point.Y + tollerance - scaleMatrix.Elements[5]) / scaleMatrix.Elements[3] - transY);
            // Inverts scaleMatrix by hand. Elements[0] and [3] are the x and y scales, and [4] and
            // [5] are the pixel offsets; transX/transY is then subtracted. Because the y scale is
            // negative, point.Y + tolerance gives the smaller data y. That makes tmpPointMin the
            // lower-left corner of the box and tmpPointMax the upper-right.
            PointF tmpPointMax = new PointF((point.X + tollerance - scaleMatrix.Elements[4]) / scaleMatrix.Elements[0] - transX, (point.Y - tollerance - scaleMatrix.Elements[5]) / scaleMatrix.Elements[3] - transY);
            PointF point2 = new PointF((point.X - scaleMatrix.Elements[4]) / scaleMatrix.Elements[0] - transX, (point.Y - scaleMatrix.Elements[5]) / scaleMatrix.Elements[3] - transY);
            float smallestMu = 0;
            using (Pen pen = new Pen(Color.Red, tollerance))
            {
                for (int i = 0; i < points.Count; i++)
                {
                    // The comparisons are strict, so a point lying exactly on the box edge is
                    // skipped.
                    if ((points[i].X <= tmpPointMin.X) || (points[i].Y <= tmpPointMin.Y) || (points[i].X >= tmpPointMax.X) || (points[i].Y >= tmpPointMax.Y)) continue;

                    // Manhattan distance in data units between the mouse position and the point.
                    float mu = Math.Abs(point2.Y - points[i].Y) + Math.Abs(point2.X - points[i].X);
                    // smallestMu being 0 stands for no candidate yet. An exact hit with mu 0 is
                    // taken and the loop stops at once.
                    if (smallestMu == 0f || mu < smallestMu)
                    {
                        smallestMu = mu;
                        lastIndex = i;
                        if (mu == 0) break;
                    }

                }
            }

            return lastIndex;
        }
    }
}
