/*
 * Keeps a list of samples in a 0 to 10000 data space and turns them into cached GDI+ paths for a
 * line chart with optional square marks. Editing methods change the list, set needResetGraph and
 * request a repaint. Paint rebuilds the paths through ResetGPath only when that flag is set, so
 * several edits cost one rebuild. ResetGPath maps each sample through scaleMatrix, which Resize
 * builds from the canvas rectangle, plus the base class offsets transX and transY. When a range is
 * selected, the line and marks are split so the selected part is drawn in inverted colours on top,
 * and HitPoint runs the same mapping backwards to find a sample under a pixel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Diagnostics;
using TwinCAT.Scope2.Charting.ChartingBase;

namespace TwinCAT.Scope2.Charting.ChartControlLib_GDI
{
    class LineSeries : SeriesBase
    {
        /// <summary>
        /// Samples in data units, in insertion order; SelectedRange and HitPoint both work with
        /// indices into this list.
        /// </summary>
        List<PointF> points = new List<PointF>();
        /// <summary>
        /// Maps data space to canvas pixels; Resize rebuilds it and ResetGPath only uses a clone of
        /// it.
        /// </summary>
        Matrix scaleMatrix = new Matrix();
        /// <summary>
        /// gp1 holds the unselected line, gp2 the marks outside the selection, gp3 the selected
        /// stretch of line and gp4 the marks inside it; Paint draws them in that order, so selected
        /// parts end up on top.
        /// </summary>
        GraphicsPath gp1 = new GraphicsPath();
        GraphicsPath gp2 = new GraphicsPath();
        GraphicsPath gp3 = new GraphicsPath();
        GraphicsPath gp4 = new GraphicsPath();

        internal LineSeries(ChartCanvasBase parent):base(parent)
        {
            // Winding fill makes overlapping mark squares fill as one area; in alternate mode
            // their overlaps would come out empty.
            gp2.FillMode = FillMode.Winding;
            gp4.FillMode = FillMode.Winding;
        }

        public override void ClearValues()
        {
            points.Clear();
            gp1.Reset();
            gp2.Reset();
            gp3.Reset();
            gp4.Reset();
            Redraw();
        }

        public override void AddValue(float xItem, float yItem)
        {
            points.Add(new PointF(xItem, yItem));
            // Only flags the paths as stale; the rebuild happens in Paint, so many appends between
            // repaints cost a single rebuild.
            needResetGraph = true;
            Redraw();
        }

        public override void AddValues(PointF[] points)
        {
            this.points.AddRange(points);
            
 
            needResetGraph = true;
            Redraw();
        }

        public override void InsertValues(PointF[] points)
        {
            // Prepends, so every existing index moves up by points.Length.
            this.points.InsertRange(0, points);

            needResetGraph = true;
            Redraw();
        }

        /// <summary>
        /// Trims begin samples from the front, then end samples from the back, skipping each step
        /// whose count exceeds the samples left. Example: with 10 samples, begin 2 and end 3
        /// removes indices 0 and 1, then the last 3 of the remaining 8, leaving 5.
        /// </summary>
        public override void RemoveValues(int begin, int end)
        {
            if (begin <= points.Count)
            points.RemoveRange(0, begin) ;

            if(end<=points.Count)
            points.RemoveRange(points.Count-end, end); 

            // Removal shifts indices, so a stored selection would point at other samples; it is
            // replaced with a new range.
            if (SelectMode)
            {
                SelectedRange = new Range<int>();
            }

            needResetGraph = true;
            Redraw();
        }

        protected override void ResetGPath()
		{
            gp1.Reset();
			gp2.Reset();
			// GraphicsPath.Reset also sets the fill mode back to alternate, so winding must be set
			// again after each reset.
			gp2.FillMode=FillMode.Winding;
			gp3.Reset();
			gp4.Reset();
			gp4.FillMode=FillMode.Winding;
			if(points.Count>0)
			{

				// Matrix.Translate prepends by default, so the offset is added in data units
				// before scaling. The clone keeps scaleMatrix itself free of the offset.
				using(Matrix m=scaleMatrix.Clone())
				{
					m.Translate(transX,transY);
					PointF[] pts=points.ToArray();
					m.TransformPoints(pts);

					// One MarkSize square is reused for every mark; subtracting half its size
					// centres it on the sample.
					RectangleF rect = new RectangleF(new PointF(0, 0), new SizeF(MarkSize, MarkSize));

					if (!SelectMode)
					{
					    gp1.AddLines(pts);
                        if (Marks)
                        {
                            float f = MarkSize / 2f;
                            foreach (PointF p in pts)
                            {
                                rect.Location = new PointF(p.X - f, p.Y - f);
                                gp2.AddRectangle(rect);
                            }
                        }
					}
                    else
					{
                        // Select mode splits the samples at SelectedRange.Min and Max. Both must
                        // be valid indices with Min not above Max, or Array.Copy throws. Example
                        // with 10 samples, Min 3 and Max 6: gp1 gets 0 to 3 and, as a separate
                        // figure, 6 to 9. gp3 gets 3 to 6, gp2 marks 0 to 2 and 6 to 9, and gp4
                        // marks 3 to 6.
                        if (SelectedRange.Min > 0)
                        {
                            // Copies through Min inclusive, so the unselected line reaches the
                            // first selected sample without a gap.
                            PointF[] pts1 = new PointF[SelectedRange.Min + 1];
                            Array.Copy(pts, 0, pts1, 0, pts1.Length);
                            gp1.StartFigure();
                            gp1.AddLines(pts1);
                            if (Marks)
                            {
                                float f = MarkSize / 2f;
                                for (int i = 0; i < SelectedRange.Min; i++)
                                {
                                    rect.Location = new PointF(pts[i].X - f, pts[i].Y - f);
                                    gp2.AddRectangle(rect);
                                }
                            }
                        }

						int length=SelectedRange.Max-SelectedRange.Min;
						if(length>0)
						{
							PointF[] pts2 = new PointF[length+1];	// for continous line
							Array.Copy(pts, SelectedRange.Min, pts2, 0, pts2.Length);
							gp3.AddLines(pts2);
						}
                        if (Marks)
                        {
                            float f = MarkSize / 2f;
                            for (int i = SelectedRange.Min; i <= SelectedRange.Max; i++)
                            {
                                rect.Location = new PointF(pts[i].X - f, pts[i].Y - f);
                                gp4.AddRectangle(rect);
                            }
                        }



                        int length2 = points.Count - SelectedRange.Max;
                        // A single remaining sample cannot form a segment, so the tail is added
                        // only when it has at least two.
                        if (length2 > 1)
                        {
                            PointF[] pts2 = new PointF[length2];
                            Array.Copy(pts, SelectedRange.Max, pts2, 0, pts2.Length);
                            // StartFigure keeps the tail from being joined to the head across the
                            // selection.
                            gp1.StartFigure();
                            gp1.AddLines(pts2);
                        }
                        // The mark at Max goes into gp2 here as well as into gp4; gp4 is painted
                        // later, so it shows inverted.
                        if (Marks)
                        {
                            float f = MarkSize / 2f;
                            for (int i = SelectedRange.Max; i < pts.Length; i++)
                            {
                                rect.Location = new PointF(pts[i].X - f, pts[i].Y - f);
                                gp2.AddRectangle(rect);
                            }
                        }
                    }
                }
            }
            needResetGraph=false;
		}

        /// <summary>
        /// Builds the mapping so that 0 to 10000 spans the rectangle and Y grows upwards. The three
        /// prepended steps compose to x' = Left + x·Width/10000 and y' = Top + Height·(10000 −
        /// y)/10000. Example: rect (0, 0, 500, 200) maps (5000, 2500) to (250, 150).
        /// </summary>
        internal override void Resize(Rectangle rect)
        {
            scaleMatrix.Reset();
            scaleMatrix.Translate(rect.Left, rect.Top);
            scaleMatrix.Scale(rect.Width/10000f, -rect.Height/10000f);
			
            scaleMatrix.Translate(0, -10000);

            needResetGraph = true;
            Redraw();
        }
		
        internal override void Paint(Graphics g)
        {
            if (!Visible)
                return;
            if (needResetGraph)
                ResetGPath();

            if (Antialias)
                g.SmoothingMode = SmoothingMode.HighQuality;
            else
                g.SmoothingMode = SmoothingMode.None;
            try
            {
                g.DrawPath(Pen,gp1);



                // Marks are filled rather than stroked, through a region built from the path, so
                // the path's winding mode decides the covered area.
                if (Marks)
                {
                    using (Region mark=new Region(gp2))
                    {
                        g.FillRegion(MarkPen.Brush, mark);
                    }
                }

                if (SelectMode)
                {
                    g.DrawPath(PenInvers, gp3);
                    if (Marks)
                    {
                        using (Region mark = new Region(gp4))
                        {
                            g.FillRegion(MarkInversBrush, mark);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Debug.Fail(ex.Message, ex.ToString());
                // For these two failures the samples are dropped and the paths rebuilt empty, so
                // later paints do not meet the same geometry again.
                if (ex is OverflowException || ex is OutOfMemoryException)
                {
                    points.Clear();
                    ResetGPath();
                }
            }


        }

        /// <summary>
        /// Marks, mark size and selection all change what the cached paths contain, so each of
        /// these overrides flags them as stale before the base handler repaints.
        /// </summary>
        protected override void OnMarksChanged()
        {
            needResetGraph = true;
            base.OnMarksChanged();
            
        }
        protected override void OnMarkSizeChanged()
        {
            needResetGraph = true;
            base.OnMarkSizeChanged();
        }
        protected internal override void OnSelectedRangeChanged()
        {
            needResetGraph = true;
            base.OnSelectedRangeChanged();
        }
        /// <summary>
        /// Releases the paths and matrix owned here, then lets the base release its pens and set
        /// disposed; a repeated call stops at the disposed check.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing) // only dispose managed resources
            {
                        if(points!=null)
                            points.Clear();
                        if (gp1 != null)
                            gp1.Dispose();
                        if (gp2 != null)
                            gp2.Dispose();
                        if (scaleMatrix != null)
                            scaleMatrix.Dispose();
                        if (gp3 != null)
                            gp3.Dispose();
                        if (gp4 != null)
                            gp4.Dispose();
            }
            base.Dispose(disposing);

        }

        /// <summary>
        /// Returns the index of the sample nearest a pixel, or -1. The pixel is mapped back to data
        /// units by inverting scaleMatrix (Elements 0 and 3 are the scales, 4 and 5 the offsets)
        /// and subtracting transX and transY. Only samples strictly inside a ±5 pixel box count,
        /// and the smallest sum of X and Y distance in data units wins. Example: on a
        /// 500-pixel-wide canvas one pixel is 20 units, so the box spans 100 units each way in X.
        /// </summary>
        public override int HitPoint(System.Drawing.Point point)
        {
            int hitIndex = -1;
            int epsilon = 5;

            // No points give -1, the same result as when no sample lies in the box.
            if (points.Count <= 0)
                return -1;

            using (Pen tmpPen = new Pen(Color.Red, epsilon))
            {
                // Builds a box of ±epsilon pixels around the click, inverted through scaleMatrix
                // and then shifted back by transX and transY. Because the Y scale is negative,
                // point.Y + epsilon gives the lower Y bound.
                PointF leftTop = new PointF((point.X - epsilon - scaleMatrix.Elements[4]) / scaleMatrix.Elements[0] - transX, (point.Y + epsilon - scaleMatrix.Elements[5]) / scaleMatrix.Elements[3] - transY);
                PointF rightBottom = new PointF((point.X + epsilon - scaleMatrix.Elements[4]) / scaleMatrix.Elements[0] - transX, (point.Y - epsilon - scaleMatrix.Elements[5]) / scaleMatrix.Elements[3] - transY);
                PointF hit = new PointF((point.X - scaleMatrix.Elements[4]) / scaleMatrix.Elements[0] - transX, (point.Y - scaleMatrix.Elements[5]) / scaleMatrix.Elements[3] - transY);
                // Zero also means that there is no candidate yet; an exact hit ends the search at
                // once, since nothing can beat distance zero.
                float bestDiff = 0;
                for (int i = 0; i < points.Count; i++)
                {
                    if (points[i].X > leftTop.X && points[i].Y > leftTop.Y && points[i].X < rightBottom.X && points[i].Y < rightBottom.Y)
                    {
                        float diff = Math.Abs(hit.Y - points[i].Y) + Math.Abs(hit.X - points[i].X);
                        if (bestDiff == 0 || diff < bestDiff)
                        {
                            bestDiff = diff;
                            hitIndex = i;
                            if (diff == 0)
                            {
                                break;
                            }
                        }

                    }
                }


            }

            return hitIndex;
        }

    }
}
