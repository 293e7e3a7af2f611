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
    }
}
