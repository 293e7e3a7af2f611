/*
 * Drives the GDI chart control end to end: each test builds a Scope fixture, adds graphs, cursors
 * or axis settings, then either renders to a bitmap and checks pixel colours at value coordinates
 * or calls the canvas's protected mouse and key handlers and checks axis ranges, cursor values,
 * selections and zoom events. Px turns a value into a canvas pixel from the axes' current
 * DisplayRange and the canvas rectangle, so it reflects the last layout. Drawn shifts that pixel
 * by the canvas location, matching where Render draws the canvas into the bitmap. Tests that wait
 * for wheel events poll with DoEvents for up to about one second.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TwinCAT.Scope2.Charting.ChartingBase;
using Xunit;
using Cursor = TwinCAT.Scope2.Charting.ChartingBase.Cursor;
using GdiFactory = TwinCAT.Scope2.Charting.ChartControlLib_GDI.ChartFactory;

namespace TwinCAT.Scope2.Tests
{
    public class ChartingTests
    {
        // A ChartControl with one GDI chart and an X and a Y axis, shown in a Form.
        sealed class Scope : IDisposable
        {
            public readonly Form Form = new Form { Width = 640, Height = 420 };
            public readonly ChartControl Control = new ChartControl { Dock = DockStyle.Fill };
            public readonly Chart Chart;
            public readonly Axis X = new Axis(Orientation.Horizontal), Y = new Axis(Orientation.Vertical);

            /// <summary>
            /// Both axes start at a manual 0..max range. Showing the form creates the window
            /// handles, and DoEvents runs the pending messages, so the canvas has a size before any
            /// test maps values to pixels.
            /// </summary>
            public Scope(double max = 10)
            {
                Form.Controls.Add(Control);
                Chart = new Chart(Control, new GdiFactory());
                Chart.XAxes.Add(X);
                Chart.YAxes.Add(Y);
                Control.Charts.Add(Chart);
                X.ManualRange = new ValueRange(0, max);
                Y.ManualRange = new ValueRange(0, max);
                Form.Show();
                Application.DoEvents();
            }

            public ChartCanvasBase Canvas => Chart.Canvas;

            /// <summary>
            /// The cast throws InvalidCastException if AddGraph returns a graph of another type.
            /// Double arrays from Seq give a Graph&lt;double, double&gt;; int or long arrays give a
            /// graph of that type.
            /// </summary>
            public Graph<TX, TY> Add<TX, TY>(Color color, TX[] xs, TY[] ys)
                where TX : IComparable, IConvertible where TY : IComparable, IConvertible
            {
                var g = (Graph<TX, TY>)Chart.AddGraph<TX, TY>(X, Y);
                g.Color = color;
                g.AddRange(xs, ys);
                return g;
            }

            /// <summary>
            /// ForceDetermin runs before drawing so the ranges used by Px match the picture. The
            /// control is drawn first and the canvas over it at its own bounds, the same offset
            /// that Drawn adds.
            /// </summary>
            public Bitmap Render()
            {
                Control.ForceDetermin();
                var bmp = new Bitmap(Control.Width, Control.Height);
                Control.DrawToBitmap(bmp, Control.ClientRectangle);
                Canvas.DrawToBitmap(bmp, Canvas.Bounds);
                return bmp;
            }

            // Canvas pixel of the value (vx, vy); a logarithmic axis holds decades in DisplayRange.
            public Point Px(double vx, double vy)
            {
                // Only Y is taken as logarithmic. Example with a 0..10 range and a canvas
                // rectangle 500 wide starting at left 20: vx = 2 gives 20 + round(2 / 10 * 500) =
                // 120. Y counts up from the bottom edge, and on a log axis 100 becomes 2, the top
                // of a 0..2 range.
                Rectangle r = Canvas.CanvasRect;
                if (Y.Logarithmic) vy = Math.Log10(vy);
                return new Point(
                    r.Left + (int)Math.Round((vx - X.DisplayRange.Min) / X.DisplayRange.Difference * r.Width),
                    r.Bottom - (int)Math.Round((vy - Y.DisplayRange.Min) / Y.DisplayRange.Difference * r.Height));
            }

            // True when a pixel next to the value (vx, vy) has the given colour's dominant channel.
            public bool Drawn(Bitmap bmp, double vx, double vy, Color c)
            {
                // Looks at the 3x3 block around the point, so a line one pixel off still counts. A
                // pixel matches when each channel is within 89 of the colour: red (255, 0, 0)
                // accepts (200, 50, 50) but not white, whose green differs by 255.
                Point p = Px(vx, vy);
                p.Offset(Canvas.Location);
                for (int dx = -1; dx <= 1; dx++)
                    for (int dy = -1; dy <= 1; dy++)
                    {
                        Color q = bmp.GetPixel(p.X + dx, p.Y + dy);
                        if (Math.Abs(q.R - c.R) < 90 && Math.Abs(q.G - c.G) < 90 && Math.Abs(q.B - c.B) < 90)
                            return true;
                    }
                return false;
            }

            public void Mouse(string handler, Point p, MouseButtons button = MouseButtons.Left, int delta = 0)
            {
                // The protected handler is looked up on Control and invoked on the canvas, so the
                // canvas's override runs. One click; delta is the wheel amount, 120 per notch.
                typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(Canvas, new object[] { new MouseEventArgs(button, 1, p.X, p.Y, delta) });
            }

            public void Drag(Point from, Point to)
            {
                // The buttonless move first gives the canvas the start position before the press.
                Mouse("OnMouseMove", from, MouseButtons.None);
                Mouse("OnMouseDown", from);
                Mouse("OnMouseMove", to);
                Mouse("OnMouseUp", to);
            }

            public void Key(Keys key)
            {
                typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(Canvas, new object[] { new KeyEventArgs(key) });
            }

            public void Dispose() { Form.Dispose(); }
        }

        /// <summary>
        /// Accepts expected ± 0.06, which absorbs the rounding of Px to whole pixels.
        /// </summary>
        static void Near(double expected, double actual) => Assert.InRange(actual, expected - 0.06, expected + 0.06);

        static double[] Seq(params double[] v) => v;

        [Fact]
        public void GraphsAreDrawnWhereTheirPointsLie()
        {
            using (var s = new Scope())
            {
                // Red runs from (0,0) to (10,10); blue from (0,3) to (10,7), so at x = 2.5 it is
                // at 3 + 4 * 0.25 = 4 and at x = 7.5 at 6. The point (2, 8) lies on neither line.
                s.Add(Color.Red, Seq(0, 10), Seq(0, 10));
                s.Add(Color.Blue, new[] { 0, 10 }, new[] { 3, 7 });
                Bitmap bmp = s.Render();
                Assert.True(s.Drawn(bmp, 2, 2, Color.Red) && s.Drawn(bmp, 8, 8, Color.Red));
                Assert.True(s.Drawn(bmp, 2.5, 4, Color.Blue) && s.Drawn(bmp, 7.5, 6, Color.Blue));
                Assert.False(s.Drawn(bmp, 2, 8, Color.Red) || s.Drawn(bmp, 2, 8, Color.Blue));
            }
        }

        [Fact]
        public void DataAndLookFollowChanges()
        {
            using (var s = new Scope())
            {
                var g = s.Add(Color.Red, Seq(2, 4), Seq(2, 4));
                // After the insert the points are (0,1), (2,2), (4,4); Change sets index 1 to
                // (2,9) and RemoveLast drops (4,4). The line from (0,1) to (2,9) passes (1,5).
                g.Insert(0.0, 1.0);
                g.Change(1, 2.0, 9.0);
                g.RemoveLast();
                Assert.Equal(Seq(0, 2), g.XValues);
                Assert.Equal(Seq(1, 9), g.YValues);
                Bitmap bmp = s.Render();
                Assert.True(s.Drawn(bmp, 1, 5, Color.Red));

                g.SeriesType = SeriesTypes.Bar;
                bmp = s.Render();
                // A bar stands at x = 2 up to 9, so (2,5) is covered while the former line's
                // midpoint (1,5) is not.
                Assert.True(s.Drawn(bmp, 2, 5, Color.Red) && !s.Drawn(bmp, 1, 5, Color.Red));

                g.SeriesType = SeriesTypes.Stair;
                g.Color = Color.Lime;
                g.YScaleFactor = 0.5;
                g.YOffset = 2;
                // Scale 0.5 and offset 2 turn y values 1 and 9 into 2.5 and 6.5. The stair's step
                // at x = 2 spans 2.5..6.5, covering y = 4 but not 8.
                Assert.Equal(2.5, g.YExtreme.Min);
                Assert.Equal(6.5, g.YExtreme.Max);
                bmp = s.Render();
                Assert.True(s.Drawn(bmp, 2, 4, Color.Lime) && !s.Drawn(bmp, 2, 8, Color.Lime));

                g.Marks = true;
                g.MarkSize = 9;
                g.MarkColor = Color.Blue;
                GC.Collect(); GC.WaitForPendingFinalizers();
                bmp = s.Render();
                // The blue mark of size 9 around the last point (2, 6.5) reaches x = 2.1.
                Assert.True(s.Drawn(bmp, 2.1, 6.5, Color.Blue));

                g.ClearValues();
                g.AddRange(Seq(0, 1, 2, 3, 4, 5, 6, 7), Seq(0, 1, 2, 3, 4, 5, 6, 7));
                // For 3, 4, 5, 6 to remain after RemoveFirst, the two trims must leave 2..6,
                // keeping one point beyond each bound of 2.5 and 5.5.
                g.RemoveBeginSmallerX(2.5);
                g.RemoveEndGreaterX(5.5);
                g.RemoveFirst();
                Assert.Equal(Seq(3, 4, 5, 6), g.XValues);
                g.ClearValues();
                Assert.Equal(0, g.Count);
                Assert.False(s.Drawn(s.Render(), 2, 4, Color.Lime));
            }
        }

        [Fact]
        public void AxesScaleToTheDataOrTheManualRange()
        {
            using (var s = new Scope())
            {
                s.X.Autoscale = true;
                s.Y.Autoscale = true;
                s.Add(Color.Red, Seq(1, 9), Seq(3, 47));
                Bitmap bmp = s.Render();
                // (5, 25) is the midpoint of the line from (1,3) to (9,47), so it is drawn
                // whatever range the autoscale picks.
                Assert.True(s.Drawn(bmp, 5, 25, Color.Red));

                s.Y.Autoscale = false;
                s.Y.ManualRange = new ValueRange(0, 100);
                // The manual range shows in DisplayRange before any render.
                Assert.Equal(100, s.Y.DisplayRange.Max);
                Assert.True(s.Drawn(s.Render(), 5, 25, Color.Red));

                s.Y.ManualRange = new ValueRange(1, 100);
                s.Y.Logarithmic = true;
                bmp = s.Render();
                // A manual 1..100 on a logarithmic axis gives the decades 0..2. The line is
                // straight in log space, so at x = 5 it passes log y = (log 3 + log 47) / 2, that
                // is y = sqrt(3 * 47).
                Assert.Equal(0, s.Y.DisplayRange.Min);
                Assert.Equal(2, s.Y.DisplayRange.Max);
                Assert.True(s.Drawn(bmp, 5, Math.Sqrt(3 * 47), Color.Red));
                s.Y.LabelFormatType = LabelFormatType.NumericShort;
                s.X.LabelFormatType = LabelFormatType.TimeSpan;

                // The chart's title label stands among the axes it clears.
                s.Chart.XAxes.Clear();
                s.Chart.YAxes.Clear();
                Assert.Empty(s.Chart.YAxes);
            }
        }

        [Fact]
        public void MouseZoomsPansAndScales()
        {
            using (var s = new Scope())
            {
                s.Add(Color.Red, Seq(0, 10), Seq(0, 10));
                s.Render();
                s.Chart.AutoZoom = true;
                s.Canvas.DefaultMouseMode = MouseMode.Zoom;
                // The drag runs from the lower right to the upper left, and the ranges still come
                // out 3..7 and 4..8: corner order does not matter.
                s.Drag(s.Px(7, 4), s.Px(3, 8));
                Near(3, s.X.DisplayRange.Min); Near(7, s.X.DisplayRange.Max);
                Near(4, s.Y.DisplayRange.Min); Near(8, s.Y.DisplayRange.Max);
                s.X.ManualRange = new ValueRange(0, 10);
                s.Y.ManualRange = new ValueRange(0, 10);
                s.Drag(s.Px(2, 8), s.Px(6, 2));
                Near(2, s.X.DisplayRange.Min); Near(6, s.X.DisplayRange.Max);
                Near(2, s.Y.DisplayRange.Min); Near(8, s.Y.DisplayRange.Max);

                s.Chart.AutoPanning = true;
                s.Canvas.DefaultMouseMode = MouseMode.Panning;
                // Dragging one unit right and one down shifts the ranges by -1 in x and +1 in y:
                // 2..6 becomes 1..5 and 2..8 becomes 3..9.
                s.Drag(s.Px(4, 4), s.Px(5, 3));
                Near(1, s.X.DisplayRange.Min); Near(5, s.X.DisplayRange.Max);
                Near(3, s.Y.DisplayRange.Min); Near(9, s.Y.DisplayRange.Max);

                s.X.ManualRange = new ValueRange(0, 10);
                s.Y.ManualRange = new ValueRange(0, 10);
                // One notch up at the centre shrinks each span from 10 to 9 around 5, giving
                // 0.5..9.5.
                s.Mouse("OnMouseWheel", s.Px(5, 5), MouseButtons.None, 120);
                Near(0.5, s.X.DisplayRange.Min); Near(9.5, s.X.DisplayRange.Max);
                Near(0.5, s.Y.DisplayRange.Min); Near(9.5, s.Y.DisplayRange.Max);
                bool ended = false;
                // ScaleWheelEnds is subscribed after the wheel event, so the test expects it to
                // fire later, while DoEvents runs.
                s.Canvas.ScaleWheelEnds += (o, e) => ended = true;
                for (int i = 0; i < 100 && !ended; i++) { System.Threading.Thread.Sleep(10); Application.DoEvents(); }
                Assert.True(ended);
            }
        }

        [Fact]
        public void CursorsShowTheValuesUnderThem()
        {
            using (var s = new Scope())
            {
                var v = new Cursor(CursorDirection.Vertical, Color.Blue, 1, System.Drawing.Drawing2D.DashStyle.Solid);
                var h = new Cursor(CursorDirection.Horizontal);
                s.Chart.Cursors.Add(v);
                s.Chart.Cursors.Add(h);
                // Position is a fraction of the canvas: 0.25 of 0..10 is 2.5 and 0.5 is 5.
                v.Position = 0.25f;
                h.Position = 0.5f;
                Near(2.5, v.CursorValues.Single());
                Near(5, h.CursorValues.Single());

                s.Canvas.DefaultMouseMode = MouseMode.Zoom;
                // The zoom drag starts on the vertical cursor at 2.5, so it moves the cursor to
                // 7.5 instead of zooming, and the mouse mode becomes Cursor.
                s.Drag(s.Px(2.5, 8), s.Px(7.5, 8));
                Assert.Equal(MouseMode.Cursor, s.Canvas.MouseMode);
                Near(7.5, v.CursorValues.Single());
                Assert.True(s.Drawn(s.Render(), 7.5, 8, Color.Blue));
                float before = v.Position;
                s.Key(Keys.Right);
                // The Right key moves the cursor by one canvas pixel, 1 / Canvas.Width of the
                // position.
                Assert.Equal(before + 1f / s.Canvas.Width, v.Position, 5);

                s.X.ManualRange = new ValueRange(10, 20);
                s.Render();
                // The cursor keeps its fraction of about 0.75, so on the new range 10..20 it reads
                // 17.5.
                Near(17.5, v.CursorValues.Single());
            }
        }

        [Fact]
        public void SelectModeAndHitPointPickPoints()
        {
            using (var s = new Scope())
            {
                double[] v = Enumerable.Range(0, 11).Select(i => (double)i).ToArray();
                var g = s.Add(Color.Red, v, v);
                s.Render();
                // The points lie on the diagonal; (3,3) hits index 3, while (3,8) is off every
                // point and gives -1.
                Assert.Equal(3, g.HitPoint(s.Px(3, 3)));
                Assert.Equal(-1, g.HitPoint(s.Px(3, 8)));

                s.Canvas.DefaultMouseMode = MouseMode.Select;
                // In Select mode the two clicks on points 2 and 6 pick the graph and the range
                // between them; Right then moves the range end to 7.
                s.Mouse("OnMouseDown", s.Px(2, 2));
                s.Mouse("OnMouseDown", s.Px(6, 6));
                Assert.Same(g, s.Canvas.SelectedGraph);
                Assert.Equal(2, g.SelectedRange.Min);
                Assert.Equal(6, g.SelectedRange.Max);
                s.Key(Keys.Right);
                Assert.Equal(7, g.SelectedRange.Max);
                // An end at the point count is clamped to the last point, and the range draws.
                g.SelectRange(2, g.Count);
                // Count is 11, so an end of 11 clamps to index 10.
                Assert.Equal(10, g.SelectedRange.Max);
                s.Render();
                s.Key(Keys.Escape);
                Assert.Null(s.Canvas.SelectedGraph);

                s.Canvas.DefaultMouseMode = MouseMode.ToolTip;
                s.Mouse("OnMouseDown", s.Px(5, 5));

                // A selected graph that is disposed leaves the canvas without a selection.
                s.Canvas.DefaultMouseMode = MouseMode.Select;
                s.Mouse("OnMouseDown", s.Px(2, 2));
                Assert.Same(g, s.Canvas.SelectedGraph);
                g.Dispose();
                Assert.Null(s.Canvas.SelectedGraph);
            }
        }

        /// <summary>
        /// Columns: the mode, the range with the points 3, 13 and 47, and the range after 47 is
        /// removed. AutoGrowOnly and MinMaxGrowOnly keep their range; MinMaxAbs mirrors the largest
        /// magnitude, 47 and then 13.
        /// </summary>
        [Theory]
        [InlineData(ScaleModes.AutoGrowOnly, 0, 50, 0, 50)]
        [InlineData(ScaleModes.AutoGrowNShrink, 0, 50, 3, 13)]
        [InlineData(ScaleModes.MinMax, 3, 47, 3, 13)]
        [InlineData(ScaleModes.MinMaxGrowOnly, 3, 47, 3, 47)]
        [InlineData(ScaleModes.MinMaxAbs, -47, 47, -13, 13)]
        [InlineData(ScaleModes.ZeroAutoGrowNShrink, -2.5, 47.5, -1.5, 13.5)]
        public void AutoScaleFollowsTheScaleMode(ScaleModes mode, double min, double max, double shrunkMin, double shrunkMax)
        {
            using (var s = new Scope())
            {
                s.Y.ScaleMode = mode;
                s.Y.Autoscale = true;
                var g = s.Add(Color.Red, Seq(0, 1, 2), Seq(3, 13, 47));
                // YGrowOnly is turned off before the first render, so the shrink after RemoveLast
                // comes from the scale mode alone.
                g.YGrowOnly = false;
                s.Render();
                Assert.Equal(min, s.Y.DisplayRange.Min);
                Assert.Equal(max, s.Y.DisplayRange.Max);
                g.RemoveLast();
                s.Render();
                Assert.Equal(shrunkMin, s.Y.DisplayRange.Min);
                Assert.Equal(shrunkMax, s.Y.DisplayRange.Max);
            }
        }

        [Fact]
        public void LogarithmicAxisScalesAndMapsDecades()
        {
            using (var s = new Scope())
            {
                s.Y.Logarithmic = true;
                s.Y.Autoscale = true;
                // 1..1000 spans the decades 0..3. In log space the line from (0,1) to (5,10)
                // passes 10^0.5 at x = 2.5, and the line from (5,10) to (10,1000) passes 100 at x
                // = 7.5; 5.5, the linear midpoint of 1 and 10, is missed.
                s.Add(Color.Red, Seq(0, 5, 10), Seq(1, 10, 1000));
                var h = new Cursor(CursorDirection.Horizontal);
                s.Chart.Cursors.Add(h);
                Bitmap bmp = s.Render();
                Assert.Equal(0, s.Y.DisplayRange.Min);
                Assert.Equal(3, s.Y.DisplayRange.Max);
                Assert.True(s.Drawn(bmp, 2.5, Math.Pow(10, 0.5), Color.Red) && s.Drawn(bmp, 7.5, 100, Color.Red));
                Assert.False(s.Drawn(bmp, 2.5, 5.5, Color.Red));
                // Two thirds of the decades 0..3 counted from the bottom is 2, that is 100.
                h.Position = 2f / 3;
                Near(100, h.CursorValues.Single());
            }
        }

        [Fact]
        public void BitMaskSelectsTheBitsThatArePlotted()
        {
            using (var s = new Scope(20))
            {
                var masked = (Graph<int, int>)s.Chart.AddGraph<int, int>(s.X, s.Y);
                // The mask 0x0F keeps the low four bits: 0x13 becomes 3 and 0x1A becomes 10, and
                // Rescale keeps the masked extreme. No colour is set, yet the test expects red at
                // (10, 6.5), halfway from 3 to 10.
                masked.YBitMask = 0x0F;
                masked.Add(0, 0x13);
                masked.Add(20, 0x1A);
                Assert.Equal(3, masked.YExtreme.Min);
                Assert.Equal(10, masked.YExtreme.Max);
                masked.Rescale();
                Assert.Equal(10, masked.YExtreme.Max);
                Assert.True(s.Drawn(s.Render(), 10, 6.5, Color.Red));

                // Negative long values keep their sign in the extremes.
                var signed = s.Add(Color.Blue, new[] { -5L, 5L }, new[] { -7L, 7L });
                Assert.Equal(-5, signed.XExtreme.Min);
                Assert.Equal(-7, signed.YExtreme.Min);

                var bits = (Graph<int, bool>)s.Chart.AddGraph<int, bool>(s.X, s.Y);
                // With mask 1, false and true plot as 0 and 1.
                bits.YBitMask = 1;
                bits.AddRange(new[] { 0, 1 }, new[] { false, true });
                Assert.Equal(0, bits.YExtreme.Min);
                Assert.Equal(1, bits.YExtreme.Max);
            }
        }

        [Fact]
        public void ZoomRectangleBecomesAxisRanges()
        {
            using (var s = new Scope())
            {
                s.Add(Color.Red, Seq(0, 10), Seq(0, 10));
                s.Render();
                ZoomEventArgs zoom = null;
                s.Chart.ZoomEnds += (o, e) => zoom = e;
                s.Canvas.DefaultMouseMode = MouseMode.Zoom;
                s.Drag(s.Px(6, 2), s.Px(2, 8));
                // The event reports the rectangle 2..6 by 2..8, while the X axis keeps 0..10: the
                // zoom is reported, not applied.
                Near(2, zoom.AxisRanges[s.X].Min); Near(6, zoom.AxisRanges[s.X].Max);
                Near(2, zoom.AxisRanges[s.Y].Min); Near(8, zoom.AxisRanges[s.Y].Max);
                Assert.Equal(10, s.X.DisplayRange.Max);

                zoom = null;
                // A drag of 0.1 units raises no zoom event.
                s.Drag(s.Px(2, 8), s.Px(2.1, 7.9));
                Assert.Null(zoom);

                s.Chart.ScaleAfterZoom = true;
                // With ScaleAfterZoom the reported X range covers at least 2.1..5.9, and Y is
                // expected to be exactly 1.5..7.5 instead of the dragged 2.2..7.3.
                s.Drag(s.Px(2.1, 7.3), s.Px(5.9, 2.2));
                Assert.True(zoom.AxisRanges[s.X].Min <= 2.1 && zoom.AxisRanges[s.X].Max >= 5.9);
                Assert.Equal(1.5, zoom.AxisRanges[s.Y].Min, 9);
                Assert.Equal(7.5, zoom.AxisRanges[s.Y].Max, 9);
                s.Chart.ScaleAfterZoom = false;

                s.Canvas.DefaultMouseMode = MouseMode.ZoomHorizontalOnly;
                // Horizontal-only zoom takes x from the drag, 3..7, and leaves Y at 0..10.
                s.Drag(s.Px(3, 8), s.Px(7, 6));
                Near(3, zoom.AxisRanges[s.X].Min); Near(7, zoom.AxisRanges[s.X].Max);
                Near(0, zoom.AxisRanges[s.Y].Min); Near(10, zoom.AxisRanges[s.Y].Max);

                zoom = null;
                // A notch down widens the x span by 1 / 0.9 around 5: 5 ± 5.56. The mode is still
                // horizontal-only, so Y stays at 10, and the axes keep 0..10 because the event
                // only reports.
                s.Mouse("OnMouseWheel", s.Px(5, 5), MouseButtons.None, -120);
                for (int i = 0; i < 100 && zoom == null; i++) { System.Threading.Thread.Sleep(10); Application.DoEvents(); }
                Near(5 - 5 / 0.9, zoom.AxisRanges[s.X].Min); Near(5 + 5 / 0.9, zoom.AxisRanges[s.X].Max);
                Assert.Equal(10, zoom.AxisRanges[s.Y].Max);
                Assert.Equal(10, s.X.DisplayRange.Max);
            }
        }

        [Fact]
        public void RollingKeepsPointsAtTheirValues()
        {
            using (var s = new Scope())
            {
                var g = s.Add(Color.Red, Seq(0, 10), Seq(0, 10));
                g.AllowXRolling = true;
                g.AllowYRolling = true;
                s.Render();
                s.X.ManualRange = new ValueRange(2, 12);
                s.Y.ManualRange = new ValueRange(3, 13);
                // The ranges are moved to 2..12 and 3..13 and a third point (12,12) is added; the
                // points must still be drawn at their values, and HitPoint at (12,12) finds index
                // 2.
                g.Add(12.0, 12.0);
                Bitmap bmp = s.Render();
                Assert.True(s.Drawn(bmp, 5, 5, Color.Red) && s.Drawn(bmp, 8, 8, Color.Red) && s.Drawn(bmp, 11, 11, Color.Red));
                Assert.Equal(2, g.HitPoint(s.Px(12, 12)));

                // While a pan is dragged, the rolled graph moves with the mouse.
                s.Canvas.DefaultMouseMode = MouseMode.Panning;
                s.Mouse("OnMouseMove", s.Px(6, 6), MouseButtons.None);
                s.Mouse("OnMouseDown", s.Px(6, 6));
                s.Mouse("OnMouseMove", s.Px(5, 6));
                // The button is still down, so the canvas is drawn mid-pan over its own region of
                // the old bitmap. Moving one unit left shifts the line so that value (8,8) appears
                // at (7,8) and (11,11) at (10,11).
                s.Canvas.DrawToBitmap(bmp, s.Canvas.Bounds);
                Assert.True(s.Drawn(bmp, 7, 8, Color.Red) && s.Drawn(bmp, 10, 11, Color.Red));
                s.Mouse("OnMouseUp", s.Px(5, 6));
            }
        }
    }
}
