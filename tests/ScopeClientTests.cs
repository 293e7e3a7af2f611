/*
 * Tests TcAdsScopeClient against a device at the local AMS net id on port 851, playing the machine
 * by writing INT32 values into index group 0x4020 through a separate TcAdsClient at offsets chosen
 * per test. Record connects in time-run ring mode, adds the channel, starts recording and leaves 7
 * then 42 in the record; WholeRecord and Load build on it to browse a finished record, or to
 * reload one that SaveData or SaveSubData wrote into a file begun by DataFile. Times are file
 * times in 100 ns ticks, as the comparisons with ToFileTimeUtc show, so SampleTime is 10 ms and
 * RecordLength 10 s.
 */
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
    [Collection("Scope server")]
    public class ScopeClientTests
    {
        const int Port = 851, IndexGroup = 0x4020, SampleTime = 100000, RecordLength = 100000000;

        /// <summary>
        /// Opens and closes its own ADS connection for each write, apart from any scope client, and
        /// writes the int's four bytes at the offset.
        /// </summary>
        static void WriteVariable(int offset, int value)
        {
            using (TcAdsClient ads = new TcAdsClient())
            {
                ads.Connect(AmsNetId.Local, Port);
                ads.Write(IndexGroup, offset, new AdsStream(BitConverter.GetBytes(value)));
            }
        }

        /// <summary>
        /// A 4-byte value at the offset in the index group; a nonzero file handle is passed only
        /// when loading, to pick the saved channel with that handle.
        /// </summary>
        static ChannelDescription Variable(int offset, Scope2DataType type = Scope2DataType.INT32, int fileHandle = 0)
            => new ChannelDescription(Port, type, IndexGroup, (uint)offset, 4, fileHandle, false, false, 0, false, false, false);

        /// <summary>
        /// The target is added before ConnectServer; workFolder is the data file path when Load
        /// connects.
        /// </summary>
        static TcAdsScopeClient Connect(RunMode runMode, StopMode stopMode, string workFolder = "default")
        {
            TcAdsScopeClient client = new TcAdsScopeClient();
            client.AddTarget(AmsNetId.Local, false);
            client.ConnectServer(runMode, stopMode, workFolder, false);
            return client;
        }

        /// <summary>
        /// Polls every 20 ms and fails the test after 10 s instead of waiting forever.
        /// </summary>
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
        static TcAdsScopeClient Record(int offset, out ClientChannel channel)
        {
            // Written before connecting, so the earliest samples are already 7.
            WriteVariable(offset, 7);
            TcAdsScopeClient client = Connect(RunMode.TimeRun, StopMode.RING);
            channel = client.AddChannel("variable", AmsNetId.Local, false, Variable(offset), SampleTime);
            client.SetRecordMode(RecordLength);
            client.StartRecord();
            // About 30 samples of 10 ms hold 7 before it changes.
            Thread.Sleep(300);
            WriteVariable(offset, 42);
            // The wait lasts until the record's end is 0.3 s (3000000 ticks) past this write, so
            // samples of 42 are recorded when Record returns.
            long written = DateTime.UtcNow.ToFileTimeUtc();
            Until(() => client.EndTime > written + 3000000);
            return client;
        }

        /// <summary>The values of the channel frames in a display event, in time order.</summary>
        static List<int> Values(DisplayFrameEventArgs e)
            => e.ChannelFrames.SelectMany(f => f.Values.Cast<int>()).ToList();

        /// <summary>A data file whose header names the channel of the given file handle, as the view writes it before a save.</summary>
        static FileStream DataFile(string path, int fileHandle)
        {
            // Only the header is written, naming one channel by its file handle; the stream is
            // rewound to its start before it is handed on.
            FileStream file = File.Create(path);
            DataConfigFileHeader header = new DataConfigFileHeader(1);
            header.ChannelInfos[0].Handle = fileHandle;
            header.ToStream(file);
            file.Position = 0;
            return file;
        }

        /// <summary>A display group of the whole record, positioned at its start.</summary>
        static DisplayGroup WholeRecord(TcAdsScopeClient client, ClientChannel channel)
        {
            // The display width equals the record's span and the group starts at StartTime, so a
            // PickChannelData fraction of 0 gives 7 and 0.9 gives 42 in the tests below.
            DisplayGroup group = client.GetGroup(client.AddGroup(scopeDisplayModes.Frame));
            group.BindChannel(channel);
            group.SetDisplayWidth(client.EndTime - client.StartTime, 1000);
            group.Goto(client.StartTime);
            return group;
        }

        /// <summary>Connects to the saved data file and serves the channel saved under the file handle.</summary>
        static TcAdsScopeClient Load(string path, int offset, int fileHandle, out ClientChannel channel)
        {
            // LoadData with the file path as work folder serves the record from the file, followed
            // by the same SetRecordMode call as for a live record.
            TcAdsScopeClient client = Connect(RunMode.TimeRun | RunMode.LoadData, StopMode.RING, path);
            channel = client.AddChannel("variable", AmsNetId.Local, false, Variable(offset, fileHandle: fileHandle), SampleTime);
            client.SetRecordMode(RecordLength);
            return client;
        }

        [Fact]
        public void ConnectReportsStatesAndGrowingTimes()
        {
            List<ScopeClientStates> states = new List<ScopeClientStates>();
            List<long> endTimes = new List<long>();
            using (TcAdsScopeClient client = new TcAdsScopeClient())
            {
                // Handlers are attached before AddTarget so the earliest change, to CONFIG, is
                // caught.
                client.scopeStateChangedEvent += (s, e) => states.Add(e.NewState);
                client.ScopeTimesChanged += (s, e) => endTimes.Add(e.EndTime);
                client.AddTarget(AmsNetId.Local, false);
                client.ConnectServer(RunMode.TimeRun, StopMode.RING, "default", false);
                Assert.Equal(ScopeClientStates.CONNECTED, client.State);
                client.AddChannel("variable", AmsNetId.Local, false, Variable(0), SampleTime);
                client.SetRecordMode(RecordLength);
                // SetRecordMode moves a connected client to RUNNING without StartRecord, and the
                // end time then grows with each times event.
                Assert.Equal(ScopeClientStates.RUNNING, client.State);
                Until(() => endTimes.Count >= 3);
                Assert.True(endTimes.Last() > endTimes.First());
                client.DisconnectServer();
                // Only the first three states are compared; later ones are not checked.
                Assert.Equal(new[] { ScopeClientStates.CONFIG, ScopeClientStates.CONNECTED, ScopeClientStates.RUNNING }, states.Take(3).ToArray());
            }
        }

        [Fact]
        public void RecordStopsAtTheGivenTime()
        {
            using (TcAdsScopeClient client = Record(8, out ClientChannel channel))
            {
                Assert.Equal(ScopeClientStates.RECORD, client.State);
                // Stopping at the current end time switches to REPLY and keeps exactly that time
                // as EndTime.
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
                // A ROLL group as wide as the whole record length shows the values recorded so far
                // as well as new ones, so 7 and 42 arrive before 99.
                DisplayGroup group = client.GetGroup(client.AddGroup(scopeDisplayModes.ROLL));
                List<int> shown = new List<int>();
                // Events that only refresh the time carry no values and are skipped; the list is
                // locked because the handler and the polling in Until may run on different
                // threads.
                group.DisplayEvent += (s, e) => { if (!e.RefreshTimeOnly) lock (shown) shown.AddRange(Values(e)); };
                group.BindChannel(channel);
                group.SetDisplayWidth(RecordLength, 1000);
                group.StartDisplay();
                Assert.True(group.Live);
                WriteVariable(16, 99);
                Until(() => { lock (shown) return shown.Contains(99); });
                lock (shown)
                    Assert.Equal(new[] { 7, 42, 99 }, shown.Distinct().ToArray());
                group.StopDisplay();
                client.StopRecord();
            }
        }

        [Fact]
        public void RecordedRangeIsBrowsed()
        {
            using (TcAdsScopeClient client = Record(24, out ClientChannel channel))
            {
                client.StopRecord();
                DisplayGroup group = WholeRecord(client, channel);
                List<DisplayFrameEventArgs> events = new List<DisplayFrameEventArgs>();
                group.DisplayEvent += (s, e) => { if (!e.RefreshTimeOnly) lock (events) events.Add(e); };
                // One GetDisplay call yields exactly one event with values, covering the whole
                // record.
                group.GetDisplay();
                Until(() => { lock (events) return events.Count == 1; });
                Assert.Equal(new[] { 7, 42 }, Values(events[0]).Distinct());
                Assert.Equal(42, group.PickChannelData(channel, 0.9f));
                Assert.Equal(7, group.PickChannelData(channel, 0f));

                // With a width of 0.1 s the fetched frame must lie 0.1 s to 0.15 s after
                // StartTime, well before 42 was written, so every value in it is 7.
                group.SetDisplayWidth(1000000, 100);
                group.Goto(client.StartTime);
                group.GetFrame(true, 500000);
                Until(() => { lock (events) return events.Count == 2; });
                DisplayFrameEventArgs.ChannelFrame frame = events[1].ChannelFrames[0];
                Assert.NotEmpty(frame.Times);
                Assert.All(frame.Times, t => Assert.InRange(t, client.StartTime + 1000000, client.StartTime + 1500000));
                Assert.All(frame.Values, v => Assert.Equal(7, v));
            }
        }

        [Fact]
        public void ThresholdInTheValuesReleasesTheStopTrigger()
        {
            WriteVariable(32, 7);
            WriteVariable(36, 7);
            using (TcAdsScopeClient client = Connect(RunMode.TimeRun, StopMode.RING))
            {
                ClientChannel channel = client.AddChannel("variable", AmsNetId.Local, false, Variable(32), SampleTime);
                ClientChannel other = client.AddChannel("other", AmsNetId.Local, false, Variable(36), SampleTime);
                // The group's release stops the client, which then ends the record at the release
                // time.
                TriggerGroup trigger = client.AddTriggerGroup(TriggerEventAction.StopClient);
                // The sets combine left to right: (variable or variable above 100) and other.
                TcAdsScopeClientSingleTriggerSet set = trigger.AddSingleTriggerSet(channel, TriggerCombineOptions.None, TriggerReleaseOptions.None, 40);
                trigger.AddSingleTriggerSet(channel, TriggerCombineOptions.None, TriggerReleaseOptions.None, 100);
                trigger.AddSingleTriggerSet(other, TriggerCombineOptions.ANDING, TriggerReleaseOptions.None, 40);
                long released = 0;
                trigger.TriggerReleasedEvent += (s, e) => released = e.Timestamp;
                client.SetRecordMode(RecordLength);
                client.StartRecord();
                Thread.Sleep(300);
                // After 0.3 s at 7 the first set, with threshold 40, has not released.
                Assert.False(set.Released);
                WriteVariable(32, 42);
                Until(() => set.Released);
                // Variable at 42 releases the first set, but other is still 7, so the combined
                // condition stays false and the client keeps recording.
                Thread.Sleep(300);
                Assert.Equal(ScopeClientStates.RECORD, client.State);
                long written = DateTime.UtcNow.ToFileTimeUtc();
                WriteVariable(36, 42);
                Until(() => client.State == ScopeClientStates.REPLY);
                // The release is stamped between two samples before the write and 0.2 s after it,
                // and both the trigger stop time and the end time equal it.
                Assert.InRange(released, written - 2 * SampleTime, written + 2000000);
                Assert.Equal(released, client.TriggerStopTime);
                Assert.Equal(released, client.EndTime);
            }
        }

        [Fact]
        public void SavedDataIsServedAgain()
        {
            string path = Path.GetTempFileName();
            int fileHandle;
            long started = 0, stopped = 0;
            long start, end;
            using (TcAdsScopeClient client = Record(40, out ClientChannel channel))
            {
                // Stopped first, as SaveData while recording is refused with ClientStateInvalid.
                client.StopRecord();
                // The file handle ties the saved channel to the header from DataFile and to the
                // channel asked for on Load.
                fileHandle = channel.FileHandle;
                start = client.StartTime;
                end = client.EndTime;
                using (FileStream file = DataFile(path, fileHandle))
                {
                    BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true };
                    // SaveData takes the worker and DoWorkEventArgs pair that ProgressBox's work
                    // delegate receives, here called directly on the test thread.
                    Assert.True(client.SaveData(file, worker, new DoWorkEventArgs(null)));
                }
            }
            // The device is zeroed, so any 7 or 42 seen after loading can only come from the file.
            WriteVariable(40, 0);
            using (TcAdsScopeClient client = Load(path, 40, fileHandle, out ClientChannel channel))
            {
                // A loaded record starts in REPLY; its start matches exactly and its end may fall
                // up to one sample time short.
                Assert.Equal(ScopeClientStates.REPLY, client.State);
                Assert.Equal(start, client.StartTime);
                Assert.InRange(client.EndTime, end - SampleTime, end);
                DisplayGroup group = WholeRecord(client, channel);
                Assert.Equal(7, group.PickChannelData(channel, 0f));
                Assert.Equal(42, group.PickChannelData(channel, 0.9f));
            }
            File.Delete(path);
        }

        [Fact]
        public void TriggeredSubRecordIsSaved()
        {
            WriteVariable(64, 7);
            string path = Path.GetTempFileName();
            int fileHandle;
            long started = 0, stopped = 0;
            using (TcAdsScopeClient client = Connect(RunMode.TimeRun, StopMode.RING))
            {
                ClientChannel channel = client.AddChannel("variable", AmsNetId.Local, false, Variable(64), SampleTime);
                // A value above 40 starts a sub save of up to RecordLength and one above 90 stops
                // it; with both chop flags set, the reloaded record spans exactly from the start
                // release to the stop release.
                TriggerGroup start = client.AddTriggerGroup(TriggerEventAction.StartSubSave);
                start.AddSingleTriggerSet(channel, TriggerCombineOptions.None, TriggerReleaseOptions.None, 40);
                start.SubSaveLength = RecordLength;
                TriggerGroup stop = client.AddTriggerGroup(TriggerEventAction.StopSubSave);
                stop.AddSingleTriggerSet(channel, TriggerCombineOptions.None, TriggerReleaseOptions.None, 90);
                stop.ChopPreTrigger = stop.ChopPostTrigger = true;
                start.TriggerReleasedEvent += (s, e) => started = e.Timestamp;
                // Only the first stop release is kept; later ones leave stopped unchanged.
                stop.TriggerReleasedEvent += (s, e) => stopped = stopped == 0 ? e.Timestamp : stopped;
                client.SetRecordMode(RecordLength);
                client.StartRecord();
                Thread.Sleep(300);
                WriteVariable(64, 42);
                Thread.Sleep(300);
                WriteVariable(64, 99);
                Until(() => stopped != 0);
                client.StopRecord();
                fileHandle = channel.FileHandle;
                using (FileStream file = DataFile(path, fileHandle))
                    Assert.True(client.SaveSubData(file));
                // A null stream gives false rather than an exception.
                Assert.False(client.SaveSubData(null));
            }
            using (TcAdsScopeClient client = Load(path, 64, fileHandle, out ClientChannel channel))
            {
                Assert.Equal(started, client.StartTime);
                Assert.Equal(stopped, client.EndTime);
                DisplayGroup group = WholeRecord(client, channel);
                // The sub record begins with the 42 that released the start and ends with the 99
                // that released the stop.
                Assert.Equal(42, group.PickChannelData(channel, 0f));
                Assert.Equal(99, group.PickChannelData(channel, 1f));
            }
            File.Delete(path);
        }

        [Fact]
        public void CallsInTheWrongStateAreRefused()
        {
            using (TcAdsScopeClient client = new TcAdsScopeClient())
            {
                client.AddTarget(AmsNetId.Local, false);
                // Adding a channel before ConnectServer is refused, and the exception's Tag holds
                // the state the client was in.
                ScopeClientException notConnected = Assert.Throws<ScopeClientException>(
                    () => client.AddChannel("variable", AmsNetId.Local, false, Variable(48), SampleTime));
                Assert.Equal(ScopeClientErrorCode.ClientStateInvalid, notConnected.ErrorCode);
                Assert.Equal(ScopeClientStates.CONFIG, notConnected.Tag);
            }
            using (TcAdsScopeClient client = Record(48, out ClientChannel channel))
            {
                // Saving while still recording is refused the same way, tagged RECORD.
                ScopeClientException recording = Assert.Throws<ScopeClientException>(
                    () => client.SaveData(null, new BackgroundWorker(), new DoWorkEventArgs(null)));
                Assert.Equal(ScopeClientErrorCode.ClientStateInvalid, recording.ErrorCode);
                Assert.Equal(ScopeClientStates.RECORD, recording.Tag);
            }
        }

        [Fact]
        public void ChannelErrorsBecomeScopeClientExceptions()
        {
            using (TcAdsScopeClient client = Connect(RunMode.TimeRun, StopMode.RING))
            {
                // The unsupported DUMMY type fails at AddChannel itself, as AddChannelFailed
                // wrapping DataTypeNotSupported.
                ScopeClientException unsupported = Assert.Throws<ScopeClientException>(
                    () => client.AddChannel("dummy", AmsNetId.Local, false, Variable(56, Scope2DataType.DUMMY), SampleTime));
                Assert.Equal(ScopeClientErrorCode.AddChannelFailed, unsupported.ErrorCode);
                Assert.Equal(ScopeClientErrorCode.DataTypeNotSupported, ((ScopeClientException)unsupported.InnerException).ErrorCode);
            }
            using (TcAdsScopeClient client = Connect(RunMode.TimeRun, StopMode.RING))
            {
                // A channel given by symbol name passes AddChannel; the name the device does not
                // know surfaces only at SetRecordMode, as SetRecordModeFailed wrapping
                // SymbolnameNotFound whose message names the symbol.
                ChannelDescription symbol = new ChannelDescription(Port, Scope2DataType.INT32, 4, 0, false, "MAIN.nCounter", false);
                client.AddChannel("symbol", AmsNetId.Local, false, symbol, SampleTime);
                ScopeClientException serverError = Assert.Throws<ScopeClientException>(() => client.SetRecordMode(RecordLength));
                Assert.Equal(ScopeClientErrorCode.SetRecordModeFailed, serverError.ErrorCode);
                ScopeClientException notFound = (ScopeClientException)serverError.InnerException;
                Assert.Equal(ScopeClientErrorCode.SymbolnameNotFound, notFound.ErrorCode);
                Assert.Contains("MAIN.nCounter", notFound.Message);
            }
        }
    }
}
