/*
 * Tests trigger groups of a scope view control against values on the local AMS net id over ADS.
 * Each test gets one chart with one REAL64 channel at its own index offset, and writes doubles
 * there through a short-lived ADS client to release or hold triggers. Tests then poll the
 * control's state, release events or output files with Until, which fails after 15 seconds. Errors
 * the control raises are collected and must stay empty. Dispose disconnects the control before
 * disposing it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using TwinCAT.Ads;
using TwinCAT.Scope2.Communications;
using TwinCAT.Scope2.View.ScopeViewControlLib;
using Xunit;

namespace TwinCAT.Scope2.Tests
{
    /// <summary>Trigger groups of the scope view control, released by values written into the stand-in device.</summary>
    [Collection("Scope server")]
    public class ScopeViewTriggerTests : IDisposable
    {
        const int Port = 851, IndexGroup = 0x4070;
        static int lastOffset;
        /// <summary>
        /// Interlocked.Add returns the new sum, so instances get offsets 8, 16, 24 and so on, even
        /// when built in parallel. Each slot is 8 bytes, the size of one double.
        /// </summary>
        readonly int offset = Interlocked.Add(ref lastOffset, 8);
        /// <summary>
        /// Filled from the ErrorOccurred handler, which takes a lock when adding.
        /// </summary>
        readonly List<Exception> errors = new List<Exception>();
        readonly ScopeViewControl scope = new ScopeViewControl { Title = "Trig" };

        public ScopeViewTriggerTests()
        {
            scope.ErrorOccurred += (s, e) => { lock (errors) errors.Add(e.Exception); };
            // Zero is written before the channel exists, so the value starts below every threshold
            // these tests use (40, 60, 1000).
            Write(0);
            scope.NewChart().NewAxis().NewChannel("value", AmsNetId.Local, Port, new TcAdsSymbolInfo
            {
                Name = "MAIN.value", IndexGroup = IndexGroup, IndexOffset = offset, Size = 8, Datatype = AdsDatatypeId.ADST_REAL64
            }).Acquisition.IsSymbolBased = false;
        }

        public void Dispose()
        {
            // Some tests have already disconnected by now, so this call can run a second time.
            scope.Operating.DisConnect(true);
            scope.Dispose();
        }

        void Write(double value)
        {
            using (TcAdsClient ads = new TcAdsClient())
            {
                ads.Connect(AmsNetId.Local, Port);
                // BitConverter gives the 8 bytes of the double, matching the channel's Size of 8.
                ads.Write(IndexGroup, offset, new AdsStream(BitConverter.GetBytes(value)));
            }
        }

        void Until(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                // The check runs inside the loop, so a timeout fails the test with the state at
                // that moment. At 20 ms per pass, that is about 750 checks.
                Assert.True(watch.ElapsedMilliseconds < 15000, "timed out in " + scope.State);
                Thread.Sleep(20);
            }
        }

        void Start(ScopeViewControlStates expected)
        {
            scope.Operating.StartRecord();
            // The wait also ends on the first error, so a failed start shows up at Assert.Empty
            // without running out the 15 seconds.
            Until(() => scope.State == expected || errors.Count > 0);
            Assert.Empty(errors);
        }

        ScopeViewControlTriggerGroup Group(TriggerEventAction action, double threshold)
        {
            ScopeViewControlTriggerGroup group = scope.TriggerModule.NewTriggerGroup();
            group.TriggerAction = action;
            // The group gets a single trigger set, and only its threshold is changed from the
            // defaults.
            group.NewTriggerSet().Threshold = threshold;
            return group;
        }

        [Fact]
        public void RingGroupStopsTheRecordAtTriggerTimePlusPostTrigger()
        {
            // A ring group stops the record. At the demo level (no ring stop mode) it comes with a
            // loaded configuration, whose action is taken as it stands.
            ScopeViewControlTriggerGroup group = scope.TriggerModule.NewTriggerGroup(new TriggerGroupSerializable
            {
                Title = "stop", Enabled = true, TriggerAction = TriggerEventAction.RING, PosttriggerTime = 2000000,
                ChopPreTrigger = true, TriggerSets = new List<TriggerSetSerializable>()
            });
            group.NewTriggerSet().Threshold = 40;
            Start(ScopeViewControlStates.RECORD);
            long released = 0;
            scope.ScopeClient.TriggerGroups[0].TriggerReleasedEvent += (s, e) => released = e.Timestamp;
            // The written time is in 100 ns FILETIME ticks, so adding 100000000 below allows 10
            // seconds for the release.
            long written = DateTime.UtcNow.ToFileTimeUtc();
            Write(42);
            Until(() => scope.State == ScopeViewControlStates.REPLY);
            Assert.InRange(released, scope.ScopeClient.StartTime, written + 100000000);
            // Post-trigger time is in the same ticks: 2000000 is 0.2 s after the release.
            Assert.Equal(released + 2000000, scope.ScopeClient.EndTime);
            Assert.Empty(errors);
        }

        [Fact]
        public void ReportGroupStartsTheRecordAtTheTrigger()
        {
            // In REQUEST mode, starting only reaches RUNNING. The 100 ms pause shows that
            // recording waits for the report trigger.
            scope.Operating.RunMode = RunMode.REQUEST;
            Group(TriggerEventAction.REPORT, 40);
            Start(ScopeViewControlStates.RUNNING);
            Thread.Sleep(100);
            Assert.Equal(ScopeViewControlStates.RUNNING, scope.State);
            long released = 0;
            scope.ScopeClient.TriggerGroups[0].TriggerReleasedEvent += (s, e) => released = e.Timestamp;
            long written = DateTime.UtcNow.ToFileTimeUtc();
            Write(42);
            Until(() => scope.State == ScopeViewControlStates.RECORD);
            Assert.InRange(released, scope.Operating.StatusTimes.StartRun, written + 100000000);
            // Recording begins exactly at the release timestamp.
            Assert.Equal(released, scope.ScopeClient.StartTime);
            Assert.Empty(errors);
        }

        [Fact]
        public void NotifyAndSubDiskGroupsWriteASubSaveFile()
        {
            // The "N" format gives 32 hex digits with no hyphens, so each run gets a new folder.
            string folder = Path.Combine(Path.GetTempPath(), "subsave" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                Group(TriggerEventAction.NOTIFY, 40);
                // Writing 42 releases only the notify group at 40. Writing 62 then also releases
                // this group at 60.
                ScopeViewControlTriggerGroup store = Group(TriggerEventAction.SUBDISK, 60);
                store.SubSavePath = folder;
                Start(ScopeViewControlStates.RECORD);
                long released = 0;
                // Index 1 is the SUBDISK group, the second one created.
                scope.ScopeClient.TriggerGroups[1].TriggerReleasedEvent += (s, e) => released = e.Timestamp;
                Write(42);
                Thread.Sleep(100);
                Write(62);
                Until(() => Directory.GetFiles(folder).Length == 1);
                string file = Directory.GetFiles(folder)[0];
                // FromFileTime converts to local time. The quoted parts of the format are literal
                // text.
                Assert.Equal(DateTime.FromFileTime(released).ToString("'Trig(0001)_'yyyyMMdd_HH'h'mm'm'ss's.svdd'"), Path.GetFileName(file));
                // The file holds the channel's samples from the notify release on, each a time and a value.
                DataConfigFileHeader header = null;
                // The file may still be locked or have no header yet. An IOException or a zero
                // ConfigSize just means polling goes on.
                Until(() => { try { using (FileStream f = File.OpenRead(file)) header = new DataConfigFileHeader(f); return header.ConfigSize > 0; } catch (IOException) { return false; } });
                byte[] data = File.ReadAllBytes(file);
                DataConfigChannelInfo samples = header.ChannelInfos[0];
                Assert.True(samples.ChannelSize >= 16);
                // Adding 8 skips the first sample's time and reads its value. That value is 42,
                // written before the release at 62.
                Assert.Equal(42, BitConverter.ToDouble(data, (int)samples.ChannelStart + 8));
                // Saving the sub file does not end the record.
                Assert.Equal(ScopeViewControlStates.RECORD, scope.State);
                Assert.Empty(errors);
            }
            finally
            {
                // Disconnecting first stops recording before the folder with its file is deleted.
                scope.Operating.DisConnect(true);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ManualReleaseReleasesTheSetAndItsGroup()
        {
            // A threshold of 1000 is never reached, so only the manual release can fire.
            ScopeViewControlTriggerGroup group = Group(TriggerEventAction.DISK, 1000);
            ScopeViewControlSingleTriggerSet set = group.TriggerSets[0];
            bool groupReleased = false;
            // The |= keeps true once seen, even if the flag is later reset.
            group.IsReleasedChanged += (s, e) => groupReleased |= group.IsReleased;
            Start(ScopeViewControlStates.RECORD);
            set.ManualSetReleased(true);
            Until(() => groupReleased);
            Assert.True(set.IsReleased);
            scope.Operating.DisConnect(true);
            // Disconnecting clears the set's release.
            Assert.False(set.IsReleased);
        }

        [Fact]
        public void RefusesPrePostTriggerLongerThanTheRecordTimeAndChangesOutsideConfig()
        {
            scope.Operating.RecordTime = 1000000000;
            ScopeViewControlTriggerGroup group = scope.TriggerModule.NewTriggerGroup(new TriggerGroupSerializable
            {
                Title = "ring", Enabled = true, TriggerAction = TriggerEventAction.RING, TriggerSets = new List<TriggerSetSerializable>()
            });
            group.PretriggerTime = 600000000;
            // With 600000000 pre-trigger, 500000000 post-trigger would total 1.1e9, over the
            // record time of 1e9. The later 400000000 totals exactly 1e9 and is accepted.
            Assert.Throws<ScopeViewException>(() => group.PosttriggerTime = 500000000);
            group.PosttriggerTime = 400000000;
            Assert.Throws<ScopeViewException>(() => group.PretriggerTime = 2000000000);
            // Shrinking the record time below the 1e9 of pre- plus post-trigger is refused as
            // well.
            Assert.Throws<ScopeViewException>(() => scope.Operating.RecordTime = 500000000);
            scope.Operating.RecordTime = 1000000000;
            ScopeViewControlSingleTriggerSet set = group.NewTriggerSet();
            set.Threshold = 1000;
            Start(ScopeViewControlStates.RECORD);
            // While recording, adding or deleting sets and groups throws. After disconnecting, the
            // same deletions succeed.
            Assert.Throws<ScopeStateException>(() => group.NewTriggerSet());
            Assert.Throws<ScopeStateException>(() => group.DeleteTriggerSet(set));
            Assert.Throws<ScopeStateException>(() => scope.TriggerModule.DeleteTriggerGroup(group));
            scope.Operating.DisConnect(true);
            Assert.True(group.DeleteTriggerSet(set));
            scope.TriggerModule.DeleteTriggerGroup(group);
            Assert.Empty(scope.TriggerModule.TriggerGroups);
        }
    }
}
