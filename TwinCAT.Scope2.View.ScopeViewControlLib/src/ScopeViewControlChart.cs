/*
 * Binds one scope chart's configuration (style, X axis, Y axes with their channels, cursors and
 * operating times) to a docked WinForms chart panel, and feeds that panel from a scope client
 * display group. Once ParentScope is set, OnParentScopeChanged builds the tabbed document and the
 * first drawing Chart, then wires every sub-object back to this chart. SetSendGroup, called at
 * that point or later while running, registers a display group, binds the enabled channels and
 * subscribes to its events. Each display frame is marshalled to the UI thread and merged into the
 * per-channel graphs by NewDisplayFrame. connectedChannels and enabledChannels mirror the axes'
 * channel lists through ContentChanged handlers, and UnsavedChanges flows upward to the parent
 * scope and downward to the axes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Xml.Serialization;
using TD.SandDock;
using TwinCAT.PlugInFramework;
using TwinCAT.Scope2.Charting.ChartingBase;
using TwinCAT.Scope2.Communications;
using TwinCAT.Scope2.ScopeClient;
using TwinCAT.Scope2.Tools;
using TwinCAT.Services;

namespace TwinCAT.Scope2.View.ScopeViewControlLib
{
    [Serializable]
    public class ScopeViewControlChart : IDisposable, IScopeChart, IScopeStyled
    {
        /// <summary>
        /// Passed to every Chart that NewChart creates.
        /// </summary>
        private ChartFactoryBase chartfactory;
        /// <summary>
        /// Created only in OnParentScopeChanged; ChartControl and most drawing methods dereference
        /// it, so they need a parent scope first.
        /// </summary>
        private ScopeViewChartPannel chartPanel;
        private ScopeViewControl parentScope;
        private CursorModule cursorModule;
        private DisplayGroup displayGroup;
        private string name;
        private ChartStyle style;
        private ScopeViewControlXAxis xAxis;
        /// <summary>
        /// Ordered Y axes; in stacked mode the position of an axis matches the position of its
        /// drawing Chart in ChartControl.Charts.
        /// </summary>
        private EventList<ScopeViewControlYAxis> axes;
        private ChartOperating operating;
        private scopeDisplayModes chartType;
        private Guid guid;
        private bool unsavedChanges;
        private object tag;
        private int level;
        private int sortPriorty;
        /// <summary>
        /// Dock tab that hosts chartPanel; stays null until a parent scope is assigned, so
        /// OnGUIDChanged checks it before use.
        /// </summary>
        private TabbedDocument tabbedDoc = null;
        /// <summary>
        /// Flat mirror of every channel on every axis, kept in step by InternAxes_ContentChanged
        /// and AxisChannels_ContentChanged.
        /// </summary>
        private EventList<ScopeViewControlChannel> connectedChannels = new EventList<ScopeViewControlChannel>();
        /// <summary>
        /// Flat mirror of the channels whose acquisition is not disabled, kept in step from each
        /// axis' EnabledChannels list.
        /// </summary>
        private EventList<ScopeViewControlChannel> enabledChannels = new EventList<ScopeViewControlChannel>();
        private bool disposed = false;
        /// <summary>
        /// Shared by all instances and incremented once per construction, so the first chart is
        /// named "Chart (1)", the second "Chart (2)", and so on.
        /// </summary>
        private static int Counter = 0;

        [XmlIgnore]
        public ScopeViewControl ParentScope
        {
            get
            {
                return this.parentScope;
            }
            // Only a different instance triggers the rebuild; assigning the same scope again does
            // nothing.
            internal set
            {
                if (!object.ReferenceEquals(this.parentScope, value))
                {
                    this.parentScope = value;
                    this.OnParentScopeChanged();
                }
            }
        }

        internal event EventHandler ParentScopeChanged;

        /// <summary>
        /// Expects parentScope to be non-null because it reads its SandDockManager and State. The
        /// first NewChart call creates the Chart used by the first Y axis. In stacked mode one more
        /// Chart is appended for each later axis before that axis receives its ParentChart, so
        /// three axes give three Charts. The display group is created only when the scope is
        /// already running. DisplayWidth is set last, after every sub-object points back to this
        /// chart.
        /// </summary>
        protected internal virtual void OnParentScopeChanged()
        {
            this.chartPanel = new ScopeViewChartPannel(this);
            // The tab takes the chart's GUID so Show, OnNameChanged and Dispose can later find it
            // again with FindControl.
            this.tabbedDoc = new TabbedDocument(this.parentScope.SandDockManager, this.chartPanel, this.name);
            this.tabbedDoc.Guid = this.guid;
            this.tabbedDoc.PersistState = true;
            // Closing is not offered on the tab; the tab is closed in Dispose instead.
            this.tabbedDoc.AllowClose = false;
            this.tabbedDoc.Open();
            this.NewChart(-1);
            this.ChartControl.TitleLabel.DrawStringFormat.Alignment = StringAlignment.Center;
            this.ChartControl.TitleLabel.Font = new Font(this.ChartControl.TitleLabel.Font.FontFamily, this.ChartControl.TitleLabel.Font.Size, FontStyle.Bold);
            this.operating.ParentChart = this;
            this.style.ParentChart = this;
            this.xAxis.ParentChart = this;
            for (int i = 0; i < this.Axes.Count; i++)
            {
                if (i > 0 && this.style.StackedYAxes)
                {
                    this.NewChart(-1);
                }
                this.Axes[i].ParentChart = this;
            }
            this.cursorModule.ParentChart = this;
            if (this.ParentScopeChanged != null)
            {
                this.ParentScopeChanged(this, EventArgs.Empty);
            }
            if (this.parentScope.State >= ScopeViewControlStates.RUNNING)
            {
                this.SetSendGroup();
            }
            this.operating.DisplayWidth = this.style.BaseTime;
        }

        public CursorModule CursorModule
        {
            get
            {
                return this.cursorModule;
            }
            set
            {
                if (!object.ReferenceEquals(this.cursorModule, value))
                {
                    this.cursorModule = value;
                    this.OnCursorModuleChanged();
                }
            }
        }

        public event EventHandler CursorModuleChanged;

        protected internal virtual void OnCursorModuleChanged()
        {
            if (this.CursorModuleChanged != null)
            {
                this.CursorModuleChanged(this, EventArgs.Empty);
            }
        }

        public IEnumerable<ScopeViewControlChannel> Channels
        {
            get
            {
                // Lazy iterator that walks the axes in list order and yields each axis' channels
                // in turn, so changing an axis while iterating affects what is yielded.
                foreach (ScopeViewControlYAxis axis in this.Axes)
                {
                    foreach (ScopeViewControlChannel channel in axis.Channels)
                    {
                        yield return channel;
                    }
                }
            }
        }

        [XmlIgnore]
        public int ChannelCount
        {
            // Sums the live per-axis counts on every call; nothing is cached.
            get
            {
                int num = 0;
                foreach (ScopeViewControlYAxis axis in this.axes)
                {
                    num += axis.Channels.Count;
                }
                return num;
            }
        }

        [XmlIgnore]
        public int EnabledChannelCount
        {
            get
            {
                int num = 0;
                foreach (ScopeViewControlYAxis axis in this.axes)
                {
                    num += axis.EnabledChannelCount;
                }
                return num;
            }
        }

        internal DisplayGroup DisplayGroup
        {
            get
            {
                return this.displayGroup;
            }
            set
            {
                if (!object.ReferenceEquals(this.displayGroup, value))
                {
                    this.displayGroup = value;
                    this.OnDisplayGroupChanged();
                }
            }
        }

        internal event EventHandler DisplayGroupChanged;

        /// <summary>
        /// Requires displayGroup to be non-null whenever a parent scope is set. The absolute
        /// position is the record start plus the group's relative offset: a start of 5000 and a
        /// position of 200 give 5200.
        /// </summary>
        protected internal virtual void OnDisplayGroupChanged()
        {
            if (this.parentScope != null)
            {
                this.operating.StartTime = this.displayGroup.RecordStartTime;
                this.operating.EndTime = this.displayGroup.EndTime;
                this.operating.PositionAbsolute = this.displayGroup.RecordStartTime + this.displayGroup.Position;
            }
            if (this.DisplayGroupChanged != null)
            {
                this.DisplayGroupChanged(this, EventArgs.Empty);
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                if (this.name != value)
                {
                    this.name = value;
                    this.OnNameChanged();
                }
            }
        }

        public event EventHandler NameChanged;

        /// <summary>
        /// The dock tab and the chart title are renamed only when a parent scope exists. Every
        /// rename marks the chart unsaved and raises both NameChanged and TitleChanged, because
        /// Title is an alias of Name.
        /// </summary>
        protected virtual void OnNameChanged()
        {
            if (this.parentScope != null)
            {
                DockControl control = this.parentScope.SandDockManager.FindControl(this.guid);
                if (control != null)
                {
                    control.Name = this.name;
                    // The tab caption takes the dock control's new Name, so the caption and the
                    // name stay the same.
                    control.TabText = control.Name;
                }
                if (this.ChartControl != null)
                {
                    this.ChartControl.TitleLabel.Text = this.name;
                }
            }
            this.UnsavedChanges = true;
            if (this.NameChanged != null)
            {
                this.NameChanged(this, EventArgs.Empty);
            }
            if (this.TitleChanged != null)
            {
                this.TitleChanged(this, EventArgs.Empty);
            }
        }

        [Browsable(true)]
        public ChartStyle Style
        {
            get
            {
                return this.style;
            }
            set
            {
                if (!object.ReferenceEquals(this.style, value))
                {
                    this.style = value;
                    this.OnStyleChanged();
                }
            }
        }

        public event EventHandler StyleChanged;

        protected internal virtual void OnStyleChanged()
        {
            if (this.StyleChanged != null)
            {
                this.StyleChanged(this, EventArgs.Empty);
            }
        }

        public ScopeViewControlXAxis XAxis
        {
            get
            {
                return this.xAxis;
            }
        }

        internal EventList<ScopeViewControlYAxis> InternAxes
        {
            get
            {
                return this.axes;
            }
        }

        /// <summary>
        /// Exposes a read-only wrapper; changes to the list go through NewAxis, DeleteAxis and
        /// RemoveAxis so that charts and channel mirrors are updated with it.
        /// </summary>
        public ReadOnlyCollection<ScopeViewControlYAxis> Axes
        {
            get
            {
                return this.axes.AsReadOnly();
            }
        }

        /// <summary>
        /// Added axes get subscriptions to both of their channel lists, and their current channels
        /// are copied into the mirrors, with only non-disabled ones going to enabledChannels.
        /// Removed axes are unsubscribed and their channels are dropped from both mirrors.
        /// Unsubscribing works because a new delegate for the same instance method compares equal
        /// to the subscribed one.
        /// </summary>
        private void InternAxes_ContentChanged(object sender, EventList<ScopeViewControlYAxis>.TCollection_Changed_EventArgs<ScopeViewControlYAxis> e)
        {
            foreach (ScopeViewControlYAxis axis in e.Added)
            {
                axis.InternChannels.ContentChanged += new EventHandler<EventList<ScopeViewControlChannel>.TCollection_Changed_EventArgs<ScopeViewControlChannel>>(this.AxisChannels_ContentChanged);
                axis.EnabledChannels.ContentChanged += new EventHandler<EventList<ScopeViewControlChannel>.TCollection_Changed_EventArgs<ScopeViewControlChannel>>(this.AxisEnabledChannels_ContentChanged);
                foreach (ScopeViewControlChannel item in axis.InternChannels)
                {
                    this.connectedChannels.Add(item);
                    if (!item.Acquisition.Disabled)
                    {
                        this.enabledChannels.Add(item);
                    }
                }
            }
            foreach (ScopeViewControlYAxis axis2 in e.Removed)
            {
                axis2.InternChannels.ContentChanged -= new EventHandler<EventList<ScopeViewControlChannel>.TCollection_Changed_EventArgs<ScopeViewControlChannel>>(this.AxisChannels_ContentChanged);
                axis2.EnabledChannels.ContentChanged -= new EventHandler<EventList<ScopeViewControlChannel>.TCollection_Changed_EventArgs<ScopeViewControlChannel>>(this.AxisEnabledChannels_ContentChanged);
                foreach (ScopeViewControlChannel item2 in axis2.InternChannels)
                {
                    this.connectedChannels.Remove(item2);
                    this.enabledChannels.Remove(item2);
                }
            }
        }

        /// <summary>
        /// Keeps connectedChannels in step when channels are added to or removed from one axis.
        /// </summary>
        private void AxisChannels_ContentChanged(object sender, EventList<ScopeViewControlChannel>.TCollection_Changed_EventArgs<ScopeViewControlChannel> e)
        {
            foreach (ScopeViewControlChannel channel in e.Added)
            {
                this.connectedChannels.Add(channel);
            }
            foreach (ScopeViewControlChannel channel2 in e.Removed)
            {
                this.connectedChannels.Remove(channel2);
            }
        }

        /// <summary>
        /// Keeps enabledChannels in step with one axis' EnabledChannels list.
        /// </summary>
        private void AxisEnabledChannels_ContentChanged(object sender, EventList<ScopeViewControlChannel>.TCollection_Changed_EventArgs<ScopeViewControlChannel> e)
        {
            foreach (ScopeViewControlChannel channel in e.Added)
            {
                this.enabledChannels.Add(channel);
            }
            foreach (ScopeViewControlChannel channel2 in e.Removed)
            {
                this.enabledChannels.Remove(channel2);
            }
        }

        internal EventList<ScopeViewControlChannel> ConnectedChannels
        {
            get
            {
                return this.connectedChannels;
            }
            set
            {
                this.connectedChannels = value;
            }
        }

        internal EventList<ScopeViewControlChannel> EnabledChannels
        {
            get
            {
                return this.enabledChannels;
            }
            set
            {
                this.enabledChannels = value;
            }
        }

        public ChartOperating ChartOperating
        {
            get
            {
                return this.operating;
            }
            set
            {
                if (!object.ReferenceEquals(this.operating, value))
                {
                    this.operating = value;
                    this.OnOperatingChanged();
                }
            }
        }

        public event EventHandler OperatingChanged;

        protected internal virtual void OnOperatingChanged()
        {
            if (this.OperatingChanged != null)
            {
                this.OperatingChanged(this, EventArgs.Empty);
            }
        }

        public scopeDisplayModes ChartType
        {
            get
            {
                return this.chartType;
            }
            set
            {
                if (this.chartType != value)
                {
                    this.chartType = value;
                    this.OnChartTypeChanged();
                }
            }
        }

        public event EventHandler ChartTypeChanged;

        protected internal virtual void OnChartTypeChanged()
        {
            if (this.ChartTypeChanged != null)
            {
                this.ChartTypeChanged(this, EventArgs.Empty);
            }
        }

        public Guid GUID
        {
            get
            {
                return this.guid;
            }
            set
            {
                if (this.guid != value)
                {
                    this.guid = value;
                    this.OnGUIDChanged();
                }
            }
        }

        public event EventHandler GUIDChanged;

        /// <summary>
        /// The tab's Guid is updated along with the field so that later FindControl lookups by GUID
        /// still succeed.
        /// </summary>
        protected internal virtual void OnGUIDChanged()
        {
            if (this.tabbedDoc != null)
            {
                this.tabbedDoc.Guid = this.guid;
            }
            if (this.GUIDChanged != null)
            {
                this.GUIDChanged(this, EventArgs.Empty);
            }
        }

        [XmlIgnore]
        public bool UnsavedChanges
        {
            get
            {
                return this.unsavedChanges;
            }
            set
            {
                if (this.unsavedChanges != value)
                {
                    this.unsavedChanges = value;
                    this.OnUnsavedChangesChanged();
                }
            }
        }

        public event EventHandler UnsavedChangesChanged;

        /// <summary>
        /// Only a true value is pushed up to the parent scope, so clearing the flag here never
        /// clears the scope's flag. Both true and false are copied down to every axis.
        /// </summary>
        protected internal virtual void OnUnsavedChangesChanged()
        {
            if (this.parentScope != null && this.unsavedChanges)
            {
                this.parentScope.UnsafedChanges = true;
            }
            foreach (ScopeViewControlYAxis axis in this.axes)
            {
                axis.UnsavedChanges = this.unsavedChanges;
            }
            if (this.UnsavedChangesChanged != null)
            {
                this.UnsavedChangesChanged(this, EventArgs.Empty);
            }
        }

        [XmlIgnore]
        public object Tag
        {
            get
            {
                return this.tag;
            }
            set
            {
                // Compares references, so an equal but distinct object still counts as a change.
                if (this.tag != value)
                {
                    this.tag = value;
                    this.OnTagChanged();
                }
            }
        }

        public event EventHandler TagChanged;

        protected internal virtual void OnTagChanged()
        {
            if (this.TagChanged != null)
            {
                this.TagChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The axes field has no initializer, so the list is created and subscribed here. The
        /// subscription is made before any axis is added, which lets the mirrors see every axis.
        /// Level is 2 and SortPriority is -1 until set otherwise.
        /// </summary>
        private ScopeViewControlChart()
        {
            if (this.axes == null)
            {
                this.axes = new EventList<ScopeViewControlYAxis>();
                this.InternAxes.ContentChanged += new EventHandler<EventList<ScopeViewControlYAxis>.TCollection_Changed_EventArgs<ScopeViewControlYAxis>>(this.InternAxes_ContentChanged);
            }
            else
            {
                this.axes.Clear();
            }
            if (this.cursorModule == null)
            {
                this.cursorModule = new CursorModule();
            }
            this.style = new ChartStyle();
            this.xAxis = new ScopeViewControlXAxis();
            this.operating = new ChartOperating();
            ScopeViewControlChart.Counter++;
            this.name = string.Format("Chart ({0})", ScopeViewControlChart.Counter);
            this.chartType = scopeDisplayModes.chartFreeRecording;
            this.guid = Guid.NewGuid();
            this.level = 2;
            this.sortPriorty = -1;
        }

        /// <summary>
        /// Assigning ParentScope last runs OnParentScopeChanged, which needs chartfactory to be set
        /// already for NewChart.
        /// </summary>
        internal ScopeViewControlChart(ScopeViewControl parent, ChartFactoryBase chartBuilder) : this()
        {
            this.chartfactory = chartBuilder;
            this.ParentScope = parent;
            this.level = 2;
        }

        /// <summary>
        /// Builds a detached chart from an interface description without a parent scope, so no
        /// panel is created. Name goes through the property, which marks the chart unsaved when the
        /// incoming name differs from the generated one. The YAxes setter rebuilds the axis list,
        /// and that list reports the new axes to InternAxes_ContentChanged.
        /// </summary>
        internal ScopeViewControlChart(ChartFactoryBase chartBuilder, IScopeChart ichart) : this()
        {
            this.chartfactory = chartBuilder;
            this.ChartType = ichart.ChartType;
            ((IScopeChart)this).CursorModule = ichart.CursorModule;
            this.Name = ichart.Name;
            this.GUID = ichart.GUID;
            ((IScopeChart)this).Operating = ichart.Operating;
            ((IScopeChart)this).Style = ichart.Style;
            ((IScopeChart)this).XAxis = ichart.XAxis;
            ((IScopeChart)this).YAxes = ichart.YAxes;
            this.level = 2;
            this.sortPriorty = ichart.SortPriority;
        }

        internal ScopeViewChartPannel ChartPanel
        {
            get
            {
                return this.chartPanel;
            }
        }

        internal ChartControl ChartControl
        {
            get
            {
                // Throws a NullReferenceException while chartPanel is still null, which is the
                // case before a parent scope is assigned.
                return this.chartPanel.ChartControl;
            }
        }

        /// <summary>
        /// Requests a group for the chart type and looks it up by the returned number; the
        /// DisplayGroup setter then copies the group's times into operating. The group's width is
        /// given in the first Chart's canvas pixels, so the panel must exist and be laid out. Only
        /// channels whose acquisition is not disabled are bound. RenewDisplay runs after the
        /// binding so the first request covers all bound channels.
        /// </summary>
        internal void SetSendGroup()
        {
            int num = this.parentScope.ScopeClient.AddGroup(this.chartType);
            this.DisplayGroup = this.parentScope.ScopeClient.GetGroup(num);
            this.displayGroup.SetDisplayWidth(this.operating.DisplayWidth, (uint)this.ChartControl.Charts[0].Canvas.Width);
            this.displayGroup.DisplayEvent += new EventHandler<DisplayFrameEventArgs>(this.displayGroup_DisplayEvent);
            this.displayGroup.LiveEvent += new EventHandler<DisplayLiveEventArgs>(this.displayGroup_LiveEvent);
            this.displayGroup.UnexpectedStopEvent += new EventHandler(this.displayGroup_UnexpectedStopEvent);
            foreach (ScopeViewControlChannel channel in this.Channels)
            {
                if (!channel.Acquisition.Disabled)
                {
                    this.displayGroup.BindChannel(channel.ScopeClientChannel);
                }
            }
            this.operating.RenewDisplay();
        }

        internal void ResumChartLayout()
        {
            this.ChartControl.ResumeLayout();
        }

        /// <summary>
        /// In stacked mode, the X axes of all existing Charts are hidden and only the last Chart's
        /// X axis is shown again, so only the bottom Chart carries a time scale. The new horizontal
        /// axis starts with the range 0 to the current DisplayWidth. A negative index appends; any
        /// other index inserts at that position.
        /// </summary>
        internal Chart NewChart(int index)
        {
            if (this.Style.StackedYAxes)
            {
                using (IEnumerator<Chart> enumerator = this.ChartControl.Charts.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        enumerator.Current.XAxes[0].Visible = false;
                    }
                }
            }
            Chart item = new Chart(this.ChartControl, this.chartfactory);
            Axis axis = new Axis(Orientation.Horizontal);
            item.XAxes.Add(axis);
            this.xAxis.Style.InitNewAxis(axis, new ValueRange(0.0, (double)this.ChartOperating.DisplayWidth));
            if (index >= 0)
            {
                this.ChartControl.Charts.Insert(index, item);
            }
            else
            {
                this.ChartControl.Charts.Add(item);
            }
            this.ChartControl.Charts[this.ChartControl.Charts.Count - 1].XAxes[0].Visible = true;
            return item;
        }

        public ScopeViewControlYAxis NewAxis()
        {
            // The first axis reuses the Chart created in OnParentScopeChanged; in stacked mode
            // every later axis gets its own Chart, appended at the end.
            if (this.style.StackedYAxes && this.axes.Count > 0)
            {
                this.NewChart(-1);
            }
            ScopeViewControlYAxis item = new ScopeViewControlYAxis(this);
            this.axes.Add(item);
            this.UnsavedChanges = true;
            return item;
        }

        public ScopeViewControlYAxis NewAxis(IScopeYAxis iaxis)
        {
            if (this.style.StackedYAxes && this.axes.Count > 0)
            {
                this.NewChart(-1);
            }
            // Builds the axis from an interface description and sets the unsaved field directly
            // rather than through the property.
            ScopeViewControlYAxis item = new ScopeViewControlYAxis(iaxis);
            this.axes.Add(item);
            item.ParentChart = this;
            this.unsavedChanges = true;
            return item;
        }

        /// <summary>
        /// Used to move an existing axis and its channels into this chart. The same index is used
        /// for the new stacked Chart and for the axis, so the two positions stay aligned; -1
        /// appends both. Channels are re-added through NewChannel after ParentChart is set.
        /// </summary>
        internal void NewAxis(ScopeViewControlYAxis moveAxis, IEnumerable<ScopeViewControlChannel> moveChannels, int index)
        {
            if (this.style.StackedYAxes && this.axes.Count > 0)
            {
                this.NewChart(index);
            }
            if (index >= 0)
            {
                this.axes.Insert(index, moveAxis);
            }
            else
            {
                this.axes.Add(moveAxis);
            }
            moveAxis.ParentChart = this;
            foreach (ScopeViewControlChannel channel in moveChannels)
            {
                moveAxis.NewChannel(channel);
            }
            this.UnsavedChanges = true;
        }

        /// <summary>
        /// Outside the CONFIG state, only an axis without channels may be removed; otherwise a
        /// ScopeStateException with the current and required states is thrown. In stacked mode the
        /// Chart holding the axis is removed, as long as more than one remains, and the X axis of
        /// the new last Chart is shown again in case the bottom one was removed. Returns false when
        /// the axis was not in the list.
        /// </summary>
        public bool DeleteAxis(ScopeViewControlYAxis axis)
        {
            if (this.parentScope.State != ScopeViewControlStates.CONFIG && axis.Channels.Count > 0)
            {
                throw new ScopeStateException(this.parentScope.State, ScopeViewControlStates.CONFIG);
            }
            bool result = this.axes.Remove(axis);
            if (this.style.StackedYAxes && this.ChartControl.Charts.Count > 1)
            {
                this.ChartControl.Charts.Remove(axis.ChartAxis.ParentChart);
                this.ChartControl.Charts[this.ChartControl.Charts.Count - 1].XAxes[0].Visible = true;
            }
            this.ChartControl.Charts[0].YAxes.Remove(axis.ChartAxis);
            axis.ParentChart = null;
            this.UnsavedChanges = true;
            this.ChartControl.Refresh();
            return result;
        }

        /// <summary>
        /// Same removal steps as DeleteAxis, but without the state check and without a result.
        /// </summary>
        internal void RemoveAxis(ScopeViewControlYAxis axis)
        {
            this.axes.Remove(axis);
            if (this.style.StackedYAxes && this.ChartControl.Charts.Count > 1)
            {
                this.ChartControl.Charts.Remove(axis.ChartAxis.ParentChart);
                this.ChartControl.Charts[this.ChartControl.Charts.Count - 1].XAxes[0].Visible = true;
            }
            this.ChartControl.Charts[0].YAxes.Remove(axis.ChartAxis);
            axis.ParentChart = null;
            this.UnsavedChanges = true;
            this.ChartControl.Refresh();
        }

        /// <summary>
        /// Clears the values from every channel graph, then reapplies the style's base time as the
        /// display width. When the width already equals the base time, PerformDisplayWidth is
        /// called instead of assigning the same value again. Each Y axis is rescaled afterwards.
        /// </summary>
        internal void Rescale()
        {
            foreach (ScopeViewControlChannel channel in this.Channels)
            {
                channel.ChartChannel.ClearValues();
            }
            if (this.operating.DisplayWidth == this.style.BaseTime)
            {
                this.operating.PerformDisplayWidth();
            }
            else
            {
                this.operating.DisplayWidth = this.style.BaseTime;
            }
            foreach (ScopeViewControlYAxis axis in this.axes)
            {
                axis.Style.Rescale();
            }
        }

        /// <summary>
        /// Rounds the recorded span up to a multiple of a step chosen by its size, caps it at the
        /// scope's record time and makes the result the display width. Y axes are rescaled even
        /// when there is no parent scope.
        /// </summary>
        internal void ZoomOutMax()
        {
            if (this.parentScope != null)
            {
                long num = this.operating.EndTime - this.operating.StartTime;
                long num2 = 1L;
                if (num < 600000000L)
                {
                    num2 = 10000000L;
                }
                else if (num < 6000000000L)
                {
                    num2 = 100000000L;
                }
                else if (num < 36000000000L)
                {
                    num2 = 600000000L;
                }
                else if (num < 360000000000L)
                {
                    num2 = 6000000000L;
                }
                else if (num < 8640000000000L)
                {
                    num2 = 36000000000L;
                }
                else
                {
                    num2 = 864000000000L;
                }
                // Ceiling division: a span of 255000000 with a step of 10000000 gives 25 remainder
                // 5000000, so 26 steps and a width of 260000000. A span of 250000000 stays at
                // 250000000.
                long num3 = num / num2;
                if ((num % num2) > 0L)
                {
                    num3 += 1L;
                }
                num = num3 * num2;
                if (num > this.parentScope.Operating.RecordTime)
                {
                    num = this.parentScope.Operating.RecordTime;
                }
                this.operating.DisplayWidth = num;
            }
            foreach (ScopeViewControlYAxis axis in this.axes)
            {
                axis.Style.Rescale();
            }
        }

        /// <summary>
        /// Display frames arrive from the display group's thread. BeginInvoke queues
        /// NewDisplayFrame on the scope's UI thread without blocking the sender.
        /// </summary>
        private void displayGroup_DisplayEvent(object sender, DisplayFrameEventArgs e)
        {
            try
            {
                DisplayFrame method = new DisplayFrame(this.NewDisplayFrame);
                if (this.parentScope.InvokeRequired)
                {
                    this.parentScope.BeginInvoke(method, new object[] { e });
                }
                else
                {
                    method(e);
                }
            }
            finally
            {
            }
        }

        /// <summary>
        /// Uses Invoke, so the caller waits until the Live flag is set on the panel's UI thread.
        /// </summary>
        private void displayGroup_LiveEvent(object sender, DisplayLiveEventArgs e)
        {
            try
            {
                if (this.chartPanel.InvokeRequired)
                {
                    this.chartPanel.Invoke(new MethodInvoker(delegate
                    {
                        this.operating.Live = e.Live;
                    }));
                }
                else
                {
                    this.operating.Live = e.Live;
                }
            }
            finally
            {
            }
        }

        /// <summary>
        /// Runs on the UI thread. Nothing is drawn while the scope is in CONFIG.
        /// </summary>
        private void NewDisplayFrame(DisplayFrameEventArgs e)
        {
            try
            {
                if (this.ParentScope.Operating.State == ScopeViewControlStates.CONFIG)
                {
                    return;
                }
                // When not live, or when only the times change, the frame's times replace the
                // operating times, so the view follows the frame.
                if (!this.operating.Live || e.RefreshTimeOnly)
                {
                    this.operating.StartTime = e.StartRecordTime;
                    this.operating.EndTime = e.EndTime;
                    this.operating.PositionAbsolute = e.DisplayStartTime;
                }
                if (!e.RefreshTimeOnly)
                {
                    if (e.ClearDisplay)
                    {
                        using (IEnumerator<ScopeViewControlYAxis> enumerator = this.axes.GetEnumerator())
                        {
                            while (enumerator.MoveNext())
                            {
                                foreach (ScopeViewControlChannel channel in enumerator.Current.Channels)
                                {
                                    channel.ChartChannel.ClearValues();
                                }
                            }
                        }
                    }
                    this.operating.SetChartsScreen(e.StartRecordTime, e.EndTime, e.DisplayStartTime);
                    foreach (DisplayFrameEventArgs.ChannelFrame frame in e.ChannelFrames)
                    {
                        if (frame.Values.Count > 0)
                        {
                            // The display-group channel's Tag holds the owning
                            // ScopeViewControlChannel.
                            ScopeViewControlChannel tag = frame.Channel.Tag as ScopeViewControlChannel;
                            // A forward frame appends newer data. If its first time is at or
                            // before the window start, all existing points are dropped. Otherwise,
                            // points before the window start and after the frame's first time are
                            // trimmed before appending. With the window start at 1000, stored
                            // points from 800 to 1200 and new points from 1150 to 1300, the 1000
                            // to 1150 part is kept and the new points follow it.
                            if (e.Forward)
                            {
                                if (!e.ClearDisplay)
                                {
                                    if (frame.Times[0] <= e.DisplayStartTime)
                                    {
                                        tag.ChartChannel.RemoveBeginRange(tag.ChartChannel.Count);
                                    }
                                    else
                                    {
                                        tag.ChartChannel.RemoveBeginSmallerX(e.DisplayStartTime);
                                        tag.ChartChannel.RemoveEndGreaterX(frame.Times[0]);
                                    }
                                }
                                tag.AddValues(frame.Times, frame.Values);
                            }
                            else
                            {
                                // A backward frame prepends older data: points past the window end
                                // (start plus DisplayWidth) and points before the frame's last
                                // time are trimmed, then the frame is inserted at the front.
                                if (!e.ClearDisplay)
                                {
                                    tag.ChartChannel.RemoveEndGreaterX(e.DisplayStartTime + this.operating.DisplayWidth);
                                    tag.ChartChannel.RemoveBeginSmallerX(frame.Times[frame.Times.Count - 1]);
                                }
                                tag.InsertValues(frame.Times, frame.Values);
                            }
                        }
                    }
                    // Invalidate is called only when the scope reports SupportWpfRefresh.
                    if (this.parentScope.Operating.SupportWpfRefresh)
                    {
                        this.ChartControl.Invalidate();
                    }
                }
            }
            catch (Exception exception)
            {
                ScopeControlModule.ScopeControlTrace.TraceError("Error in ScopeViewControlChart.NewDisplayFrame): ", exception);
            }
            // Reached after a traced error as well, but not after the early return for CONFIG,
            // because that return leaves the method from inside the try.
            this.ChartControl.ForceDetermin();
        }

        /// <summary>
        /// Tells the user on the panel's UI thread that the server stopped the chart. The caption
        /// is the product name, the scope title and this chart's title, joined by dots. Any failure
        /// while showing the message is traced instead of rethrown.
        /// </summary>
        private void displayGroup_UnexpectedStopEvent(object sender, EventArgs e)
        {
            try
            {
                if (this.chartPanel.InvokeRequired)
                {
                    this.chartPanel.Invoke(new MethodInvoker(delegate
                    {
                        CheckedMessageBox.ShowForm(this.ChartControl.ParentForm, string.Format("{0}.{1}.{2}", SingletonPlugIn<ApplicationInfoService>.Instance.ProductName, this.parentScope.Title, this.Title), "Chart was stopped! The server was not able to send the displayframes fast enough.", MessageBoxIcon.Exclamation);
                    }));
                }
                else
                {
                    CheckedMessageBox.ShowForm(this.ChartControl.ParentForm, string.Format("{0}.{1}.{2}", SingletonPlugIn<ApplicationInfoService>.Instance.ProductName, this.parentScope.Title, this.Title), "Chart was stopped! The server was not able to send the displayframes fast enough.", MessageBoxIcon.Exclamation);
                }
            }
            catch (Exception exception)
            {
                ScopeControlModule.ScopeControlTrace.TraceError("Error in ScopeViewControlChart.UnexpectedStopEvent): ", exception);
            }
        }

        /// <summary>
        /// Reopens the dock tab found by GUID; a missing tab does nothing and exceptions go to the
        /// parent scope's error handler.
        /// </summary>
        public void Show()
        {
            try
            {
                DockControl control = this.parentScope.SandDockManager.FindControl(this.GUID);
                if (control != null)
                {
                    control.Open();
                }
            }
            catch (Exception exception)
            {
                this.Errorhandler(exception);
            }
        }

        /// <summary>
        /// RescaleOnClear is switched on only around each ClearValues call, so only this clear
        /// rescales the graphs. Every Y axis of every Chart is then rescaled, and ForceDetermin
        /// runs once at the end.
        /// </summary>
        internal void ClearDisplay()
        {
            using (IEnumerator<Chart> enumerator = this.ChartControl.Charts.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    Chart current = enumerator.Current;
                    using (IEnumerator<IGraph> enumerator2 = current.Graphs.GetEnumerator())
                    {
                        while (enumerator2.MoveNext())
                        {
                            IGraph item = enumerator2.Current;
                            item.RescaleOnClear = true;
                            item.ClearValues();
                            item.RescaleOnClear = false;
                        }
                    }
                    using (IEnumerator<Axis> enumerator3 = current.YAxes.GetEnumerator())
                    {
                        while (enumerator3.MoveNext())
                        {
                            enumerator3.Current.ReScale();
                        }
                    }
                }
            }
            this.ChartControl.ForceDetermin();
        }

        /// <summary>
        /// Returns false instead of throwing when the panel cannot create a Graphics. On success
        /// the caller owns the returned Graphics and must dispose it.
        /// </summary>
        public bool CreateGraphicsDevice(ref Graphics graphics)
        {
            try
            {
                graphics = this.ChartPanel.CreateGraphics();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Renders the whole panel into a new 24-bit RGB bitmap that the caller owns. A zero-width
        /// or zero-height panel makes the Bitmap constructor throw ArgumentException.
        /// </summary>
        public Bitmap GetBitmapOfChart()
        {
            Bitmap bitmap = new Bitmap(this.ChartPanel.Width, this.ChartPanel.Height, PixelFormat.Format24bppRgb);
            this.ChartPanel.DrawToBitmap(bitmap, new Rectangle(0, 0, this.ChartPanel.Width, this.ChartPanel.Height));
            return bitmap;
        }

        private void Errorhandler(Exception err)
        {
            this.parentScope.Errorhandler(err);
        }

        public bool Disposed
        {
            get
            {
                return this.disposed;
            }
        }

        /// <summary>
        /// Managed cleanup runs only for an explicit Dispose: it closes and disposes the dock tab,
        /// then the panel, the X axis and each Y axis, and empties both channel mirrors. A
        /// finalizer call only sets the flag. Either way, later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (this.parentScope != null)
                    {
                        DockControl control = this.parentScope.SandDockManager.FindControl(this.guid);
                        if (control != null)
                        {
                            control.Close();
                            control.Dispose();
                        }
                    }
                    if (this.chartPanel != null)
                    {
                        this.chartPanel.Dispose();
                    }
                    if (this.xAxis != null)
                    {
                        this.xAxis.Dispose();
                    }
                    if (this.axes != null)
                    {
                        using (IEnumerator<ScopeViewControlYAxis> enumerator = this.axes.GetEnumerator())
                        {
                            while (enumerator.MoveNext())
                            {
                                enumerator.Current.Dispose();
                            }
                        }
                    }
                    if (this.enabledChannels != null)
                    {
                        this.enabledChannels.Clear();
                        this.enabledChannels = null;
                    }
                    if (this.connectedChannels != null)
                    {
                        this.connectedChannels.Clear();
                        this.connectedChannels = null;
                    }
                }
            }
            this.disposed = true;
        }

        ~ScopeViewControlChart()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// The finalizer is suppressed because the managed resources are already released here.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public override string ToString()
        {
            return this.Name;
        }

        scopeDisplayModes IScopeChart.ChartType
        {
            get
            {
                return this.chartType;
            }
            set
            {
                this.ChartType = value;
            }
        }

        /// <summary>
        /// The setter wraps the incoming module in a new CursorModule and assigns the field
        /// directly, so CursorModuleChanged is not raised.
        /// </summary>
        IScopeCursorModule IScopeChart.CursorModule
        {
            get
            {
                return this.cursorModule;
            }
            set
            {
                this.cursorModule = new CursorModule(value);
            }
        }

        string IScopeChart.Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.Name = value;
            }
        }

        IScopeChartOperating IScopeChart.Operating
        {
            get
            {
                return this.operating;
            }
            // Assigns the field directly, so OperatingChanged is not raised.
            set
            {
                this.operating = new ChartOperating(value);
            }
        }

        IScopeChartStyle IScopeChart.Style
        {
            get
            {
                return this.style;
            }
            // Goes through the Style property, so StyleChanged is raised when the instance
            // differs.
            set
            {
                this.Style = new ChartStyle(value);
            }
        }

        IScopeXAxis IScopeChart.XAxis
        {
            get
            {
                return this.xAxis;
            }
            // Replaces the X axis directly, without an event and without setting its ParentChart.
            set
            {
                this.xAxis = new ScopeViewControlXAxis(value);
            }
        }

        /// <summary>
        /// The getter builds a new list on every call, so adding to it does not change the chart.
        /// </summary>
        List<IScopeYAxis> IScopeChart.YAxes
        {
            get
            {
                List<IScopeYAxis> list = new List<IScopeYAxis>();
                foreach (IScopeYAxis axis in this.axes)
                {
                    list.Add(axis);
                }
                return list;
            }
            // Rebuilds the axis list from descriptions, creating and subscribing the list if
            // needed or clearing the existing one. Each new axis is added to axes, whose change
            // handler adds its channels to the mirrors.
            set
            {
                if (this.axes == null)
                {
                    this.axes = new EventList<ScopeViewControlYAxis>();
                    this.InternAxes.ContentChanged += new EventHandler<EventList<ScopeViewControlYAxis>.TCollection_Changed_EventArgs<ScopeViewControlYAxis>>(this.InternAxes_ContentChanged);
                }
                else
                {
                    this.axes.Clear();
                }
                foreach (IScopeYAxis axis in value)
                {
                    ScopeViewControlYAxis item = new ScopeViewControlYAxis(axis);
                    this.axes.Add(item);
                }
            }
        }

        [XmlIgnore]
        public ILayoutEvents Settings
        {
            // Exposes the chart style as its layout events source.
            get
            {
                return this.Style;
            }
        }

        [XmlIgnore]
        public string Title
        {
            get
            {
                return this.Name;
            }
            set
            {
                this.Name = value;
            }
        }

        [XmlIgnore]
        public int Level
        {
            get
            {
                return this.level;
            }
        }

        public event EventHandler TitleChanged;

        /// <summary>
        /// Plain value with no change event; -1 unless set, or taken from an IScopeChart in the
        /// copying constructor.
        /// </summary>
        public int SortPriority
        {
            get
            {
                return this.sortPriorty;
            }
            set
            {
                this.sortPriorty = value;
            }
        }

        /// <summary>
        /// Delegate type used to marshal NewDisplayFrame to the UI thread with BeginInvoke.
        /// </summary>
        private delegate void DisplayFrame(DisplayFrameEventArgs e);
    }
}
