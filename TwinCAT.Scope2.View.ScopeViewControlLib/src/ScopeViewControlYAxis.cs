using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using TwinCAT.Ads;
using TwinCAT.Scope2.Tools;
using TwinCAT.Scope2.Communications;
using TwinCAT.Scope2.Charting.ChartingBase;
using TwinCAT.Scope2.Charting.ChartControlLib_GDI;

namespace TwinCAT.Scope2.View.ScopeViewControlLib
{
	/// <summary>
	/// Represents an y-axis of the scope chart with its graphical representation and enabled/disabled channels.
	/// </summary>
	[Serializable]
	public class ScopeViewControlYAxis : IScopeYAxis, IScopeStyled, System.IDisposable
	{
		#region Members

		private static int Counter;
		private string name;
        private ScopeViewControlChart parentChart;
        private YAxisStyle style;
		private EventList<ScopeViewControlChannel> channels;
        private EventList<ScopeViewControlChannel> enabledChannels;
        private Axis chartAxis;
        private bool unsavedChanges = false;
        private object tag;
        internal Stack<float[]> YZoomStack;
        private bool disposed = false;

		#endregion Members
		#region Constructors

		/// <summary>
        /// The default Constructor
        /// </summary>
        internal ScopeViewControlYAxis()
        {
            //Init members
            if (this.channels == null)
            {
                this.channels = new EventList<ScopeViewControlChannel>();
                this.channels.ContentChanged += new EventHandler<EventList<ScopeViewControlChannel>.TCollection_Changed_EventArgs<ScopeViewControlChannel>>(channels_ContentChanged);
            }
            else this.channels.Clear();
            if (this.enabledChannels == null) this.enabledChannels = new EventList<ScopeViewControlChannel>();
            else this.enabledChannels.Clear();
            this.style = new YAxisStyle();
            // Counter is shared by all y-axes and never reset, so the first one is "Y-Axis (1)",
            // the next "Y-Axis (2)", and so on.
            this.name = string.Format("Y-Axis ({0})", ++Counter);
            this.YZoomStack = new Stack<float[]>();
            
            //Layoutstuff
            this.level = (int)LevelIndices.CHARTAXIS;
            this.sortPriority = -1;                         //-1 To guarantee Access of sortPriority later
        }

        /// <summary>
        /// Constructor with IScopeYAxis
        /// </summary>
        /// <param name="iaxis">IScopeYAxis to copy from</param>
        internal ScopeViewControlYAxis(IScopeYAxis iaxis)
            : this()
        {
            ((IScopeYAxis)this).Channels = iaxis.Channels;
            // Overwrites the generated name. With no parent yet, this raises only the events.
            this.Name = iaxis.Name;
            ((IScopeYAxis)this).Style = iaxis.Style;
            this.level = (int)LevelIndices.CHARTAXIS;
            this.SortPriority = iaxis.SortPriority;
        }

		/// <summary>
		/// Additional Constructor  with an parent element of type ScopeViewControlChart
		/// </summary>
        /// <param name="parent">The parent chart of type ScopeViewControlChart in which the Y-Axis should be member.</param>
		/// <remarks>Exists to avoid unnecessary recall of SetParent-Function</remarks>
		internal ScopeViewControlYAxis(ScopeViewControlChart parent) : this()
        {
            // Assigning the parent here creates and inserts the chart axis straight away.
            this.ParentChart = parent;
            this.level = (int)LevelIndices.CHARTAXIS;
        }

        #endregion Constructors
        #region Properties
        #region Public Properties

