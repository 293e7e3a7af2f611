using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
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
        const int Port = 861, IndexGroup = 0x4066;

        /// <summary>A shown control with one chart, one axis and one INT32 channel of the device.</summary>
        sealed class Rig : IDisposable
        {
            public readonly Form Form = new Form { Width = 800, Height = 500 };
            public readonly ScopeViewControl Scope = new ScopeViewControl { Dock = DockStyle.Fill };
            public readonly ScopeViewControlChart Chart;
            public readonly ScopeViewControlChannel Channel;
            public readonly List<Exception> Errors = new List<Exception>();
            public readonly List<ScopeViewControlStates> States = new List<ScopeViewControlStates>();
            readonly TcAdsClient device = new TcAdsClient();

            public Rig()
            {
                device.Connect(AmsNetId.Local, Port);
                Scope.ErrorOccurred += (s, e) => Errors.Add(e.Exception);
                Scope.ScopeStateChanged += (s, e) => States.Add(e.NewState);
                Form.Controls.Add(Scope);
                Chart = Scope.NewChart();
                Channel = Chart.NewAxis().NewChannel("Value", AmsNetId.Local, Port,
                    new TcAdsSymbolInfo { Name = "MAIN.value", IndexGroup = IndexGroup, IndexOffset = 0, Size = 4, Datatype = AdsDatatypeId.ADST_INT32 });
                Channel.Acquisition.IsSymbolBased = false;
                Form.Show();
                Application.DoEvents();
            }

            public ChartOperating Ops => Chart.ChartOperating;

            public Graph<long, int> Graph => (Graph<long, int>)Channel.ChartChannel;

            public void Write(int value) => device.Write(IndexGroup, 0, new AdsStream(BitConverter.GetBytes(value)));

            /// <summary>Pumps the message loop until the condition holds.</summary>
            public void Until(Func<bool> condition)
            {
                Stopwatch watch = Stopwatch.StartNew();
                while (!condition())
                {
                    Assert.True(watch.ElapsedMilliseconds < 10000, "timed out");
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
            }

            /// <summary>Records 7 and then 42; returns the time 42 was written.</summary>
            public long Record()
            {
                Write(7);
                Scope.Operating.StartRecord();
                Until(() => Graph.YValues.Contains(7));
                Write(42);
                long written = DateTime.UtcNow.ToFileTimeUtc();
                Until(() => Graph.YValues.Contains(42) && Scope.Operating.StatusTimes?.RecordEnd > written + 2000000);
                return written;
            }

            /// <summary>Moves the time cursor to the given time of the shown window.</summary>
            public void MoveTo(ScopeViewControlCursor cursor, long time)
            {
                cursor.MoveCursor(-100000);
                int width = Descendants(Form).OfType<ChartCanvasBase>().First().Width;
                cursor.MoveCursor((int)((time - cursor.StatusTimes.AbsolutePosition) * width / Ops.DisplayWidth));
            }

            /// <summary>Clicks the button of the chart's tool strip that has the given text.</summary>
            public void Click(string text)
            {
                foreach (ToolStrip strip in Descendants(Form).OfType<ToolStrip>())
                    foreach (ToolStripItem item in strip.Items)
                        if (item.Text == text)
                            item.PerformClick();
            }

            static IEnumerable<Control> Descendants(Control control)
                => control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));

            public void Dispose()
            {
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
                Assert.Equal(ScopeViewControlStates.CONFIG, rig.Scope.State);
                rig.Record();
                Assert.Equal(ScopeViewControlStates.RECORD, rig.Scope.State);
                Assert.True(rig.Ops.Live);
                Assert.Equal(new[] { ScopeViewControlStates.CONNECTED, ScopeViewControlStates.RUNNING, ScopeViewControlStates.RECORD }, rig.States.ToArray());

                rig.Scope.Operating.StopRecord();
                rig.Until(() => rig.Scope.State == ScopeViewControlStates.REPLY);
                Assert.False(rig.Ops.Live);
                Assert.Contains(42, rig.Graph.YValues);

                rig.Scope.Operating.DisConnect(true);
                Assert.Equal(ScopeViewControlStates.CONFIG, rig.Scope.State);
                Assert.Empty(rig.Errors);
            }
        }

        [Fact]
        public void CursorShowsTheValueWrittenAtItsTimeWithTheChannelStyleApplied()
        {
            using (Rig rig = new Rig())
            {
                long written = rig.Record();
                rig.Scope.Operating.StopRecord();
                rig.Until(() => rig.Scope.State == ScopeViewControlStates.REPLY);
                rig.Click("Whole record");
                CursorModule cursors = rig.Chart.CursorModule;
                ScopeViewControlCursor time = cursors.NewCursor(false);
                ScopeViewControlCursor level = cursors.NewCursor(true);
                Assert.Equal(new[] { time }, cursors.XCursor);
                Assert.Equal(new[] { level }, cursors.YCursor);

                time.MoveCursor(-10000);
                rig.Until(() => time.ChannelValues.Count == 1);
                Assert.Equal(7, time.ChannelValues[0]);
                Assert.True(time.StatusTimes.AbsolutePosition < written);
                long shown = time.StatusTimes.AbsolutePosition;
                rig.MoveTo(time, written + 1000000);
                Assert.InRange(time.StatusTimes.AbsolutePosition, written + 500000, written + 1500000);
                Assert.Equal(time.StatusTimes.AbsolutePosition - shown, time.StatusTimes.ChartPosition);
                Assert.Equal(time.StatusTimes.AbsolutePosition - rig.Scope.Operating.StatusTimes.StartRecord, time.StatusTimes.RelativePosition);
                Assert.Equal(42, time.ChannelValues[0]);

                rig.Channel.Style.ScaleFactor = 2;
                rig.Channel.Style.Offset = 1;
                rig.Channel.Style.BitMask = 0x0F;
                time.MoveCursor(1);
                Assert.Equal((42 & 0x0F) * 2 + 1, time.ChannelValues[0]);

                YAxisStyle axis = rig.Chart.Axes[0].Style;
                axis.AutoScale = false;
                axis.AxisMin = -10;
                axis.AxisMax = 50;
                level.MoveCursor(10000);
                Assert.Equal(new[] { 50.0 }, level.AxesValues);

                Assert.Same(time, cursors.DeleteXCursor());
                Assert.Same(level, cursors.DeleteYCursor());
                Assert.Null(cursors.DeleteXCursor());
                Assert.False(cursors.DeleteCursor(time));
                Assert.Empty(cursors.Cursors);
                Assert.Empty(rig.Errors);
            }
        }
    }
}
