/*
 * Drives the DirectX chart in a real form and checks what a graph's series passes to the canvas,
 * reading private series fields by reflection. NewGraph wires a ChartControl, a Chart built with
 * the DirectX factory, axes fixed to 0..10 and 0..100, and a graph of doubles. Each test then adds
 * values, shows the form and calls Determin, which must run before any canvas rectangle, vertex or
 * marker is read. Gestures are played by calling Control's protected mouse handlers at pixels that
 * At derives from fractions of the canvas rectangle, so the expected ranges follow from simple
 * proportions.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using TwinCAT.Scope2.Charting.ChartingBase;
using Xunit;
using Cursor = TwinCAT.Scope2.Charting.ChartingBase.Cursor;

// Windows Forms under Mono is not safe for forms on several threads at once, so the test classes
// run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TwinCAT.Scope2.Tests
{
    public class DxChartTests
    {
        /// <summary>
        /// Reaches non-public instance members: the graph's series field, the fields on the series'
        /// base class and Control's protected OnMouse handlers.
        /// </summary>
        const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;

        // The chart, built before its form shows, draws through the DirectX canvas.
        [Fact]
        public void DxChartShowsGraphCursorZoomAndPan()
        {
            using (var form = new Form { ClientSize = new Size(600, 400) })
            {
                // With the fixed ranges each value below sits at the same fraction on both axes:
                // (5, 50) is 0.5 across and 0.5 up, which the hit tests and gestures rely on.
                IGraph graph = NewGraph(form, out ChartControl control, out Chart chart, out Axis x, out Axis y);
                graph.AddRange(new[] { 0.0, 5, 10 }, new[] { 0.0, 50, 100 });
                var cursor = new Cursor(CursorDirection.Vertical);
                chart.Cursors.Add(cursor);
                cursor.Position = 0.5f;
                form.Show();
                // The canvas rectangle and the vertices are read only after the form has shown and
                // Determin has run.
                Determin(control, chart);
                ChartCanvasBase canvas = chart.Canvas;
                Rectangle r = canvas.CanvasRect;

                // The series hands the points on in the canvas's 0..10000 units.
                Assert.Equal("(0,0) (5000,5000) (10000,10000)", Text(Vertices(graph)));
                // The middle of the canvas is the value (5, 50), the graph's second point, so
                // index 1.
                Assert.Equal(1, graph.HitPoint(At(r, 0.5, 0.5)));
                // Data (1, 90) lies far from the line through the points, which is at y 10 for x
                // 1, so nothing is hit.
                Assert.Equal(-1, graph.HitPoint(At(r, 0.1, 0.9)));

                // The drag grabs the cursor at x 0.5 but high at y 0.9, clear of the graph, and
                // ends at 0.75 of the 0..10 range, so the cursor value becomes about 7.5;
                // truncation to whole pixels in At explains the tolerance.
                Drag(canvas, At(r, 0.5, 0.9), At(r, 0.75, 0.9));
                Assert.InRange(cursor.CursorValues[0], 7.4, 7.6);

                chart.AutoZoom = chart.AutoPanning = true;
                // The zoom box runs from data (1, 90) to (5, 50), so x shows 1..5 and y 50..90.
                Gesture(control, chart, MouseMode.Zoom, At(r, 0.1, 0.9), At(r, 0.5, 0.5));
                AssertRange(x, 1, 5, 0.05);
                AssertRange(y, 50, 90, 0.5);
                // After the zoom, (5, 50) is at the right end of 1..5 and the bottom of 50..90,
                // about (10000, 0) in canvas units.
                Vector3 middle = Vertices(graph)[1];
                Assert.InRange(middle.X, 9900, 10100);
                Assert.InRange(middle.Y, -100, 100);

                // Dragging left by a quarter of the width shifts the view by a quarter of the
                // 4-unit x range, so 1..5 becomes 2..6 and y stays 50..90.
                Gesture(control, chart, MouseMode.Panning, At(r, 0.5, 0.5), At(r, 0.25, 0.5));
                AssertRange(x, 2, 6, 0.05);
                AssertRange(y, 50, 90, 0.5);
            }
        }

        // A stair series stores a step vertex before each value after the first and keeps one
        // marker per value, also when marks are set before the canvas has its device.
        [Fact]
        public void StairSeriesKeepsStepVerticesAndOneMarkerPerValue()
        {
            using (var form = new Form { ClientSize = new Size(600, 400) })
            {
                IGraph graph = NewGraph(form, out ChartControl control, out Chart chart, out _, out _);
                graph.SeriesType = SeriesTypes.Stair;
                graph.Marks = true;
                graph.AddRange(new[] { 0.0, 2, 4 }, new[] { 0.0, 50, 100 });
                form.Show();
                Determin(control, chart);
                // These two values arrive after the device exists, the first three before, so both
                // ways of storing vertices and markers are checked.
                graph.AddRange(new[] { 6.0, 8 }, new[] { 20.0, 30 });
                Determin(control, chart);

                // Each value after the first is preceded by a step vertex at its x and the
                // previous y: for (2, 50) after (0, 0) that is (2000, 0) then (2000, 5000); five
                // values make nine vertices.
                Assert.Equal("(0,0) (2000,0) (2000,5000) (4000,5000) (4000,10000) (6000,10000) (6000,2000) (8000,2000) (8000,3000)",
                    Text(Vertices(graph)));
                Assert.Equal("(0,0) (2000,5000) (4000,10000) (6000,2000) (8000,3000)", Text(Markers(graph, 5)));
                // The top edge at 0.4 across is data (4, 100), the third value, so index 2.
                Assert.Equal(2, graph.HitPoint(At(chart.Canvas.CanvasRect, 0.4, 1)));

                // Removing the last two values also drops their step vertices, leaving five
                // vertices and three markers.
                graph.RemoveEndRange(2);
                Determin(control, chart);
                Assert.Equal("(0,0) (2000,0) (2000,5000) (4000,5000) (4000,10000)", Text(Vertices(graph)));
                Assert.Equal("(0,0) (2000,5000) (4000,10000)", Text(Markers(graph, 3)));
            }
        }

        // Grid widths and a logarithmic axis set before the canvas has its device.
        [Fact]
        public void LogarithmicAxisAndGridWidthsSetBeforeTheDeviceExists()
        {
            using (var form = new Form { ClientSize = new Size(600, 400) })
            {
                IGraph graph = NewGraph(form, out ChartControl control, out Chart chart, out Axis x, out Axis y);
                x.Grid.LineWidth = x.SubGrid.LineWidth = 2;
                y.Logarithmic = true;
                y.ManualRange = new ValueRange(1, 1000);
                graph.AddRange(new[] { 0.0, 5, 10 }, new[] { 1.0, 10, 1000 });
                form.Show();
                Determin(control, chart);
                // On the logarithmic range 1..1000 the values 1, 10 and 1000 lie 0, 1 and 3
                // decades into 3, giving 0, 3333.333 and 10000.
                Assert.Equal("(0,0) (5000,3333.333) (10000,10000)", Text(Vertices(graph)));
            }
        }

        static IGraph NewGraph(Form form, out ChartControl control, out Chart chart, out Axis x, out Axis y)
        {
            control = new ChartControl { Dock = DockStyle.Fill };
            form.Controls.Add(control);
            chart = new Chart(control, new TwinCAT.Scope2.Charting.ChartControlLib_DX.ChartFactory());
            control.Charts.Add(chart);
            // Autoscale off keeps the manual ranges, so canvas units follow from 0..10 and 0..100
            // rather than from the data.
            x = new Axis(Orientation.Horizontal) { Autoscale = false, ManualRange = new ValueRange(0, 10) };
            y = new Axis(Orientation.Vertical) { Autoscale = false, ManualRange = new ValueRange(0, 100) };
            chart.XAxes.Add(x);
            chart.YAxes.Add(y);
            return chart.AddGraph<double, double>(x, y);
        }

        /// <summary>
        /// Pumps pending window messages, then makes the control recompute and the canvas repaint,
        /// so later reads reflect every value and gesture applied before.
        /// </summary>
        static void Determin(ChartControl control, Chart chart)
        {
            Application.DoEvents();
            control.ForceDetermin();
            chart.Canvas.Refresh();
        }

        static void AssertRange(Axis axis, double min, double max, double tolerance)
        {
            Assert.InRange(axis.DisplayRange.Min, min - tolerance, min + tolerance);
            Assert.InRange(axis.DisplayRange.Max, max - tolerance, max + tolerance);
        }

        /// <summary>The pixel at the fractions fx from the left and fy from the bottom of the canvas.</summary>
        static Point At(Rectangle r, double fx, double fy) =>
            new Point(r.Left + (int)(r.Width * fx), r.Top + (int)(r.Height * (1 - fy)));

        static object Series(IGraph graph) => graph.GetType().GetField("series", Hidden).GetValue(graph);

        /// <summary>
        /// Looks only on the series' direct base type; GetField does not find private fields
        /// declared further up.
        /// </summary>
        static FieldInfo SeriesField(object series, string name) => series.GetType().BaseType.GetField(name, Hidden);

        static List<Vector3> Vertices(IGraph graph)
        {
            object series = Series(graph);
            return (List<Vector3>)SeriesField(series, "graphPoints").GetValue(series);
        }

        /// <summary>
        /// Locks the marker vertex buffer and reads just its first count entries, one per value.
        /// </summary>
        static IEnumerable<Vector3> Markers(IGraph graph, int count)
        {
            object series = Series(graph);
            var buffer = (VertexBuffer)SeriesField(series, "MarkerPoints").GetValue(series);
            return ((CustomVertex.PositionOnly[])buffer.Lock(0, LockFlags.None)).Take(count).Select(v => new Vector3(v.X, v.Y, v.Z));
        }

        static string Text(IEnumerable<Vector3> points) => string.Join(" ", points.Select(v => $"({v.X},{v.Y})"));

        /// <summary>
        /// The default mouse mode decides whether the left drag zooms or pans; Determin then
        /// updates the axis ranges the asserts read.
        /// </summary>
        static void Gesture(ChartControl control, Chart chart, MouseMode mode, Point from, Point to)
        {
            chart.Canvas.DefaultMouseMode = mode;
            Drag(chart.Canvas, from, to);
            Determin(control, chart);
        }

        /// <summary>
        /// A buttonless move first places the pointer, then press, move and release with the left
        /// button, in the order a real drag sends them.
        /// </summary>
        static void Drag(Control canvas, Point from, Point to)
        {
            Mouse(canvas, "OnMouseMove", MouseButtons.None, from);
            Mouse(canvas, "OnMouseDown", MouseButtons.Left, from);
            Mouse(canvas, "OnMouseMove", MouseButtons.Left, to);
            Mouse(canvas, "OnMouseUp", MouseButtons.Left, to);
        }

        /// <summary>
        /// The handler is found on Control, and invoking it dispatches to the canvas's override,
        /// with one click and no wheel delta.
        /// </summary>
        static void Mouse(Control control, string handler, MouseButtons button, Point at) =>
            typeof(Control).GetMethod(handler, Hidden).Invoke(control, new object[] { new MouseEventArgs(button, 1, at.X, at.Y, 0) });
    }
}
