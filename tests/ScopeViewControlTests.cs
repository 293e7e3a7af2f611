/*
 * Builds a ScopeViewControl with no device attached and checks its object model. It covers the
 * charts, axes, channels and cursors made through the New… factories, the colour tables the styles
 * draw from, demo-level limits, the tab each chart gets once the form is shown, and the canvas
 * type picked by the graphic library setting. Neither test records, so the control stays in its
 * configuration state.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using TwinCAT.Ads;
using TwinCAT.Scope2.Communications;
using TwinCAT.Scope2.View.ScopeViewControlLib;
using Xunit;

namespace TwinCAT.Scope2.Tests
{
    public class ScopeViewControlTests
    {
        /// <summary>
        /// Colours are compared as ARGB integers because Color equality also compares how a colour
        /// was named, so a named colour and the same value built from numbers would not be equal.
        /// </summary>
        private static int[] Argb(System.Drawing.Color[] table) => table.Select(c => c.ToArgb()).ToArray();

        [Fact]
        public void ConfiguresChartsAxesChannelsCursorAndStylesInItsTabs()
        {
            using (Form form = new Form())
            {
                ScopeViewControl scope = new ScopeViewControl { Dock = DockStyle.Fill };
                form.Controls.Add(scope);
                // A new control starts in CONFIG, the state in which charts, axes and channels can
                // be added.
                Assert.Equal(ScopeViewControlStates.CONFIG, scope.State);

                ScopeViewControlChart speeds = scope.NewChart();
                speeds.Name = "Speeds";
                ScopeViewControlChart positions = scope.NewChart();
                positions.Name = "Positions";
                ScopeViewControlYAxis speedAxis = speeds.NewAxis();
                ScopeViewControlYAxis positionAxis = positions.NewAxis();
                ScopeViewControlChannel speed = speedAxis.NewChannel();
                ScopeViewControlChannel position = positionAxis.NewChannel("Position", AmsNetId.Local, 851,
                    new TcAdsSymbolInfo { Name = "MAIN.position", IndexGroup = 0x4020, IndexOffset = 8, Size = 8, Datatype = AdsDatatypeId.ADST_REAL64 });
                ScopeViewControlCursor cursor = speeds.CursorModule.NewCursor(false);

                // Channels lists the channels of every chart in creation order, so the channel
                // made without symbol info comes first, and both count as enabled.
                Assert.Equal(new[] { speed, position }, scope.Channels);
                Assert.Equal(2, scope.EnabledChannelCount);
                Assert.Equal(0x4020u, position.Acquisition.IndexGroup);
                Assert.Equal(Scope2DataType.REAL64, position.Acquisition.DataType);
                Assert.Contains(cursor, speeds.CursorModule.Cursors);
                // Styles take their colours from the control's colour tables.
                Assert.Contains(speed.Style.LineColor.ToArgb(), Argb(scope.ChannelColorTable));
                Assert.Equal(scope.ChartColorTable[0].ToArgb(), speeds.Style.BackgroundColor.ToArgb());
                Assert.Contains(cursor.Style.Color.ToArgb(), Argb(scope.CursorColorTable));
                speed.Style.LineWidth = 3;
                Assert.Equal(3, speed.Style.LineWidth);
                Assert.True(scope.UnsafedChanges);

                // At the demo level an attached scope refuses a new StopMode and still takes channels.
                Assert.Equal(Scope2ProductLevel.DEMO, scope.ProductLevel);
                Assert.Throws<ScopeInvalidProductLevel>(() => scope.Operating.StopMode = StopMode.RING);
                Assert.NotNull(positionAxis.NewChannel());
                Assert.Equal(3, scope.ChannelCount);

                // Showing the form and pumping messages lets the tab control be laid out; its tabs
                // carry the chart names in creation order.
                form.Show();
                Application.DoEvents();
                TabControl tabs = scope.SandDockManager.DocumentContainer;
                Assert.Equal(new[] { "Speeds", "Positions" }, tabs.TabPages.Cast<TabPage>().Select(p => p.Text));
                Assert.True(tabs.Visible);

                // Deleting a chart also drops every channel under its axes (here position and the
                // unnamed third one) and removes its tab page.
                Assert.True(scope.DeleteChart(positions));
                Assert.Equal(new[] { speed }, scope.Channels);
                Assert.Equal(1, tabs.TabCount);
            }
        }

        [Fact]
        public void DirectXChoiceBuildsChartsWithTheDirectXFactory()
        {
            // The library is chosen before the first chart is built, and Single asserts that
            // exactly one canvas exists anywhere in the nested controls.
            using (ScopeViewControl scope = new ScopeViewControl { GraphicLibrary = GraphicLibrary.DirectX })
            {
                scope.NewChart().NewAxis();
                Control canvas = Descendants(scope).Single(c => c is TwinCAT.Scope2.Charting.ChartingBase.ChartCanvasBase);
                Assert.Equal("TwinCAT.Scope2.Charting.ChartControlLib_DX", canvas.GetType().Namespace);
            }
        }

        /// <summary>
        /// Walks the control tree depth first, yielding each control before its children.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Control> Descendants(Control control)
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
