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
    /// <summary>Save, load and export of recorded data through ScopeViewControl (jobs V6, V7).</summary>
    [Collection("Scope server")]
    public class ScopeViewSaveTests : IDisposable
    {
        private const int Port = 851;
        private const int IndexGroup = 0x4080;
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ScopeViewSaveTests" + Guid.NewGuid().ToString("N"));
        private readonly List<Exception> errors = new List<Exception>();

        public ScopeViewSaveTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private static void Write(int offset, double value)
        {
            using (TcAdsClient device = new TcAdsClient())
            {
                device.Connect(AmsNetId.Local, Port);
                device.Write(IndexGroup, offset, new AdsStream(BitConverter.GetBytes(value)));
            }
        }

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

        private ScopeViewControl NewScope(Form form)
        {
            ScopeViewControl scope = new ScopeViewControl { Dock = DockStyle.Fill };
            scope.ErrorOccurred += (s, e) => errors.Add(e.Exception);
            form.Controls.Add(scope);
            form.Show();
            return scope;
        }

        /// <summary>Records a variable at offset 0 that is 7 and then 42, and one at offset 8 that stays 1.5.</summary>
        private ScopeViewControl Recorded(Form form, int offset)
        {
            ScopeViewControl scope = NewScope(form);
            ScopeViewControlYAxis axis = scope.NewChart().NewAxis();
            foreach (int variable in new[] { 0, 8 })
                axis.NewChannel("V" + variable, AmsNetId.Local, Port, new TcAdsSymbolInfo
                {
                    Name = "MAIN.v" + variable, IndexGroup = IndexGroup, IndexOffset = offset + variable, Size = 8, Datatype = AdsDatatypeId.ADST_REAL64
                }).Acquisition.IsSymbolBased = false;
            Write(offset, 7);
            Write(offset + 8, 1.5);
            scope.Operating.StartRecord();
            Until(() => scope.State == ScopeViewControlStates.RECORD);
            Thread.Sleep(300);
            Write(offset, 42);
            Thread.Sleep(300);
            scope.Operating.StopRecord();
            Until(() => scope.State == ScopeViewControlStates.REPLY);
            return scope;
        }

        [Fact]
        public void SavedDataLoadsIntoANewControl()
        {
            string path = Path.Combine(folder, "data.svdd");
            using (Form form = new Form())
            {
                ScopeViewControl scope = Recorded(form, 0);
                scope.Charts[0].CursorModule.NewCursor(false).Style.Name = "Mark";
                scope.Operating.SaveData(path);
                scope.Operating.DisConnect(true);
            }
            using (Form form = new Form())
            {
                ScopeViewControl scope = NewScope(form);
                scope.LoadDataFile(path);
                Until(() => scope.State == ScopeViewControlStates.REPLY);
                Assert.Empty(errors);
                // The configuration comes back with the chart, channels and cursor, and the charts
                // and the cursor show the recorded values over the whole record.
                ScopeViewControlChart chart = scope.Charts.Single();
                Assert.Equal(new[] { "V0", "V8" }, scope.Channels.Select(c => c.Name));
                Graph<long, double> v0 = (Graph<long, double>)scope.Channels[0].ChartChannel;
                Until(() => v0.YValues.Contains(42));
                Assert.Equal(new[] { 7.0, 42.0 }, v0.YValues.Distinct());
                Assert.Equal(new[] { 1.5 }, ((Graph<long, double>)scope.Channels[1].ChartChannel).YValues.Distinct());
                ScopeViewControlCursor cursor = chart.CursorModule.Cursors.Single();
                Assert.Equal("Mark", cursor.Style.Name);
                chart.ChartOperating.DisplayWidth = scope.ScopeClient.EndTime - scope.ScopeClient.StartTime;
                cursor.MoveCursor(-10000);
                Assert.Equal(new object[] { 7.0, 1.5 }, cursor.ChannelValues);
                cursor.MoveCursor(Descendants(form).OfType<ChartCanvasBase>().First().Width * 9 / 10);
                Assert.Equal(new object[] { 42.0, 1.5 }, cursor.ChannelValues);
                scope.Operating.DisConnect(true);
            }
        }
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
