/*
 * Builds the page of one chart. The constructor routes each tool-strip button through AddButton to
 * an operation of the chart's ChartOperating, tags every button with its ButtonsEnabled group and
 * every time label with its TimesEnabled flag, and subscribes ShowTimes to the four time events so
 * the bottom strip follows the chart. EnabledButtons and EnabledTimeLabels later read those tags
 * to show or hide items. DrawToBitmap paints the panel and then walks its children recursively, so
 * an exported image includes the strips and the chart.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TwinCAT.Scope2.Charting.ChartingBase;
using TwinCAT.Scope2.Communications;
using TwinCAT.Scope2.View.ScopeViewControlLib.Properties;

namespace TwinCAT.Scope2.View.ScopeViewControlLib
{
    /// <summary>
    /// The page of one chart: its ChartControl, with the tool strip above that drives the chart's
    /// operations and the time strip below that shows the chart's times.
    /// </summary>
    public class ScopeViewChartPannel : Control
    {
        private readonly ScopeViewControlChart parentChart;
        private readonly ChartControl chartControl = new ChartControl { Dock = DockStyle.Fill };
        private readonly ToolStrip toolStrip = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };
        private readonly ToolStrip timeStrip = new ToolStrip { Dock = DockStyle.Bottom, GripStyle = ToolStripGripStyle.Hidden };
        private readonly ToolStripLabel startLabel = new ToolStripLabel();
        private readonly ToolStripLabel endLabel = new ToolStripLabel();
        private readonly ToolStripLabel positionLabel = new ToolStripLabel();
        private readonly ToolStripLabel widthLabel = new ToolStripLabel();
        /// <summary>
        /// Both masks start at All, and the constructor never applies them, so every item stays
        /// visible until a setter runs.
        /// </summary>
        private ButtonsEnabled enabledButtons = ButtonsEnabled.All;
        private TimesEnabled enabledTimeLabels = TimesEnabled.All;

        internal ScopeViewChartPannel(ScopeViewControlChart chart)
        {
            parentChart = chart;
            // The button lambdas and event handlers capture this one instance, while ShowTimes
            // reads parentChart.ChartOperating anew on each call.
            ChartOperating ops = chart.ChartOperating;
            // Start and Stop are two separate buttons in the same StartStop group, so they are
            // shown or hidden together.
            AddButton(ButtonsEnabled.StartStop, "Start display", Resources.Play_32, () => ops.StartDisplay());
            AddButton(ButtonsEnabled.StartStop, "Stop display", Resources.Pause_32, () => ops.StopDisplay());
            AddButton(ButtonsEnabled.Scroll, "Back a page", Resources.BackBig_32, () => ops.ScrollBig(Direction.Reverse));
            AddButton(ButtonsEnabled.Scroll, "Back", Resources.Back_32, () => ops.Scroll(Direction.Reverse));
            AddButton(ButtonsEnabled.Scroll, "Forward", Resources.Next_32, () => ops.Scroll(Direction.Forward));
            AddButton(ButtonsEnabled.Scroll, "Forward a page", Resources.NextBig_32, () => ops.ScrollBig(Direction.Forward));
            // Undo and Redo are kept in variables so their Enabled flag can follow the chart
            // below.
            ToolStripButton undo = AddButton(ButtonsEnabled.UndoRedo, "Undo", Resources.UnDo_32, () => ops.UndoTimePositionChange());
            ToolStripButton redo = AddButton(ButtonsEnabled.UndoRedo, "Redo", Resources.ReDo_32, () => ops.RedoTimePositionChange());
            AddButton(ButtonsEnabled.MouseModes, "Cursor", Resources.CursorMode_32, () => ops.ActiveMouseMode = MouseModes.CURSOR);
            AddButton(ButtonsEnabled.MouseModes, "Zoom X", Resources.Zoom_Xonly_32, () => ops.ActiveMouseMode = MouseModes.ZOOM_X);
            AddButton(ButtonsEnabled.MouseModes, "Zoom XY", Resources.Zoom_XY_32, () => ops.ActiveMouseMode = MouseModes.ZOOM_XY);
            AddButton(ButtonsEnabled.MouseModes, "Pan X", Resources.PanMode_32, () => ops.ActiveMouseMode = MouseModes.PANNING_X);
            AddButton(ButtonsEnabled.MouseModes, "Pan XY", Resources.PanMode_XY, () => ops.ActiveMouseMode = MouseModes.PANNING_XY);
            // Whole record goes through the parent chart's ZoomOutMax rather than through ops.
            AddButton(ButtonsEnabled.ZoomOut, "Whole record", Resources.Zoom_Max, () => parentChart.ZoomOutMax());
            // The current state is set once here, because the handlers below run only on later
            // changes.
            undo.Enabled = ops.UndoPossible;
            redo.Enabled = ops.RedoPossible;
            ops.UndoPossibleChanged += (s, e) => undo.Enabled = ops.UndoPossible;
            ops.RedoPossibleChanged += (s, e) => redo.Enabled = ops.RedoPossible;

            // EnabledTimeLabels casts these tags to TimesEnabled, so every item put on the time
            // strip needs one.
            startLabel.Tag = TimesEnabled.StartTime;
            endLabel.Tag = TimesEnabled.EndTime;
            positionLabel.Tag = TimesEnabled.Position;
            widthLabel.Tag = TimesEnabled.DisplayWidth;
            // The strip order is start, position, width, end, which is not the order of the
            // fields.
            timeStrip.Items.AddRange(new ToolStripItem[] { startLabel, positionLabel, widthLabel, endLabel });
            ops.StartTimeChanged += (s, e) => ShowTimes();
            ops.EndTimeChanged += (s, e) => ShowTimes();
            ops.PositionAbsoluteChanged += (s, e) => ShowTimes();
            ops.DisplayWidthChanged += (s, e) => ShowTimes();
            // Fills the labels at once instead of leaving them empty until the first time event.
            ShowTimes();

            // The Fill chart is added first, so it sits at the front of the z-order. WinForms
            // docks from the back, so the two strips claim the top and bottom edges and the chart
            // gets the space between them.
            Controls.Add(chartControl);
            Controls.Add(toolStrip);
            Controls.Add(timeStrip);
        }

        internal ChartControl ChartControl
        {
            get { return chartControl; }
        }

        public bool ShowToolbar
        {
            get { return toolStrip.Visible; }
            set { toolStrip.Visible = value; }
        }

        public bool ShowTimebar
        {
            get { return timeStrip.Visible; }
            set { timeStrip.Visible = value; }
        }

        public Size ButtonSize
        {
            get { return toolStrip.ImageScalingSize; }
            set { toolStrip.ImageScalingSize = value; }
        }

        /// <summary>The font size of the tool strip; 0 keeps the default font.</summary>
        public float ToolStripFontSize
        {
            get { return toolStrip.Font.Size; }
            set { SetFontSize(toolStrip, value); }
        }

        /// <summary>The font size of the time strip; 0 keeps the default font.</summary>
        public float TimeStripFontSize
        {
            get { return timeStrip.Font.Size; }
            set { SetFontSize(timeStrip, value); }
        }

        private static void SetFontSize(ToolStrip strip, float size)
        {
            // A size of 0 or less sets the font to null, which makes the strip inherit its
            // parent's font again. A size of 9 gives the strip's current family at 9 points.
            strip.Font = size > 0 ? new Font(strip.Font.FontFamily, size) : null;
        }

        public ButtonsEnabled EnabledButtons
        {
            get { return enabledButtons; }
            set
            {
                enabledButtons = value;
                // Each item's Tag is the group AddButton gave it. For example, Scroll|ZoomOut
                // shows the four scroll buttons and Whole record and hides the rest.
                foreach (ToolStripItem item in toolStrip.Items)
                    item.Visible = (value & (ButtonsEnabled)item.Tag) != 0;
            }
        }

        public TimesEnabled EnabledTimeLabels
        {
            get { return enabledTimeLabels; }
            set
            {
                enabledTimeLabels = value;
                foreach (ToolStripItem item in timeStrip.Items)
                    item.Visible = (value & (TimesEnabled)item.Tag) != 0;
            }
        }

        private ToolStripButton AddButton(ButtonsEnabled group, string text, Image image, Action operation)
        {
            // With the Image display style the text is not drawn, but under the default
            // AutoToolTip it appears as the button's tooltip.
            ToolStripButton button = new ToolStripButton(text, image) { DisplayStyle = ToolStripItemDisplayStyle.Image, Tag = group };
            // The chart reports its own errors; a button never lets one escape into the message loop.
            button.Click += (s, e) =>
            {
                try { operation(); }
                catch (Exception err) { parentChart.ParentScope.Errorhandler(err); }
            };
            toolStrip.Items.Add(button);
            return button;
        }

        /// <summary>
        /// Draws the panel with the controls it holds into the bitmap: Mono's DrawToBitmap paints
        /// a control without its children, and the chart's image needs the strips and the chart.
        /// </summary>
        internal new void DrawToBitmap(Bitmap bitmap, Rectangle targetBounds)
        {
            // This method hides Control.DrawToBitmap rather than overriding it, so only calls made
            // through this type also draw the children.
            base.DrawToBitmap(bitmap, targetBounds);
            DrawChildren(this, bitmap, targetBounds.Location);
        }

        private static void DrawChildren(Control parent, Bitmap bitmap, Point origin)
        {
            // The last child is the lowest in the z-order, so it is drawn first.
            for (int i = parent.Controls.Count - 1; i >= 0; i--)
            {
                // A chart on a tab that is not shown is drawn too; hidden strips are left out.
                Control child = parent.Controls[i];
                // Visible reads false for every child of a hidden parent, so the child's own flag
                // alone would drop the whole chart of an unshown tab.
                if (!child.Visible && parent.Visible)
                    continue;
                // Left and Top are relative to the parent, so adding the parent's origin in the
                // bitmap places nested children correctly.
                Rectangle bounds = new Rectangle(origin.X + child.Left, origin.Y + child.Top, child.Width, child.Height);
                child.DrawToBitmap(bitmap, bounds);
                DrawChildren(child, bitmap, bounds.Location);
            }
        }

        private void ShowTimes()
        {
            ChartOperating ops = parentChart.ChartOperating;
            startLabel.Text = "Start: " + FormatTime(ops.StartTime);
            positionLabel.Text = "Position: " + FormatTime(ops.PositionAbsolute);
            // DisplayWidth is read as 100-ns ticks. For example, 50,000,000 shows as 00:00:05.
            widthLabel.Text = "Width: " + TimeSpan.FromTicks(ops.DisplayWidth);
            endLabel.Text = "End: " + FormatTime(ops.EndTime);
        }

        private static string FormatTime(long fileTime)
        {
            // Values of 0 or less show "-". Any other value is read as a Windows file time and
            // shown in local time with milliseconds.
            return fileTime > 0 ? DateTime.FromFileTime(fileTime).ToString("yyyy-MM-dd HH:mm:ss.fff") : "-";
        }
    }
}