        /// <summary>
        /// Represents the name of the Y-Axis that is shown on the left side of the chart control.
        /// </summary>
		public string Name
		{
			get { return this.name; }
			set 
			{ 
				if (this.name != value)
				{
					this.name = value;
                    OnNameChanged();
				}
			}
		}
        /// <summary>
        /// Event fired when Name-property changed
        /// </summary>
        public event EventHandler NameChanged;
        /// <summary>
        /// Raises the NameChanged event.
        /// </summary>
        protected internal virtual void OnNameChanged()
        {
            //Mark configuration as changed
            if (this.parentChart != null)
            {
                // Outside a chart, renaming only raises the events. The flag and the title label
                // are updated only while the axis belongs to a chart.
                this.UnsavedChanges = true;
                //Title
                this.chartAxis.TitleLabel.Text = this.name;
            }
            if (this.NameChanged != null)
            {
                this.NameChanged(this, new EventArgs());
            }
            // Title mirrors Name, so layout listeners are told on every rename.
            if (this.TitleChanged != null)
            {
                this.TitleChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Represents the parent chart of type ScopeViewControlChart.
        /// </summary>
        [XmlIgnore()]
        public ScopeViewControlChart ParentChart
        {
            get { return this.parentChart; }
            internal set
            {
                if (this.parentChart != value)
                {
                    //Remove any existing axis element
                    if (this.chartAxis != null) this.chartAxis.Dispose();
                    //Store parent
                    this.parentChart = value;
                    //Call onparentChanged
                    OnParentChartChanged();
                }
            }
        }
        /// <summary>
        /// Event fired when ParentChart-property changed
        /// </summary>
        internal event EventHandler ParentChartChanged;
        /// <summary>
        /// Raises the ParentChartChanged event.
        /// </summary>
        protected internal virtual void OnParentChartChanged()
        {
            if (this.parentChart != null)
            {
                //Config property has changed
                this.UnsavedChanges = true;
                //Create chart axis
                int index = this.parentChart.ChartControl.Charts.Count - 1;         //The chart control always has on chart more than elements have been created, so we have to reduce to index
                this.chartAxis = new Axis(Orientation.Vertical);
                //Insert axis
                int chartIndex = (this.parentChart.Style.StackedYAxes == true) ?
                                    this.parentChart.Axes.IndexOf(this) :           //All axes on same chart
                                    index;                                              //Last chart
                // In stacked mode, an axis not yet in the parent's Axes list gets an IndexOf
                // result of -1. It then falls back to the last chart rather than indexing with -1.
                if (chartIndex < 0) chartIndex = index;
                // Without stacking, every axis lands on the last chart. Inserting at the axis's
                // list position keeps the chart's y-axis order the same as the Axes list. An axis
                // not in the list is appended instead.
                if (this.parentChart.Style.StackedYAxes == false && 
                    this.parentChart.Axes.IndexOf(this) >= 0)
                    this.parentChart.ChartControl.Charts[chartIndex].YAxes.Insert(this.parentChart.Axes.IndexOf(this), this.chartAxis);
                else
                    this.parentChart.ChartControl.Charts[chartIndex].YAxes.Add(this.chartAxis);
                //Give style knowledge of its new parent
                this.style.ParentAxis = this;
                //Remove X-Axis tick labels
                for (int i = 0; i < this.parentChart.ChartControl.Charts.Count-1; i++)
                {
                    // Only the last chart keeps its X-axis tick labels. Example: with 3 charts,
                    // charts 0 and 1 hide XAxes[0] and chart 2 shows it.
                    this.parentChart.ChartControl.Charts[i].XAxes[0].Visible = false;
                }
                //Pass styled reference to channels
                foreach (ScopeViewControlChannel item in channels)
                {
                    // Channels added before the axis had a parent are re-pointed here, so they see
                    // the axis once it is attached.
                    item.ParentAxis = this;
                }
            }
            else
            {
                //Remove parent association
                this.style.ParentAxis = null;
            }
            //Call event
            if (this.ParentChartChanged != null)
            {
                this.ParentChartChanged(this, new EventArgs());
            }
        }
        
        /// <summary>
        /// Represents the visual / graphical styling of the axis if its parent chart is currently visible.
        /// </summary>
        public YAxisStyle Style
        {
            get { return this.style; }
            set
            {
                if (this.style != value)
                {
                    this.style = value;
                    OnStyleChanged();
                }
            }
        }
        /// <summary>
        /// Event fired when Style-property changed
        /// </summary>
        public event EventHandler StyleChanged;
        /// <summary>
        /// Raises the StyleChanged event.
        /// </summary>
        protected internal virtual void OnStyleChanged()
        {
            //Call event
            if (this.StyleChanged != null)
            {
                this.StyleChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Represents the list of channels allocated to this Y-Axis.
        /// </summary>
        internal EventList<ScopeViewControlChannel> InternChannels
        {
            get { return this.channels; }
        }

        /// <summary>
        /// Represents the list of channels allocated to this Y-Axis.
        /// </summary>
        public ReadOnlyCollection<ScopeViewControlChannel> Channels
        {
            // Read-only view of the live list. Changes go through NewChannel, DeleteChannel or
            // RemoveChannel.
            get { return this.channels.AsReadOnly(); }
        }

        /// <summary>
        /// Represents the list of enabled channels.
        /// </summary>
        internal EventList<ScopeViewControlChannel> EnabledChannels
        {
            get { return this.enabledChannels; }
            set { this.enabledChannels = value; }
        }

        /// <summary>
        /// Represents the number of enabled channels.
        /// </summary>
        [XmlIgnore()]
        public int EnabledChannelCount
        {
            get { return this.enabledChannels.Count; }
        }

        /// <summary>
        /// Represents the chart axis that is allocated on parent chart.
        /// Else, the property is null.
        /// </summary>
        internal Axis ChartAxis
        {
            get { return this.chartAxis; }
        }
        
        /// <summary>
        /// Represents if configuration changes that have not been saved yet.
        /// </summary>
        [XmlIgnore()]
        public bool UnsavedChanges
        {
            get { return this.unsavedChanges; }
            set
            {
                if (this.unsavedChanges != value)
                {
                    this.unsavedChanges = value;
                    // Raised only when the value actually changes. Setting the same value again
                    // does not reach the parent chart or the channels.
                    OnUnsavedChangesChanged();
                }
            }
        }
        /// <summary>
        /// Event fired when UnsavedChanges-property changed
        /// </summary>
        public event EventHandler UnsavedChangesChanged;
        /// <summary>
        /// Raises the UnsavedChangesChanged event.
        /// </summary>
        protected internal virtual void OnUnsavedChangesChanged()
        {
            //Set if on parent chart it is allocated
            if (this.parentChart != null)
            {
                //Config property has changed
                if (this.unsavedChanges) this.parentChart.UnsavedChanges = true;
            }
            //Set channel changes
            foreach (ScopeViewControlChannel channel in this.channels)
            {
                // Both true and false are pushed to every channel. Saving the axis therefore also
                // clears its channels' flags.
                channel.UnsavedChanges = this.unsavedChanges;
            }
            //Call Event
            if (this.UnsavedChangesChanged != null)
            {
                this.UnsavedChangesChanged(this, new EventArgs());
            }
        }
        

        /// <summary>
        /// Optional property to store arbitrary data.
        /// </summary>
        [XmlIgnore()]
        public object Tag
        {
            get { return this.tag; }
            set
            {
                if (this.tag != value)
                {
                    this.tag = value;
                    OnTagChanged();
                }
            }
        }
        /// <summary>
        /// Event fired when Tag-property changed
        /// </summary>
        public event EventHandler TagChanged;
        /// <summary>
        /// Raises the TagChanged event.
        /// </summary>
        protected internal virtual void OnTagChanged()
        {
            //Call event
            if (this.TagChanged != null)
            {
                this.TagChanged(this, new EventArgs());
            }
        }

		#endregion
        #endregion
        #region Destructors

        /// <summary>
        /// Represents the state of the object disposing.
        /// </summary>
        public bool Disposed
        {
            get { return this.disposed; }
        }
        /// <summary>
        /// Disposes dependent properties.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // A second call does nothing. Dispose(false) from the finalizer skips the managed
            // cleanup but still marks the object disposed.
            if (this.disposed == false)
            {
                if (disposing)
                {
                    if (this.chartAxis != null)
                    {
                        this.chartAxis.Dispose();
                        this.chartAxis = null;
                    }
                    if (this.channels != null)
                    {
                        foreach (ScopeViewControlChannel item in this.channels)
                        {
                            // The axis owns its channels, so disposing it disposes every channel
                            // as well.
                            item.Dispose();
                        }
                        this.channels.Clear();
                    }
                    if (this.enabledChannels != null)
                    {
                        this.enabledChannels.Clear();
                        this.enabledChannels = null;
                    }
                }
            }
            this.disposed = true;
        }
        /// <summary>
        /// Destructor
        /// </summary>
        ~ScopeViewControlYAxis()
        {
            Dispose(false);
        }
        /// <summary>
        /// Disposes dependent properties.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);

        }

        #endregion Destructors
        #region Functions
        #region Channels

        /// <summary>
        /// Creates a new empty channel and adds it to the y-axis. This functions requires the chart to be in CONFIG state.
        /// </summary>
        public ScopeViewControlChannel NewChannel()
        {
            // The feature check runs before the state check. Both throw before any list is
            // changed, so a rejected call leaves the axis untouched.
            this.parentChart.ParentScope.ValidateFeature("Add new empty channel", 
                    Scope2ProductLevel.DEMO, Scope2ProductLevel.FULL, Scope2ProductLevel.VIEW,
                    Scope2ProductLevel.WRITER, Scope2ProductLevel.LTD);
            //Check state
            if (this.parentChart.ParentScope.State != ScopeViewControlStates.CONFIG)
                throw new ScopeStateException(this.parentChart.ParentScope.State, ScopeViewControlStates.CONFIG);
            //Create new channel
            ScopeViewControlChannel channel = new ScopeViewControlChannel(this);
            this.channels.Add(channel);
            // A new empty channel always counts as enabled, unlike the other overloads, which
            // check Acquisition.Disabled.
            this.enabledChannels.Add(channel);
            channel.ParentAxis = this;
            //Config property has changed
            this.UnsavedChanges = true;
            //Return channel
            return channel;
        }
        /// <summary>
        /// Creates a new channel through copying the properties of an IScopeChannel interface and adds it to the y-axis.
        /// This functions requires the chart to be in CONFIG state.
        /// </summary>
        public ScopeViewControlChannel NewChannel(IScopeChannel iChannel)
        {
            this.parentChart.ParentScope.ValidateFeature("Add new channel from interface",
                    Scope2ProductLevel.DEMO, Scope2ProductLevel.FULL, Scope2ProductLevel.VIEW,
                    Scope2ProductLevel.WRITER, Scope2ProductLevel.LTD);
            //Check state
            if (this.parentChart.ParentScope.State != ScopeViewControlStates.CONFIG)
                throw new ScopeStateException(this.parentChart.ParentScope.State, ScopeViewControlStates.CONFIG);
            //Create new channel
            ScopeViewControlChannel channel = new ScopeViewControlChannel(iChannel);
            channel.ParentAxis = this;
            this.channels.Add(channel);
            if (channel.Acquisition.Disabled == false) this.enabledChannels.Add(channel);
            //Config property has changed
            this.UnsavedChanges = true;
            //Return channel
            return channel;
        }
        /// <summary>
        /// Creates a new channel with the given parameters and adds it to the y-axis.
        /// This functions requires the chart to be in CONFIG state.
        /// </summary>
        public ScopeViewControlChannel NewChannel(string name, AmsNetId TargetNetId, int TargetPort, TcAdsSymbolInfo symbol)
        {
            this.parentChart.ParentScope.ValidateFeature("Add new channel with parameter",
                    Scope2ProductLevel.DEMO, Scope2ProductLevel.FULL, Scope2ProductLevel.VIEW,
                    Scope2ProductLevel.WRITER, Scope2ProductLevel.LTD);
            //Call intern function
            return NewChannelIntern(name, TargetNetId, TargetPort, symbol);
        }
        /// <summary>
        /// Creates the channel from the given parameters without feature validation.
        /// </summary>
        private ScopeViewControlChannel NewChannelIntern(string name, AmsNetId TargetNetId, int TargetPort, TcAdsSymbolInfo symbol)
        {
            //Check state
            if (this.parentChart.ParentScope.State != ScopeViewControlStates.CONFIG)
                throw new ScopeStateException(this.parentChart.ParentScope.State, ScopeViewControlStates.CONFIG);
            //Create new channel
            ScopeViewControlChannel channel = new ScopeViewControlChannel();
            channel.Name = name;
            channel.Acquisition.AmsNetId = TargetNetId;
            channel.Acquisition.TargetPort = TargetPort;
            channel.Acquisition.DataType = DataTypeConverter.AdsToScope2Datatype(symbol.Datatype);
            // symbol must not be null. Index group, offset and size are cast to uint. In the
            // default unchecked context a negative value wraps, so -1 becomes 4294967295.
            channel.Acquisition.IndexGroup = (uint)symbol.IndexGroup;
            channel.Acquisition.IndexOffset = (uint)symbol.IndexOffset;
            channel.Acquisition.IsSymbolBased = true;
            channel.Acquisition.SymbolComment = symbol.Comment;
            channel.Acquisition.SymbolName = symbol.Name;
            channel.Acquisition.VariableSize = (uint)symbol.Size;
            channel.ParentAxis = this;
            //Add channel to collection and enabledchannels
            this.channels.Add(channel);
            if (channel.Acquisition.Disabled == false) this.enabledChannels.Add(channel);
            //Config property has changed
            this.UnsavedChanges = true;
            //Return channel
            return channel;
        }
        /// <summary>
        /// Adds an existing channel that is moved to this y-axis.
        /// </summary>
        internal void NewChannel(ScopeViewControlChannel moveChannel)
        {
            //Add channel to collection and enabledchannels
            this.channels.Add(moveChannel);
            if (moveChannel.Acquisition.Disabled == false) this.enabledChannels.Add(moveChannel);
            moveChannel.ParentAxis = this;
            //Config property has changed
            this.UnsavedChanges = true;
        }
        
        /// <summary>
        /// Function to delete a channel explicitly. This functions requires the chart to be in CONFIG state.
        /// </summary>
        public void DeleteChannel(ScopeViewControlChannel delChannel)
        {
            //Check state
            if (this.parentChart.ParentScope.State != ScopeViewControlStates.CONFIG)
                throw new ScopeStateException(this.parentChart.ParentScope.State, ScopeViewControlStates.CONFIG);
            //Remove channel
            if (this.channels.Contains(delChannel)) this.channels.Remove(delChannel);
            // Deleting a channel that is not on this axis does not throw. Its parent axis is still
            // cleared and the axis is still marked as changed.
            if (this.enabledChannels.Contains(delChannel)) this.enabledChannels.Remove(delChannel);
            delChannel.ParentAxis = null;
            // Deleting also drops the channel's chart channel. RemoveChannel keeps it so the
            // channel can be added to another axis.
            delChannel.ChartChannel = null;

            //Config property has changed
            this.UnsavedChanges = true;
        }
        
        /// <summary>
        /// Function to remove a channel from Channel lists
        /// </summary>
        internal void RemoveChannel(ScopeViewControlChannel delChannel)
        {
            //Remove channel
            if (this.channels.Contains(delChannel)) this.channels.Remove(delChannel);
            if (this.enabledChannels.Contains(delChannel)) this.enabledChannels.Remove(delChannel);
            delChannel.ParentAxis = null;

            //Config property has changed
            this.UnsavedChanges = true;
        }

        #endregion Channels
        #region Y-Zoom

        internal bool YZoom(float ystart, float yend)
        {
            return false;
        }

        internal void UndoYChange()
        {
        }

        internal void PanY(float pany)
        {
        }

        internal void ClearYZoom()
        {
        }
        #endregion Y-Zoom
        #region Event-Handler
        #region channels

        private void channels_ContentChanged(object sender, EventList<ScopeViewControlChannel>.TCollection_Changed_EventArgs<ScopeViewControlChannel> e)
        {
            foreach (ScopeViewControlChannel item in e.Added)
            {
                // Every channel that enters the channel list is subscribed here. This is why
                // adding to channels is enough to keep enabledChannels in sync later.
                item.Acquisition.DisabledChanged += new EventHandler(channel_DisabledChanged);
            }
            foreach (ScopeViewControlChannel item in e.Removed)
            {
                // Removing a freshly created delegate works because delegates compare equal by
                // target and method. A removed channel therefore stops updating this axis's
                // enabled list.
                item.Acquisition.DisabledChanged -= new EventHandler(channel_DisabledChanged);
            }
        }
        #endregion channels
        #region common

        private void channel_DisabledChanged(object sender, EventArgs e)
        {
            // The sender must be an Acquisition, or the cast throws. An acquisition without a
            // parent channel is ignored.
            ScopeViewControlChannel channel = ((Acquisition)sender).ParentChannel;
            if (channel != null)
            {
                if (channel.Acquisition.Disabled == true)
                {
                    // The Contains guards make repeated or redundant notifications harmless. A
                    // channel is never listed twice in enabledChannels.
                    if (this.enabledChannels.Contains(channel)) this.enabledChannels.Remove(channel);
                }
                else
                {
                    if (!this.enabledChannels.Contains(channel)) this.enabledChannels.Add(channel);
                }
            }
        }

        #endregion common
        #endregion Event-Handler
        #endregion Functions
        #region Interface functions

        List<IScopeChannel> IScopeYAxis.Channels
        {
            get 
            {
                // A new list is built on every read, so changing the returned list never changes
                // the axis.
                List<IScopeChannel> ret = new List<IScopeChannel>();
                //Fill array
                foreach (IScopeChannel channel in this.channels)
                {
                    ret.Add(channel);
                }
                return ret;
            }
            set
            {
                //Init members
                if (this.channels == null)
                {
                    this.channels = new EventList<ScopeViewControlChannel>();
                    this.channels.ContentChanged += new EventHandler<EventList<ScopeViewControlChannel>.TCollection_Changed_EventArgs<ScopeViewControlChannel>>(channels_ContentChanged);
                }
                else this.channels.Clear();
                if (this.enabledChannels == null) this.enabledChannels = new EventList<ScopeViewControlChannel>();
                else this.enabledChannels.Clear();

                // Each interface channel is copied into a new ScopeViewControlChannel. The enabled
                // list is rebuilt from each copy's Disabled flag. A null value throws only after
                // both lists have been cleared.
                foreach (IScopeChannel channel in value)
                {
                    ScopeViewControlChannel viewChannel = new ScopeViewControlChannel(channel);
                    channels.Add(viewChannel);
                    if (!viewChannel.Acquisition.Disabled) enabledChannels.Add(viewChannel);
                }
            }
        }
        string IScopeYAxis.Name
        {
            get { return this.name; }
            set { this.Name = value; }
        }
        IScopeYAxisStyle IScopeYAxis.Style
        {
            get { return this.style; }
            // Stores a new YAxisStyle built from value rather than the given object itself.
            set { this.Style = new YAxisStyle(value); }
        }
        #endregion Interface functions
        #region ILayoutItem-Implementation

        /// <summary>
        /// Returns the name.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
        /// <summary>
        /// Get Style.
        /// </summary>
        [XmlIgnore()]
        public ILayoutEvents Settings
        {
            // Null if the style does not implement ILayoutEvents.
            get { return this.Style as ILayoutEvents; }
        }
        /// <summary>
        /// Equals Name property.
        /// </summary>
        [XmlIgnore()]
        public string Title
        {
            get { return this.Name; }
            set { this.Name = value; }
        }
        /// <summary>
        /// Excluded from binary serialization. Constructors do not run on deserialization, so the
        /// value is 0 afterwards.
        /// </summary>
        [NonSerialized()]
        private int level;
        /// <summary>
        /// Level index of the element. ScopeViewControlYAxis returns LevelIndex.CHARTAXIS.
        /// </summary>
        [XmlIgnore()]
        public int Level
        {
            get { return this.level; }
        }
        /// <summary>
        /// Occurs when the title property has been changed.
        /// </summary>
        public event EventHandler TitleChanged;
        #endregion ILayoutItem-Implementation
        #region IScopeSorted-Implementation

        [XmlIgnore()]
        private int sortPriority;
        public int SortPriority
        {
            get { return this.sortPriority; }
            set { this.sortPriority = value; }
        }
        #endregion
    }
}
