using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using TwinCAT.Ads;
using TwinCAT.Scope2.Communications;
using TwinCAT.Scope2.ScopeClient;
using Xunit;

namespace TwinCAT.Scope2.Tests
{
    /// <summary>The scope client against the stand-in device: each test plays the machine by writing device memory.</summary>
    public class ScopeClientTests
    {
        const int Port = 851, IndexGroup = 0x4020, SampleTime = 100000, RecordLength = 100000000;

        static void WriteVariable(int offset, int value)
        {
            using (TcAdsClient ads = new TcAdsClient())
            {
                ads.Connect(AmsNetId.Local, Port);
                ads.Write(IndexGroup, offset, new AdsStream(BitConverter.GetBytes(value)));
            }
        }

        static ChannelDescription Variable(int offset, Scope2DataType type = Scope2DataType.INT32, int fileHandle = 0)
            => new ChannelDescription(Port, type, IndexGroup, (uint)offset, 4, fileHandle, false, false, 0, false, false, false);

        static TcAdsScopeClient Connect(RunMode runMode, StopMode stopMode, string workFolder = "default")
        {
            TcAdsScopeClient client = new TcAdsScopeClient();
            client.AddTarget(AmsNetId.Local, false);
            client.ConnectServer(runMode, stopMode, workFolder, false);
            return client;
        }

        static void Until(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < 10000, "timed out");
                Thread.Sleep(20);
            }
        }

        /// <summary>Records the variable at offset while it is 7 and then 42; the client is left recording.</summary>
        static TcAdsScopeClient Record(int offset, out ClientChannel channel, StopMode stopMode = StopMode.RING)
        {
            WriteVariable(offset, 7);
            TcAdsScopeClient client = Connect(RunMode.TimeRun, stopMode);
            channel = client.AddChannel("variable", AmsNetId.Local, false, Variable(offset), SampleTime);
            client.SetRecordMode(RecordLength);
            client.StartRecord();
            Thread.Sleep(300);
            WriteVariable(offset, 42);
            Thread.Sleep(300);
            return client;
        }

        /// <summary>The values of the channel frames in a display event, in time order.</summary>
        static List<int> Values(DisplayFrameEventArgs e)
            => e.ChannelFrames.SelectMany(f => f.Values.Cast<int>()).ToList();

        [Fact]
        public void ConnectReportsStatesAndGrowingTimes()
        {
            List<ScopeClientStates> states = new List<ScopeClientStates>();
            List<long> endTimes = new List<long>();
            using (TcAdsScopeClient client = new TcAdsScopeClient())
            {
                client.scopeStateChangedEvent += (s, e) => states.Add(e.NewState);
                client.ScopeTimesChanged += (s, e) => endTimes.Add(e.EndTime);
                client.AddTarget(AmsNetId.Local, false);
                client.ConnectServer(RunMode.TimeRun, StopMode.RING, "default", false);
                Assert.Equal(ScopeClientStates.CONNECTED, client.State);
                client.AddChannel("variable", AmsNetId.Local, false, Variable(0), SampleTime);
                client.SetRecordMode(RecordLength);
                Assert.Equal(ScopeClientStates.RUNNING, client.State);
                Until(() => endTimes.Count >= 3);
                Assert.True(endTimes.Last() > endTimes.First());
                client.DisconnectServer();
                Assert.Equal(new[] { ScopeClientStates.CONFIG, ScopeClientStates.CONNECTED, ScopeClientStates.RUNNING }, states.Take(3).ToArray());
            }
        }

        [Fact]
        public void RecordStopsAtTheGivenTime()
        {
            using (TcAdsScopeClient client = Record(8, out ClientChannel channel))
            {
                Assert.Equal(ScopeClientStates.RECORD, client.State);
                long stopTime = client.EndTime;
                client.StopRecord(stopTime);
                Assert.Equal(ScopeClientStates.REPLY, client.State);
                Assert.Equal(stopTime, client.EndTime);
            }
        }

        [Fact]
        public void LiveDisplayShowsTheWrittenValues()
        {
            using (TcAdsScopeClient client = Record(16, out ClientChannel channel))
            {
                DisplayGroup group = client.GetGroup(client.AddGroup(scopeDisplayModes.ROLL));
                List<int> shown = new List<int>();
                group.DisplayEvent += (s, e) => { if (!e.RefreshTimeOnly) lock (shown) shown.AddRange(Values(e)); };
                group.BindChannel(channel);
                group.SetDisplayWidth(10000000, 100);
                group.StartDisplay();
                Assert.True(group.Live);
                WriteVariable(16, 99);
                Until(() => { lock (shown) return shown.Contains(99); });
                lock (shown)
                    Assert.Equal(new[] { 7, 42, 99 }, shown.Distinct());
                group.StopDisplay();
                client.StopRecord();
            }
        }
    }
}
