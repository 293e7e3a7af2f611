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

            public Graph<TX, TY> Add<TX, TY>(Color color, TX[] xs, TY[] ys)
                where TX : IComparable, IConvertible where TY : IComparable, IConvertible
            {
                var g = (Graph<TX, TY>)Chart.AddGraph<TX, TY>(X, Y);
                g.Color = color;
                g.AddRange(xs, ys);
                return g;
            }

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
                Rectangle r = Canvas.CanvasRect;
                if (Y.Logarithmic) vy = Math.Log10(vy);
                return new Point(
                    r.Left + (int)Math.Round((vx - X.DisplayRange.Min) / X.DisplayRange.Difference * r.Width),
                    r.Bottom - (int)Math.Round((vy - Y.DisplayRange.Min) / Y.DisplayRange.Difference * r.Height));
            }

            // True when a pixel next to the value (vx, vy) has the given colour's dominant channel.
            public bool Drawn(Bitmap bmp, double vx, double vy, Color c)
            {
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
                typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(Canvas, new object[] { new MouseEventArgs(button, 1, p.X, p.Y, delta) });
            }

            public void Drag(Point from, Point to)
            {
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

        static void Near(double expected, double actual) => Assert.InRange(actual, expected - 0.06, expected + 0.06);

        static double[] Seq(params double[] v) => v;

        [Fact]
        public void C1_GraphsAreDrawnWhereTheirPointsLie()
        {
            using (var s = new Scope())
            {
                s.Add(Color.Red, Seq(0, 10), Seq(0, 10));
                s.Add(Color.Blue, new[] { 0, 10 }, new[] { 3, 7 });
                Bitmap bmp = s.Render();
                Assert.True(s.Drawn(bmp, 2, 2, Color.Red) && s.Drawn(bmp, 8, 8, Color.Red));
                Assert.True(s.Drawn(bmp, 2.5, 4, Color.Blue) && s.Drawn(bmp, 7.5, 6, Color.Blue));
                Assert.False(s.Drawn(bmp, 2, 8, Color.Red) || s.Drawn(bmp, 2, 8, Color.Blue));
            }
        }
    }
}
