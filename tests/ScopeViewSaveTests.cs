/*
 * Records two REAL64 variables of a device reached over ADS and then takes the record out through
 * ScopeViewControl. The routes are saving to a data file and loading it into a second control,
 * exporting to text and binary files, and exporting block by block to an event. Recorded
 * configures, records and stops a shown control, and each test reads back what its route produced.
 * NewScope registers every control so Dispose can disconnect it and close its form. Each test
 * instance gets its own temporary folder, removed with its contents afterwards, and refused file
 * types, empty records and discarded records are checked too.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using TwinCAT.Ads;
using TwinCAT.Scope2.Charting.ChartingBase;
using TwinCAT.Scope2.View.ScopeViewControlLib;
using Xunit;

namespace TwinCAT.Scope2.Tests
{
    /// <summary>Save, load and export of recorded data through ScopeViewControl.</summary>
    [Collection("Scope server")]
    public class ScopeViewSaveTests : IDisposable
    {
        private const int Port = 851;
        private const int IndexGroup = 0x4080;
        /// <summary>
        /// Recorded times are 100-ns ticks, so 10000 is the 1 ms between samples that the exports
        /// are expected to hold.
        /// </summary>
        private const long SampleTime = 10000;
        /// <summary>
        /// A new GUID per instance keeps each test's files apart; xUnit builds a fresh instance for
        /// each test and calls Dispose after it.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ScopeViewSaveTests" + Guid.NewGuid().ToString("N"));
        private readonly List<Exception> errors = new List<Exception>();
        private readonly List<ScopeViewControl> scopes = new List<ScopeViewControl>();

        public ScopeViewSaveTests()
        {
            Directory.CreateDirectory(folder);
        }

        /// <summary>
        /// Each control is disconnected before its form is disposed, and the folder is deleted
        /// last, recursively.
        /// </summary>
        public void Dispose()
        {
            foreach (ScopeViewControl scope in scopes)
            {
                scope.Operating.DisConnect(true);
                scope.FindForm().Dispose();
            }
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Opens a connection per write and writes the double's eight bytes at the offset.
        /// </summary>
        private static void Write(int offset, double value)
        {
            using (TcAdsClient device = new TcAdsClient())
            {
                device.Connect(AmsNetId.Local, Port);
                device.Write(IndexGroup, offset, new AdsStream(BitConverter.GetBytes(value)));
            }
        }

        /// <summary>
        /// Polls every 10 ms with the message loop pumped, failing after ten seconds.
        /// </summary>
        private static void Until(Func<bool> condition)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(clock.ElapsedMilliseconds < 10000, "timed out");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>A control on a shown form; disconnected and disposed after the test.</summary>
        private ScopeViewControl NewScope()
        {
            // Errors from every control gather in one list, which the tests assert empty.
            Form form = new Form();
            ScopeViewControl scope = new ScopeViewControl { Dock = DockStyle.Fill };
            scope.ErrorOccurred += (s, e) => errors.Add(e.Exception);
            form.Controls.Add(scope);
            form.Show();
            scopes.Add(scope);
            return scope;
        }

        /// <summary>Records a variable at offset that is 7 and then 42, and one at offset + 8 that stays 1.5.</summary>
        private ScopeViewControl Recorded(int offset, Action<ScopeViewControl> configure = null)
        {
            ScopeViewControl scope = NewScope();
            ScopeViewControlChart chart = scope.NewChart();
            // BaseTime becomes the chart's display width, 50,000,000 ticks or 5 s, as the load
            // test checks after reloading.
            chart.Style.BaseTime = 50000000;
            ScopeViewControlYAxis axis = chart.NewAxis();
            // Channels V0 and V8 read offset and offset + 8 and are addressed by index rather than
            // by symbol.
            foreach (int variable in new[] { 0, 8 })
                axis.NewChannel("V" + variable, AmsNetId.Local, Port, new TcAdsSymbolInfo
                {
                    Name = "MAIN.v" + variable, IndexGroup = IndexGroup, IndexOffset = offset + variable, Size = 8, Datatype = AdsDatatypeId.ADST_REAL64
                }).Acquisition.IsSymbolBased = false;
            // The hook runs before any value is written, so whatever it sets up, such as trigger
            // groups, is part of the configuration when the record starts.
            configure?.Invoke(scope);
            Write(offset, 7);
            Write(offset + 8, 1.5);
            // Both start values are in the device before StartRecord, so the record opens with
            // them.
            scope.Operating.StartRecord();
            // Each value stays in the record for at least 300 ms.
            Until(() => scope.State == ScopeViewControlStates.RECORD && scope.ScopeClient.EndTime > scope.ScopeClient.StartTime + 3000000);
            Write(offset, 42);
            long written = DateTime.UtcNow.ToFileTimeUtc();
            Until(() => scope.ScopeClient.EndTime > written + 3000000);
            // The stop is followed by a wait for REPLY, where the record stays readable.
            scope.Operating.StopRecord();
            Until(() => scope.State == ScopeViewControlStates.REPLY);
            // Status times still on their way are let in before the record is used.
            Thread.Sleep(200);
            Application.DoEvents();
            return scope;
        }

        /// <summary>The samples of the record, one a millisecond from its start to its end.</summary>
        private static long Samples(ScopeViewControl scope)
        {
            // Both ends are counted: a span of 6,000,000 ticks is 600 steps of 10000 and so 601
            // samples.
            return (scope.ScopeClient.EndTime - scope.ScopeClient.StartTime) / SampleTime + 1;
        }

        [Fact]
        public void SavedDataLoadsIntoANewControl()
        {
            string path = Path.Combine(folder, "data.svdd");
            // The disabled trigger group, with its title and its set tied to V8, is configuration
            // that must come back after loading.
            ScopeViewControl saved = Recorded(0, s =>
            {
                ScopeViewControlTriggerGroup group = s.TriggerModule.NewTriggerGroup();
                group.Enabled = false;
                group.Title = "Watch";
                group.NewTriggerSet().ConnectedChannel = s.Channels[1];
            });
            saved.Charts[0].CursorModule.NewCursor(false).Style.Name = "Mark";
            // Sample count and span are taken before saving, for comparison with the loaded copy.
            long samples = Samples(saved), span = saved.ScopeClient.EndTime - saved.ScopeClient.StartTime;
            saved.Operating.SaveData(path);
            Assert.True(saved.Operating.ContainsData);
            // With the source disconnected, the second control can show only what the file holds.
            saved.Operating.DisConnect(true);

            ScopeViewControl scope = NewScope();
            // Loading a data file puts a fresh control straight into REPLY with the same number of
            // samples.
            scope.LoadDataFile(path);
            Assert.Equal(ScopeViewControlStates.REPLY, scope.State);
            Assert.True(scope.Operating.ContainsData);
            Assert.Equal(samples, Samples(scope));
            // The configuration comes back with chart, channels, trigger group and cursor; the
            // chart shows the recorded values, and the cursor the values under it 100 ms after
            // the start and 100 ms before the end of the record.
            ScopeViewControlChart chart = scope.Charts.Single();
            Assert.Equal(50000000, chart.ChartOperating.DisplayWidth);
            Assert.Equal(new[] { "V0", "V8" }, scope.Channels.Select(c => c.Name));
            ScopeViewControlTriggerGroup watch = scope.TriggerModule.TriggerGroups.Single();
            Assert.Equal("Watch", watch.Title);
            // The trigger set is tied to the loaded control's own V8 channel.
            Assert.Same(scope.Channels[1], watch.TriggerSets.Single().ConnectedChannel);
            Graph<long, double> v0 = (Graph<long, double>)scope.Channels[0].ChartChannel;
            Until(() => v0.YValues.Contains(42));
            Assert.Equal(new[] { 7.0, 42.0 }, v0.YValues.Distinct());
            Assert.Equal(new[] { 1.5 }, ((Graph<long, double>)scope.Channels[1].ChartChannel).YValues.Distinct());
            ScopeViewControlCursor cursor = chart.CursorModule.Cursors.Single();
            Assert.Equal("Mark", cursor.Style.Name);
            int moved = 0;
            chart.CursorModule.CursorChangedEvent += (s, e) => moved++;
            // The canvas width spans the 5 s display width, so width / 50 pixels from the left
            // edge is 100 ms after the start.
            int width = Descendants(scope).OfType<ChartCanvasBase>().First().Width;
            cursor.MoveCursor(-width);
            cursor.MoveCursor(width / 50);
            Assert.Equal(new object[] { 7.0, 1.5 }, cursor.ChannelValues);
            cursor.MoveCursor(-width);
            // The target is the span minus 100 ms. With a 500-pixel canvas and a 7,000,000-tick
            // span that is 500 * 6,000,000 / 50,000,000 = 60 pixels.
            cursor.MoveCursor((int)(width * (span - 1000000) / 50000000));
            Assert.Equal(new object[] { 42.0, 1.5 }, cursor.ChannelValues);
            Assert.NotEqual(0, moved);
            Assert.Empty(errors);
        }

        [Fact]
        public void ExportsTheRecordToTextAndBinaryFiles()
        {
            string csv = Path.Combine(folder, "data.csv"), bin = Path.Combine(folder, "data.bin");
            ScopeViewControl scope = Recorded(16);
            long samples = Samples(scope);
            // The text export and the binary export are both taken from the same stopped record.
            scope.Operating.ExportData(csv);
            scope.Operating.ExportDataBinary(bin);

            // Text: the header block, a column pair (time in ms, value) per channel, "EOF".
            string[] lines = File.ReadAllLines(csv);
            // The third line's first two fields are StartRecord and the record's start time.
            Assert.Equal("StartRecord\t" + scope.ScopeClient.StartTime, string.Join("\t", lines[2].Split('\t').Take(2)));
            Assert.Contains("Name\tV0\tName\tV8\t", lines);
            Assert.Contains("IndexOffset\t16\tIndexOffset\t24\t", lines);
            Assert.Equal("EOF", lines.Last());
            // Data rows begin two lines after the line starting with BitMask and run until a line
            // starting with a space. Each row holds a time and value for V0, then a time and value
            // for V8.
            string[][] rows = lines.SkipWhile(l => !l.StartsWith("BitMask")).Skip(2).TakeWhile(l => !l.StartsWith(" ")).Select(l => l.Split('\t')).ToArray();
            Assert.Equal(samples, rows.Length);
            // Times run 0, 1, 2 ms and onward, one row per sample, and are identical in both
            // column pairs.
            Assert.Equal(Enumerable.Range(0, rows.Length).Select(t => t.ToString()), rows.Select(r => r[0]));
            Assert.Equal(new[] { "7", "42" }, rows.Select(r => r[1]).Distinct());
            Assert.Equal(rows.Select(r => r[0]), rows.Select(r => r[2]));
            Assert.Equal(new[] { "1.5" }, rows.Select(r => r[3]).Distinct());

            // Binary: the header of BinaryWriteHeader.cs, then per channel its (time, value) records.
            using (BinaryReader r = new BinaryReader(File.OpenRead(bin)))
            {
                // The file opens with the offset of the first channel's data, a length-prefixed
                // empty string, the record's start and end times and the channel count.
                long dataStart = r.ReadInt64();
                Assert.Equal("", new string(r.ReadChars(r.ReadInt32())));
                Assert.Equal(scope.ScopeClient.StartTime, r.ReadInt64());
                Assert.Equal(scope.ScopeClient.EndTime, r.ReadInt64());
                Assert.Equal(2, r.ReadInt32());
                foreach (string name in new[] { "V0", "V8" })
                {
                    long channelStart = r.BaseStream.Position;
                    long channelHeaderSize = r.ReadInt64();
                    Assert.Equal(name, new string(r.ReadChars(r.ReadInt32())));
                    // A channel header starts with its own size and its name; its last 48 bytes
                    // are six 8-byte fields, reached by seeking from the header's start.
                    r.BaseStream.Position = channelStart + channelHeaderSize - 48;
                    Assert.Equal(samples, r.ReadInt64());
                    // Twelve bytes a sample: a 4-byte time and an 8-byte double.
                    Assert.Equal(samples * 12, r.ReadInt64());
                    // Each header's data offset matches where that channel's records begin.
                    Assert.Equal(dataStart, r.ReadInt64());
                    Assert.Equal(0.0, r.ReadDouble());
                    Assert.Equal(1.0, r.ReadDouble());
                    Assert.Equal(ulong.MaxValue, r.ReadUInt64());
                    long next = r.BaseStream.Position;
                    r.BaseStream.Position = dataStart;
                    List<double> values = new List<double>();
                    for (long i = 0; i < samples; i++)
                    {
                        // Each record's time is relative to the record start, in ticks: 0, 10000,
                        // 20000 and onward.
                        Assert.Equal(i * SampleTime, r.ReadUInt32());
                        values.Add(r.ReadDouble());
                    }
                    Assert.Equal(name == "V0" ? new[] { 7.0, 42.0 } : new[] { 1.5 }, values.Distinct());
                    // The next channel's data starts right after this channel's last record, and
                    // the reader returns to the next header.
                    dataStart = r.BaseStream.Position;
                    r.BaseStream.Position = next;
                }
            }
            Assert.Empty(errors);
        }

        [Fact]
        public void ExportsTheRecordToTheEventWithChannelsInRowsAndInColumns()
        {
            ScopeViewControl scope = Recorded(32);
            long samples = Samples(scope);
            List<ExportDataEventArgs> blocks = new List<ExportDataEventArgs>();
            scope.Operating.ExportDataEvent += (s, e) => blocks.Add(e);

            // In rows each block holds one channel: first all blocks of V0, then those of V8.
            Assert.True(scope.Operating.InvokeExportToEvent(1000000, ExportMode.Channels_in_Rows, false));
            Assert.All(blocks, b => Assert.Single(b.ChannelFrames));
            // Frames are numbered in order of FrameCount; the last of a channel is left out when
            // the previous block's overlap already held its samples.
            Assert.Equal(blocks.Select(b => b.FrameNumber).Distinct().OrderBy(n => n), blocks.Select(b => b.FrameNumber));
            Assert.InRange((uint)blocks.Count, blocks[0].FrameCount - 2, blocks[0].FrameCount);
            // V0's frames are the leading blocks. Joined, their times are every sample time from
            // StartTime in 10000-tick steps, and the V8 blocks after them repeat the same times.
            List<ExportDataEventArgs.ChannelFrame> v0 = blocks.Select(b => b.ChannelFrames[0]).TakeWhile(f => f.Channel.Name == "V0").ToList();
            List<long> times = v0.SelectMany(f => f.Times).ToList();
            Assert.Equal(Enumerable.Range(0, (int)samples).Select(i => scope.ScopeClient.StartTime + i * SampleTime), times);
            Assert.Equal(new object[] { 7.0, 42.0 }, v0.SelectMany(f => f.Values).Distinct());
            Assert.Equal(times, blocks.Skip(v0.Count).SelectMany(b => b.ChannelFrames[0].Times));

            // In columns each block holds every channel for the same span; shown with progress.
            blocks.Clear();
            // Each channel's times, joined over all blocks, equal those of the row export, and V8
            // stays 1.5 throughout.
            Assert.True(scope.Operating.InvokeExportToEvent(1000000, ExportMode.Channels_in_Columns, true));
            Assert.All(blocks, b => Assert.Equal(new[] { "V0", "V8" }, b.ChannelFrames.Select(f => f.Channel.Name).OrderBy(n => n)));
            Assert.Equal(times, blocks.SelectMany(b => b.ChannelFrames.Single(f => f.Channel.Name == "V0").Times));
            Assert.Equal(times, blocks.SelectMany(b => b.ChannelFrames.Single(f => f.Channel.Name == "V8").Times));
            Assert.Equal(new object[] { 1.5 }, blocks.SelectMany(b => b.ChannelFrames.Single(f => f.Channel.Name == "V8").Values).Distinct());
            // Every block reports the mode it was made with.
            Assert.All(blocks, b => Assert.Equal(ExportMode.Channels_in_Columns, b.Mode));
            Assert.Empty(errors);
        }

        [Fact]
        public void FilesOfAnotherTypeAreRefused()
        {
            ScopeViewControl scope = NewScope();
            string csv = Path.Combine(folder, "data.csv"), svdd = Path.Combine(folder, "data.svdd");
            // An empty .csv is enough: loading refuses it by its type, naming the data file
            // extension in the message, before any chart is built.
            File.WriteAllText(csv, "");
            Assert.Contains(ScopeViewControl.ScopeDataFileExtension, Assert.Throws<FileLoadException>(() => scope.LoadDataFile(csv)).Message);
            Assert.Empty(scope.Charts);
            // Export refuses a data-file path for text and a text path for binary, and leaves both
            // files as they were.
            Assert.Throws<FileLoadException>(() => scope.Operating.ExportData(svdd));
            Assert.Throws<FileLoadException>(() => scope.Operating.ExportDataBinary(csv));
            Assert.False(File.Exists(svdd));
            Assert.Equal("", File.ReadAllText(csv));
        }

        [Fact]
        public void NothingRecordedIsNotExported()
        {
            ScopeViewControl scope = NewScope();
            scope.NewChart().NewAxis().NewChannel("V0", AmsNetId.Local, Port, new TcAdsSymbolInfo
            {
                Name = "MAIN.v0", IndexGroup = IndexGroup, IndexOffset = 48, Size = 8, Datatype = AdsDatatypeId.ADST_REAL64
            });
            bool raised = false;
            scope.Operating.ExportDataEvent += (s, e) => raised = true;
            // With a channel set up but nothing recorded, exporting to the event returns false and
            // raises nothing, and ExportData leaves an empty text file.
            Assert.False(scope.Operating.InvokeExportToEvent(1000000, ExportMode.Channels_in_Columns, false));
            Assert.False(raised);
            string csv = Path.Combine(folder, "data.csv");
            scope.Operating.ExportData(csv);
            Assert.Equal("", File.ReadAllText(csv));
            Assert.Empty(errors);
        }

        [Fact]
        public void ADiscardedRecordIsNotSaved()
        {
            ScopeViewControl scope = Recorded(48);
            // DisConnect(true) discards the record, so the save that follows has no data to write.
            scope.Operating.DisConnect(true);
            string path = Path.Combine(folder, "data.svdd");
            // SaveData tells of the failure in message boxes, which are closed here as they come.
            List<string> shown = new List<string>();
            // A thread-pool timer, first after 100 ms and then every 100 ms, finds open message
            // box forms, notes their titles under a lock and closes them through BeginInvoke,
            // which runs Close on the form's own thread. Disposing the timer once SaveData returns
            // ends the polling.
            using (new System.Threading.Timer(state =>
            {
                try
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                    {
                        lock (shown)
                            shown.Add(box.Text);
                        box.BeginInvoke((MethodInvoker)box.Close);
                    }
                }
                catch (Exception)
                {
                    // tried again at the next tick
                }
            }, null, 100, 100))
                scope.Operating.SaveData(path);
            // The failure title was seen, no file was written and the control holds no data.
            lock (shown)
                Assert.Contains("Saving scope data failed", shown);
            Assert.False(File.Exists(path));
            Assert.False(scope.Operating.ContainsData);
        }

        /// <summary>
        /// Depth first, each control before its children.
        /// </summary>
        private static IEnumerable<Control> Descendants(Control control)
        {
            foreach (Control child in control.Controls)
            {
                yield return child;
                foreach (Control grandChild in Descendants(child))
                    yield return grandChild;
            }
        }
    }
}
