/*
 * Drives a ScopeViewControl against a device reached over ADS on the local AMS address. Each test
 * builds a Rig, writes values into the device, records them and checks what the control shows, how
 * cursors and navigation behave, and which calls it refuses. Rig owns the form, the control, one
 * chart with one INT32 channel and its own ADS connection for writing, and collects errors and
 * state changes from the control's events. Every wait goes through Until, which keeps pumping the
 * message loop while it polls. Dispose disconnects the control before the form and the connection
 * are released.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using TwinCAT.Ads;
using TwinCAT.Scope2.Charting.ChartingBase;
using TwinCAT.Scope2.Communications;
using TwinCAT.Scope2.View.ScopeViewControlLib;
using Xunit;

namespace TwinCAT.Scope2.Tests
{
    /// <summary>Recording, navigating and cursors of ScopeViewControl on the stand-in device; each test writes the recorded variable.</summary>
    [Collection("Scope server")]
    public class ScopeViewRecordTests
    {
        /// <summary>
        /// Every channel reads the device through this port and index group; only the index offset
        /// differs between variables.
        /// </summary>
        const int Port = 861, IndexGroup = 0x4066;

        /// <summary>A shown control with one chart, one axis and one INT32 channel of the device.</summary>
        sealed class Rig : IDisposable
        {
            public readonly Form Form = new Form { Width = 800, Height = 500 };
            public readonly ScopeViewControl Scope = new ScopeViewControl { Dock = DockStyle.Fill };
            public readonly ScopeViewControlChart Chart;
            public readonly ScopeViewControlChannel Channel;
            /// <summary>
            /// Errors is filled from ErrorOccurred and States from ScopeStateChanged; each test
            /// ends by asserting that Errors is empty.
            /// </summary>
            public readonly List<Exception> Errors = new List<Exception>();
            public readonly List<ScopeViewControlStates> States = new List<ScopeViewControlStates>();
            readonly TcAdsClient device = new TcAdsClient();

            public Rig()
            {
                // The handlers are attached before any record starts, so States holds the whole
                // sequence from the first change on.
                device.Connect(AmsNetId.Local, Port);
                Scope.ErrorOccurred += (s, e) => Errors.Add(e.Exception);
                Scope.ScopeStateChanged += (s, e) => States.Add(e.NewState);
                Form.Controls.Add(Scope);
                Chart = Scope.NewChart();
                Channel = NewChannel(Chart.NewAxis(), 0);
                // The form is shown and one pass of the message loop runs, so the chart's controls
                // are laid out before a test measures the canvas or clicks the tool strip.
                Form.Show();
                Application.DoEvents();
            }

            public ChartOperating Ops => Chart.ChartOperating;

            /// <summary>
            /// An INT32 channel's chart data is a Graph whose values are int; the cast fails for a
            /// channel of any other type.
            /// </summary>
            public Graph<long, int> Graph => (Graph<long, int>)Channel.ChartChannel;

            /// <summary>
            /// BitConverter gives the int's four bytes in the machine's byte order, written at the
            /// offset of the shared index group, where the channel with that offset samples it.
            /// </summary>
            public void Write(int value, int offset = 0) => device.Write(IndexGroup, offset, new AdsStream(BitConverter.GetBytes(value)));

            /// <summary>Adds an INT32 channel of the device at the offset to the axis.</summary>
            public ScopeViewControlChannel NewChannel(ScopeViewControlYAxis axis, int offset)
            {
                ScopeViewControlChannel channel = axis.NewChannel("Value " + offset, AmsNetId.Local, Port,
                    new TcAdsSymbolInfo { Name = "MAIN.value" + offset, IndexGroup = IndexGroup, IndexOffset = offset, Size = 4, Datatype = AdsDatatypeId.ADST_INT32 });
                // With IsSymbolBased off the channel is read by index group and offset; the
                // server-error test shows a record by symbol name being refused.
                channel.Acquisition.IsSymbolBased = false;
                return channel;
            }

            /// <summary>Pumps the message loop until the condition holds.</summary>
            public void Until(Func<bool> condition, [CallerLineNumber] int line = 0)
            {
                Stopwatch watch = Stopwatch.StartNew();
                while (!condition())
                {
                    // After ten seconds the assertion fails the test, and the caller's source
                    // line, filled in by CallerLineNumber, tells which wait timed out.
                    Assert.True(watch.ElapsedMilliseconds < 10000, "timed out at line " + line);
                    // DoEvents lets the control handle queued messages between polls, which happen
                    // every 10 ms.
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
            }

            /// <summary>Records 7 and then 42; returns the time 42 was written.</summary>
            public long Record()
            {
                // Writing 7 before the start makes it the first value recorded, and waiting for 7
                // in the graph before writing 42 keeps both values in the data.
                Write(7);
                Scope.Operating.StartRecord();
                Until(() => Graph.YValues.Contains(7));
                Write(42);
                // ToFileTimeUtc counts 100-ns ticks, the unit RecordEnd is compared in, so 2000000
                // is 200 ms and the wait ends only once 42 has been recorded for at least that
                // long. While StatusTimes is null the lifted comparison yields false, and the wait
                // goes on.
                long written = DateTime.UtcNow.ToFileTimeUtc();
                Until(() => Graph.YValues.Contains(42) && Scope.Operating.StatusTimes?.RecordEnd > written + 2000000);
                return written;
            }

            /// <summary>Moves the time cursor to the given time of the shown window.</summary>
            public void MoveTo(ScopeViewControlCursor cursor, long time)
            {
                // The cursor is moved far left first, and the second move is computed from the
                // position it reports there.
                cursor.MoveCursor(-100000);
                int width = ChartControl.Charts[0].Canvas.Width;
                // A time converts to pixels by its share of the display width. With a 700-pixel
                // canvas and DisplayWidth 5,000,000, a time 1,000,000 past the cursor is 140
                // pixels. Multiplying before dividing keeps the long arithmetic from truncating to
                // zero.
                cursor.MoveCursor((int)((time - cursor.StatusTimes.AbsolutePosition) * width / Ops.DisplayWidth));
            }

            /// <summary>
            /// Found afresh on every use by searching the form's control tree for the first
            /// ChartControl.
            /// </summary>
            public ChartControl ChartControl => Descendants(Form).OfType<ChartControl>().First();

            /// <summary>The time range the chart shows.</summary>
            public ValueRange Window => ChartControl.Charts[0].XAxes[0].DisplayRange;

            /// <summary>Start, from the record start, and width of the shown time range, to 0.1 ms.</summary>
            public long From => Ticks(Window.Min - Scope.Operating.StatusTimes.StartRecord);
            public long Width => Ticks(Window.Difference);
            /// <summary>
            /// Rounds to a multiple of 1000 ticks so positions compare exactly: 1,000,480 becomes
            /// 1,000,000 and 3,199,700 becomes 3,200,000.
            /// </summary>
            static long Ticks(double time) => (long)Math.Round(time / 1000) * 1000;

            /// <summary>Drags the mouse over the canvas between the given fractions of its width, from a third to two thirds of its height.</summary>
            public void Drag(double from, double to)
            {
                // Points lie inside CanvasRect. With a 600-pixel-wide rectangle, from 0.25 places
                // the press 150 pixels right of its left edge, at a third of its height.
                ChartCanvasBase canvas = ChartControl.Charts[0].Canvas;
                Rectangle r = canvas.CanvasRect;
                Point a = new Point(r.Left + (int)(from * r.Width), r.Top + r.Height / 3), b = new Point(r.Left + (int)(to * r.Width), r.Top + 2 * r.Height / 3);
                // Move, press, move with the button held and release make the canvas see one
                // left-button drag from the first point to the second.
                Mouse(canvas, "OnMouseMove", a, MouseButtons.None);
                Mouse(canvas, "OnMouseDown", a, MouseButtons.Left);
                Mouse(canvas, "OnMouseMove", b, MouseButtons.Left);
                Mouse(canvas, "OnMouseUp", b, MouseButtons.Left);
            }

            /// <summary>
            /// Control's protected OnMouse handlers are found by reflection and invoked on the
            /// canvas. The call dispatches to the canvas's overrides, so the chart handles these
            /// events as it would real mouse input.
            /// </summary>
            static void Mouse(Control canvas, string handler, Point p, MouseButtons button)
                => typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(canvas, new object[] { new MouseEventArgs(button, 1, p.X, p.Y, 0) });

            /// <summary>The button of the chart's tool strip that has the given text.</summary>
            public ToolStripItem Button(string text)
                => Descendants(Form).OfType<ToolStrip>().SelectMany(s => s.Items.Cast<ToolStripItem>()).First(item => item.Text == text);

            /// <summary>
            /// PerformClick raises the item's Click as a user click would; Button throws if no tool
            /// strip item has exactly this text.
            /// </summary>
            public void Click(string text) => Button(text).PerformClick();

            /// <summary>
            /// Lists each control before its children, depth first, over the whole tree.
            /// </summary>
            static IEnumerable<Control> Descendants(Control control)
                => control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));

            /// <summary>Stops the record and waits for the control to reply the kept data.</summary>
            public void Stop()
            {
                Scope.Operating.StopRecord();
                // Tests that navigate or read cursors after the stop run only once the control has
                // reached REPLY.
                Until(() => Scope.State == ScopeViewControlStates.REPLY);
            }

            public void Dispose()
            {
                // DisConnect(true) runs while the form still exists; the form and then the write
                // connection are released after it.
                Scope.Operating.DisConnect(true);
                Form.Dispose();
                device.Dispose();
            }
        }

        [Fact]
        public void RecordShowsTheWrittenValuesLiveAndKeepsThemAfterTheStop()
        {
            using (Rig rig = new Rig())
            {
                // A second chart holds a channel at offset 4 and one at offset 8 that is disabled,
                // which leaves it out of EnabledChannelCount: 2 of the 3 channels.
                Assert.Equal(ScopeViewControlStates.CONFIG, rig.Scope.State);
                ScopeViewControlChart second = rig.Scope.NewChart();
                ScopeViewControlYAxis axis = second.NewAxis();
                Graph<long, int> other = (Graph<long, int>)rig.NewChannel(axis, 4).ChartChannel;
                ScopeViewControlChannel disabled = rig.NewChannel(axis, 8);
                disabled.Acquisition.Disabled = true;
                Assert.Equal(2, rig.Scope.EnabledChannelCount);
                // -3 is written before the record so the second chart's channel has a known value
                // to wait for.
                rig.Write(-3, 4);
                rig.Record();
                rig.Until(() => other.YValues.Contains(-3));
                Assert.Equal(ScopeViewControlStates.RECORD, rig.Scope.State);
                Assert.True(rig.Ops.Live && second.ChartOperating.Live);
                // The state handler saw exactly these three steps on the way to RECORD, in this
                // order.
                Assert.Equal(new[] { ScopeViewControlStates.CONNECTED, ScopeViewControlStates.RUNNING, ScopeViewControlStates.RECORD }, rig.States.ToArray());

                rig.Stop();
                // After the stop the displays leave live mode but keep the recorded points, and
                // the disabled channel never received any.
                Assert.False(rig.Ops.Live);
                Assert.Contains(42, rig.Graph.YValues);
                Assert.Equal(0, disabled.ChartChannel.Count);

                // DisConnect(true) returns the control to CONFIG and clears both graphs, after
                // which the same channels record again.
                rig.Scope.Operating.DisConnect(true);
                Assert.Equal(ScopeViewControlStates.CONFIG, rig.Scope.State);
                Assert.Equal(0, rig.Graph.Count + other.Count);
                rig.Record();
                Assert.Equal(ScopeViewControlStates.RECORD, rig.Scope.State);
                Assert.Empty(rig.Errors);
            }
        }

        [Fact]
        public void CursorShowsTheValueWrittenAtItsTimeWithTheChannelStyleApplied()
        {
            using (Rig rig = new Rig())
            {
                // The stopped record is shown whole, so cursor pixels map onto its full span.
                long written = rig.Record();
                rig.Stop();
                rig.Click("Whole record");
                CursorModule cursors = rig.Chart.CursorModule;
                List<int> moved = new List<int>();
                // Collects the indices of the cursors each change event reports.
                cursors.CursorChangedEvent += (s, e) => moved.AddRange(e.cusorIdx);
                // NewCursor(false) makes a time cursor, listed in XCursor, and NewCursor(true) a
                // level cursor, listed in YCursor; the chart draws both.
                ScopeViewControlCursor time = cursors.NewCursor(false);
                ScopeViewControlCursor level = cursors.NewCursor(true);
                Assert.Equal(new[] { time }, cursors.XCursor);
                Assert.Equal(new[] { level }, cursors.YCursor);
                Assert.Equal(2, rig.ChartControl.Charts[0].Cursors.Count);

                // A large move to the left lands the cursor at the start of the shown data, where
                // the channel still read 7.
                time.MoveCursor(-10000);
                rig.Until(() => time.ChannelValues.Count == 1);
                Assert.Equal(7, time.ChannelValues[0]);
                Assert.True(time.StatusTimes.AbsolutePosition < written);
                long shown = time.StatusTimes.AbsolutePosition;
                rig.MoveTo(time, written + 1000000);
                // The range allows 50 ms either side of the target for pixel rounding.
                Assert.InRange(time.StatusTimes.AbsolutePosition, written + 500000, written + 1500000);
                // ChartPosition counts from the left-edge position noted before the move, and
                // RelativePosition counts from the record start.
                Assert.Equal(time.StatusTimes.AbsolutePosition - shown, time.StatusTimes.ChartPosition);
                Assert.Equal(time.StatusTimes.AbsolutePosition - rig.Scope.Operating.StatusTimes.StartRecord, time.StatusTimes.RelativePosition);
                Assert.Equal(42, time.ChannelValues[0]);

                // The style turns a value into (value & BitMask) * ScaleFactor + Offset: 42 & 0x0F
                // is 10, so 10 * 2 + 1 = 21. A one-pixel move refreshes ChannelValues after each
                // change.
                rig.Channel.Style.ScaleFactor = 2;
                rig.Channel.Style.Offset = 1;
                rig.Channel.Style.BitMask = 0x0F;
                time.MoveCursor(1);
                Assert.Equal((42 & 0x0F) * 2 + 1, time.ChannelValues[0]);
                // A scaled value past the channel type's range stays a double.
                rig.Channel.Style.ScaleFactor = 1e9;
                time.MoveCursor(1);
                Assert.Equal((42 & 0x0F) * 1e9 + 1, time.ChannelValues[0]);

                // Switched to manual, the axis keeps the range it shows.
                YAxisStyle axis = rig.Chart.Axes[0].Style;
                Axis chartAxis = rig.ChartControl.Charts[0].YAxes[0];
                double shownMax = chartAxis.DisplayRange.Max;
                axis.AutoScale = false;
                Assert.Equal(shownMax, chartAxis.DisplayRange.Max);
                // With a manual range of -10 to 50, moving the level cursor far up stops it at the
                // top, and its value is the axis maximum, 50.
                axis.AxisMin = -10;
                axis.AxisMax = 50;
                level.MoveCursor(10000);
                Assert.Equal(new[] { 50.0 }, level.AxesValues);
                // Change events reported indices 0 and 1 and no others.
                Assert.Equal(new[] { 0, 1 }, moved.Distinct().ToArray());

                // DeleteXCursor and DeleteYCursor return the cursor they removed, and null once
                // none of that kind is left. DeleteCursor is false for a cursor already gone, and
                // the chart drops its drawn cursors too.
                Assert.Same(time, cursors.DeleteXCursor());
                Assert.Same(level, cursors.DeleteYCursor());
                Assert.Null(cursors.DeleteXCursor());
                Assert.False(cursors.DeleteCursor(time));
                Assert.Empty(cursors.Cursors);
                Assert.Empty(rig.ChartControl.Charts[0].Cursors);
                Assert.Empty(rig.Errors);
            }
        }

        [Fact]
        public void NavigatesTheRecordedData()
        {
            using (Rig rig = new Rig())
            {
                long written = rig.Record();
                ChartOperating ops = rig.Ops;
                // StopAllDisplays freezes the display while recording goes on: the point count
                // stays the same between 300 ms and 500 ms after 42 was written.
                rig.Scope.Operating.StopAllDisplays();
                Assert.False(ops.Live);
                rig.Until(() => rig.Scope.Operating.StatusTimes.RecordEnd > written + 3000000);
                int count = rig.Graph.Count;
                rig.Until(() => rig.Scope.Operating.StatusTimes.RecordEnd > written + 5000000);
                Assert.Equal(count, rig.Graph.Count);
                // StartAllDisplays resumes live mode, and changing DisplayWidth while live keeps
                // it live, with a 500 ms window.
                rig.Scope.Operating.StartAllDisplays();
                Assert.True(ops.Live);
                rig.Until(() => rig.Graph.Count > count);
                ops.DisplayWidth = 5000000;
                Assert.True(ops.Live);
                rig.Until(() => rig.Width == 5000000);

                rig.Until(() => rig.Scope.Operating.StatusTimes.RecordEnd > written + 8000000);
                rig.Stop();
                long start = rig.Scope.Operating.StatusTimes.StartRecord;
                // From here on the window is 2,000,000 ticks wide, and positions count from the
                // record start.
                ops.DisplayWidth = 2000000;
                ops.Goto(0);
                rig.Until(() => rig.From == 0 && rig.Width == 2000000);
                Assert.Equal(7, rig.Graph.YValues[0]);
                // Positions at the record start stay out of the undo history.
                ops.Goto(1000000);
                rig.Until(() => rig.From == 1000000);
                // A scroll moves a tenth of the width (200,000) and a big scroll a whole width
                // (2,000,000). So 1,000,000 becomes 1,200,000, then 3,200,000, then 3,000,000
                // after scrolling back.
                ops.Scroll(Direction.Forward);
                rig.Until(() => rig.From == 1200000);
                ops.ScrollBig(Direction.Forward);
                rig.Until(() => rig.From == 3200000);
                ops.Scroll(Direction.Reverse);
                rig.Until(() => rig.From == 3000000);
                // Undo returns to 1,000,000, where Goto left the window, rather than stepping back
                // through each scroll. Redo comes back to 3,000,000 with nothing left to redo.
                ops.UndoTimePositionChange();
                rig.Until(() => rig.From == 1000000);
                ops.RedoTimePositionChange();
                rig.Until(() => rig.From == 3000000);
                Assert.True(ops.UndoPossible);
                Assert.False(ops.RedoPossible);

                ops.ActiveMouseMode = MouseModes.ZOOM_X;
                Axis y = rig.ChartControl.Charts[0].YAxes[0];
                ValueRange yRange = y.DisplayRange;
                // A ZOOM_X drag over the middle half of the 2,000,000 window starting at 3,000,000
                // gives a 1,000,000 window from about 3,500,000, within 20,000 for pixel rounding.
                // The Y range is left as it was.
                rig.Drag(0.25, 0.75);
                rig.Until(() => rig.Width == 1000000);
                Assert.InRange(rig.From, 3480000, 3520000);
                Assert.Equal(yRange.Max, y.DisplayRange.Max);
                ops.ActiveMouseMode = MouseModes.PANNING_X;
                // Panning from half to a quarter of the width moves the window later by a quarter
                // of 1,000,000, to about 3,750,000.
                rig.Drag(0.5, 0.25);
                rig.Until(() => rig.From > 3700000);
                Assert.InRange(rig.From, 3730000, 3770000);

                ops.ActiveMouseMode = MouseModes.ZOOM_XY;
                // ZOOM_XY halves the window again, to 500,000 from about 4,000,000. Because the
                // drag spans the middle third of the height, it also narrows the Y range to inside
                // the old one.
                rig.Drag(0.25, 0.75);
                rig.Until(() => rig.Width == 500000);
                Assert.InRange(rig.From, 3980000, 4020000);
                ValueRange zoomed = y.DisplayRange;
                Assert.InRange(zoomed.Min, yRange.Min + 1, yRange.Max / 2);
                Assert.InRange(zoomed.Max, yRange.Max / 2, yRange.Max - 1);
                ops.ActiveMouseMode = MouseModes.PANNING_XY;
                // PANNING_XY shifts both axes, and the undo restores the zoomed X position and the
                // zoomed Y minimum, so the history covers the Y range too.
                rig.Drag(0.5, 0.25);
                rig.Until(() => rig.From > 4100000);
                Assert.True(y.DisplayRange.Min > zoomed.Min);
                ops.UndoTimePositionChange();
                rig.Until(() => rig.From < 4050000);
                Assert.Equal(zoomed.Min, y.DisplayRange.Min);

                // Goto(-1) puts the window's end at the record's end, within 2000 ticks. Whole
                // record shows the span from 0, and undo brings back the 500,000 window.
                ops.Goto(-1);
                rig.Until(() => Math.Abs(rig.From + rig.Width - (rig.Scope.ScopeClient.EndTime - start)) < 2000);
                rig.Click("Whole record");
                rig.Until(() => rig.From == 0 && rig.Width >= rig.Scope.ScopeClient.EndTime - start);
                ops.UndoTimePositionChange();
                rig.Until(() => rig.Width == 500000);
                // After the graph's values are cleared, RenewDisplay fills the shown range again.
                rig.Graph.ClearValues();
                ops.RenewDisplay();
                rig.Until(() => rig.Graph.Count > 0);

                // A new axis restarts the history, and the tool strip follows.
                ops.UndoTimePositionChange();
                Assert.True(rig.Button("Redo").Enabled);
                // The axis is added after DisConnect(true) has returned the control to CONFIG;
                // afterwards neither Undo nor Redo is enabled.
                rig.Scope.Operating.DisConnect(true);
                rig.Chart.NewAxis();
                Assert.False(rig.Button("Undo").Enabled || rig.Button("Redo").Enabled);
                Assert.Empty(rig.Errors);
            }
        }

        [Fact]
        public void ChartBitmapShowsTheRecordedCurve()
        {
            using (Rig rig = new Rig())
            {
                rig.Record();
                rig.Channel.Style.LineWidth = 3;
                // The bitmap covers the ChartControl's parent panel, so the canvas rectangle is
                // mapped through screen coordinates into panel coordinates before pixels are
                // searched.
                using (Bitmap bitmap = rig.Chart.GetBitmapOfChart())
                {
                    Control panel = rig.ChartControl.Parent;
                    Assert.Equal(panel.Size, bitmap.Size);
                    Rectangle canvas = panel.RectangleToClient(rig.ChartControl.Charts[0].Canvas.RectangleToScreen(rig.ChartControl.Charts[0].Canvas.CanvasRect));
                    int line = rig.Channel.Style.LineColor.ToArgb();
                    // At least one pixel inside the canvas must carry the channel's exact line
                    // colour.
                    Assert.Contains(Enumerable.Range(canvas.Left, canvas.Width), x => Enumerable.Range(canvas.Top, canvas.Height).Any(y => bitmap.GetPixel(x, y).ToArgb() == line));
                }
                Assert.Empty(rig.Errors);
            }
        }

        [Fact]
        public void CallsThatNeedConfigThrowWhileRecording()
        {
            using (Rig rig = new Rig())
            {
                rig.Record();
                Operating operating = rig.Scope.Operating;
                ScopeViewControlYAxis axis = rig.Chart.Axes[0];
                // While recording, starting another record, setting the record time, adding a
                // channel, changing a data type and deleting an axis all throw
                // ScopeStateException.
                Assert.Throws<ScopeStateException>(() => operating.StartRecord());
                Assert.Throws<ScopeStateException>(() => operating.RecordTime = 10000000);
                Assert.Throws<ScopeStateException>(() => axis.NewChannel());
                Assert.Throws<ScopeStateException>(() => rig.Channel.Acquisition.DataType = Scope2DataType.REAL64);
                Assert.Throws<ScopeStateException>(() => rig.Chart.DeleteAxis(axis));
                rig.Stop();
                // In REPLY after the stop, StartRecord is still refused, and the refused
                // DeleteAxis left the channel in place.
                Assert.Throws<ScopeStateException>(() => operating.StartRecord());
                Assert.Equal(new[] { rig.Channel }, axis.Channels);
                Assert.Empty(rig.Errors);
            }
        }

        [Fact]
        public void ServerErrorIsReportedAndTheControlCanRecordAgain()
        {
            using (Rig rig = new Rig())
            {
                // The stand-in device has no symbol table, so the server refuses a channel by symbol name.
                rig.Channel.Acquisition.IsSymbolBased = true;
                // The failed start leaves the control in CONFIG and reports exactly one
                // ScopeClientException through ErrorOccurred; nothing is thrown to the caller.
                rig.Scope.Operating.StartRecord();
                Assert.Equal(ScopeViewControlStates.CONFIG, rig.Scope.State);
                Assert.IsType<TwinCAT.Scope2.ScopeClient.ScopeClientException>(Assert.Single(rig.Errors));
                rig.Errors.Clear();
                // Back on index-based reading, the same channel records normally.
                rig.Channel.Acquisition.IsSymbolBased = false;
                rig.Record();
                Assert.Equal(ScopeViewControlStates.RECORD, rig.Scope.State);
                Assert.Empty(rig.Errors);
            }
        }
    }
}
