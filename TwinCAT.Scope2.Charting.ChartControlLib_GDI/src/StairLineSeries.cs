/*
 * Draws a series as a staircase: each step runs horizontally at the previous value and then
 * vertically to the next one. The values stay in points, in 0..10000 units. Each change sets
 * needResetGraph, and Paint rebuilds the four paths through ResetGPath only while that flag is
 * set. In select mode, gp1 and gp2 hold the normal line and marks, while gp3 and gp4 hold the
 * selected ones, drawn with the inverse pen and brush.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using TwinCAT.Scope2.Charting.ChartingBase;

namespace TwinCAT.Scope2.Charting.ChartControlLib_GDI
{
	/// <summary>
	/// Zusammenfassung für StairLineSeries.
	/// </summary>
	class StairLineSeries : SeriesBase
	{
		List<PointF> points = new List<PointF>();
		// transform-Matrix
		Matrix scaleMatrix = new Matrix();
		GraphicsPath gp1 = new GraphicsPath();
		GraphicsPath gp2 = new GraphicsPath();
		GraphicsPath gp3 = new GraphicsPath();
		GraphicsPath gp4 = new GraphicsPath();



		internal StairLineSeries(ChartCanvasBase parent) : base (parent)
		{
			// Mark paths fill with Winding, so overlapping squares fill solid instead of
			// cancelling out.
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
			points.Add(new PointF(xItem,yItem));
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
			this.points.InsertRange(0, points);
			needResetGraph = true;
			Redraw();
		}

		/// <summary>
		/// Removes begin values from the front, then end values from the back, each only when it
		/// does not exceed the count; a selection is cleared because its indices would no longer
		/// match.
		/// </summary>
		public override void RemoveValues(int begin, int end)
		{
			if (!(begin > points.Count)) 
				points.RemoveRange(0,begin);
			if (!(end > points.Count)) 
				points.RemoveRange(points.Count - end, end);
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
			// GraphicsPath.Reset sets FillMode back to Alternate, so Winding is restored after
			// each reset.
			gp2.FillMode = FillMode.Winding;
			gp3.Reset();
			gp4.Reset();
			gp4.FillMode = FillMode.Winding;

			if (points.Count>0)
			{
				using (Matrix copy = scaleMatrix.Clone())
				{
					// Translate is prepended, so the pan shifts the data in series units before
					// scaling.
					copy.Translate(transX,transY);
					PointF[] pt1 = points.ToArray();
					// The stair outline has 2n-1 points, with point i at index 2i and the corner
					// (x[i], y[i-1]) just before it. Example: (0,0),(1,5),(2,3) becomes
					// (0,0),(1,0),(1,5),(2,5),(2,3).
					PointF[] pt1a = new PointF[points.Count*2 - 1];
					pt1a[0] = pt1[0];
					for (int i = 1; i < points.Count; i++)
					{
						pt1a[i*2 - 1] = new PointF(pt1[i].X,pt1[i - 1].Y);
						pt1a[i*2] = pt1[i];
					}
					copy.TransformPoints(pt1);
					copy.TransformPoints(pt1a);

					RectangleF markRect = new RectangleF(new PointF(0,0),new SizeF(MarkSize,MarkSize));
				

					if (!SelectMode)
					{
						gp1.AddLines(pt1a);
						if (Marks)
						{
							float offset = MarkSize/2;
							foreach (PointF f in pt1)
							{
								markRect.Location = new PointF(f.X - offset,f.Y - offset);
								gp2.AddRectangle(markRect);
							}
						}
					}
					else
					{
						// Select mode splits the outline at the range ends: points 0..Min and
						// Max..n-1 go to gp1, and Min..Max go to gp3. For n = 10, Min 3, Max 6,
						// the outline slices are 0..6, 6..12 and 12..18, sharing their end points
						// so the line stays joined.
						if (SelectedRange.Min>0)
						{
							PointF[] pt2 = new PointF[SelectedRange.Min+1];
							Array.Copy(pt1,0,pt2,0,pt2.Length);
							PointF[] pt2a = new PointF[SelectedRange.Min*2+1];
							Array.Copy(pt1a,0,pt2a,0,pt2a.Length);
							gp1.StartFigure();
							gp1.AddLines(pt2a);
							if (Marks)
							{
								float offset = MarkSize/2;
								for (int i = 0;i<SelectedRange.Min;i++)
								{
									markRect.Location = new PointF(pt1[i].X-offset,pt1[i].Y-offset);
									gp2.AddRectangle(markRect);
								}
							}
						}
						int selPtCount = SelectedRange.Max-SelectedRange.Min;
						if (selPtCount>0)
						{
							PointF[] pt3 = new PointF[selPtCount+1];
							Array.Copy(pt1,SelectedRange.Min,pt3,0,pt3.Length);
							PointF[] pt3a = new PointF[selPtCount*2+1];
							Array.Copy(pt1a,SelectedRange.Min*2,pt3a,0,pt3a.Length);
							gp3.AddLines(pt3a);
						}
						if (Marks)
						{
							float offset = MarkSize/2;
							// Selected marks cover Min to Max inclusive; point Max also gets a
							// normal mark below.
							for (int i = SelectedRange.Min;i<=SelectedRange.Max;i++)
							{
								markRect.Location = new PointF(pt1[i].X-offset,pt1[i].Y-offset);
								gp4.AddRectangle(markRect);
							}
						}
						int nonSelPtCount = points.Count-SelectedRange.Max;
						// A trailing segment needs at least two remaining points.
						if (nonSelPtCount>1)
						{
							PointF[] pt4 = new PointF[nonSelPtCount];
							Array.Copy(pt1,SelectedRange.Max,pt4,0,pt4.Length);
							PointF[] pt4a = new PointF[nonSelPtCount*2-1];
							Array.Copy(pt1a,SelectedRange.Max*2,pt4a,0,pt4a.Length);
							gp1.StartFigure();
							gp1.AddLines(pt4a);
						}
						if (Marks)
						{
							float offset = MarkSize/2;
							for (int i = SelectedRange.Max;i<pt1.Length;i++)
							{
								markRect.Location = new PointF(pt1[i].X-offset,pt1[i].Y-offset);
								gp2.AddRectangle(markRect);
							}
						}
					}
				}
			}

			needResetGraph = false;
		}

		internal override void Resize(Rectangle rect)
		{
			scaleMatrix.Reset();
			scaleMatrix.Translate((float)rect.Left, (float)rect.Top);
			// Maps 0..10000 onto rect with y flipped: (x, y) becomes (Left + x*Width/10000, Top +
			// Height - y*Height/10000). With rect 0,0,1000,500, (5000, 2000) lands at (500, 400).
			scaleMatrix.Scale((float)rect.Width/10000,-(float)rect.Height/10000);
			scaleMatrix.Translate(0,-10000);
			needResetGraph = true;
			Redraw();
		}

		internal override void Paint(Graphics g)
		{
			if (!Visible) return;

			if (needResetGraph) ResetGPath();

			if (Antialias) g.SmoothingMode = SmoothingMode.HighQuality;
			else g.SmoothingMode = SmoothingMode.None;

			try
			{
				g.DrawPath(this.Pen, gp1);
				if (Marks)
				{
					using (Region clippingRegion = new Region(gp2))
					{
						g.FillRegion(this.MarkPen.Brush, clippingRegion);
					}
				}
				if (SelectMode)
				{
					g.DrawPath(this.PenInvers, gp3);
					if (Marks)
					{
						using (Region clippingRegion = new Region(gp4))
						{
							g.FillRegion(this.MarkInversBrush, clippingRegion);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// On overflow or out of memory, the data is dropped and empty paths are built, so
				// later paints do not fail again.
				if (ex is OverflowException || ex is OutOfMemoryException)
				{
					points.Clear();
					ResetGPath();
				}
			}
		}


		protected override void OnMarksChanged()
		{
			needResetGraph = true;
			base.OnMarksChanged ();
		}

		protected override void OnMarkSizeChanged()
		{
			needResetGraph = true;
			base.OnMarkSizeChanged ();
		}

		protected internal override void OnSelectedRangeChanged()
		{
			needResetGraph = true;
			base.OnSelectedRangeChanged ();
		}	

		protected override void Dispose(bool disposing)
		{
			if (disposed) 
				return;
			if (disposing)
			{
				if(points != null) 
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
			base.Dispose (disposing);
		}

		public override int HitPoint(Point point)
		{
			int hitPt = -1;
			int dist = 5;

			if (points.Count <= 0) 
				return -1;

			using (Pen pen = new Pen(Color.Red, dist))
			{
				// Inverts scaleMatrix per axis (Elements 0 and 3 scale, 4 and 5 offset) and
				// removes the pan, giving a ±5 pixel box in series units; the y signs are swapped
				// because the y scale is negative. Pixel (500, 400) on rect 0,0,1000,500 maps back
				// to (5000, 2000).
				PointF pt1 = new PointF(
					(point.X - dist - scaleMatrix.Elements[4])/scaleMatrix.Elements[0] - transX,
					(point.Y + dist - scaleMatrix.Elements[5])/scaleMatrix.Elements[3] - transY);
				PointF pt2 = new PointF(
					(point.X + dist - scaleMatrix.Elements[4])/scaleMatrix.Elements[0] - transX,
					(point.Y - dist - scaleMatrix.Elements[5])/scaleMatrix.Elements[3] - transY);


				PointF cPt = new PointF((point.X- scaleMatrix.Elements[4])/scaleMatrix.Elements[0] - transX,
					(point.Y- scaleMatrix.Elements[5])/scaleMatrix.Elements[3] - transY);

				float minDif = 0;
				for (int i = 0; i < points.Count; i++)
				{
					if (points[i].X>pt1.X && points[i].Y>pt1.Y && points[i].X<pt2.X && points[i].Y<pt2.Y)
					{
						// cPt - points[i]
						float act = Math.Abs(cPt.Y - points[i].Y) + Math.Abs(cPt.X - points[i].X);
						// Keeps the in-box value with the smallest Manhattan distance to the
						// click; a distance of 0 is an exact hit and ends the search.
						if (minDif == 0 || act < minDif)
						{
							minDif = act;
							hitPt = i;

							if (act == 0) break;
						}
					}
				}
				return hitPt;
			} 
		}
	}
}
