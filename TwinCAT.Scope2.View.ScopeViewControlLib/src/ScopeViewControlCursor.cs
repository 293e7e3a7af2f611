using System;
using System.Drawing;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

using TwinCAT.Scope2.Charting.ChartingBase;
using TwinCAT.Scope2.Communications;

namespace TwinCAT.Scope2.View.ScopeViewControlLib
{
    /// <summary>
    /// A cursor of a cursor module, drawn on every chart of the chart control.
    /// </summary>
    [Serializable]
    public class ScopeViewControlCursor : IScopeCursor
    {
        private static uint Counter = 0;

        private double[] cursorCollect;
        private int cursorCollectCount;
        private CursorModule parentCursorModule;
        private object tag;
        private bool unsavedChanges;

        List<Cursor> chartCursor = new List<Cursor>();

        internal ScopeViewControlCursor()
        {
            style = new CursorStyle();
            // Counter is static, so names are numbered across all instances: the first cursor
            // created is "C 01". Past 99 the D2 format just widens to three digits ("C 100").
            style.Name = String.Format("C {0:D2}", ++Counter);
            channelValues = new List<object>();
            axesValues = new List<double>();
            // The default sort priority is -1 until set from outside.
            sortPriority = -1;
        }

        internal ScopeViewControlCursor(IScopeCursor icur)
            : this()
        {
            // The style is copied rather than shared, so later edits to this cursor's style leave
            // the source cursor's style untouched.
            this.Style = new CursorStyle(icur.Style);
            this.sortPriority = icur.SortPriority;
        }

        internal ScopeViewControlCursor(CursorModule parent, CursorDirection orientation)
            : this()
        {
            // The orientation must be set before ParentCursorModule is assigned, because attaching
            // creates the chart cursors with Style.Orientation.
            style.Orientation = orientation;
            ParentCursorModule = parent;
        }

        // Just taking over chartcursor's values
        void chartCursor_PositionChanged(object sender, EventArgs e)
        {
            bool sync = false;

            try
            {
                if (sync == true) return; // avoid double event firings?
                sync = true;

                if (!(sender is Cursor)) return;

                Cursor cur = sender as Cursor;

                if (chartCursor.Contains(cur))
                {
                    //only sync if the cursor is attached to the cursor module, so only synchronize when the cursor module really uses these cursors
                    //synchronize time cursor's on all charts
                    foreach (Cursor chartcur in chartCursor)
                    {
                        // Positions are compared before assigning. When the other cursors'
                        // PositionChanged comes back into this handler, every position already
                        // matches and nothing is set again, which ends the chain.
                        if (chartcur != sender && chartcur.Position != cur.Position) //avoid circular firings and compare values
                            chartcur.Position = cur.Position;
                    }
                }

                // Raised for every incoming position change, including from a sender that is not
                // in chartCursor.
                if (PositionChanged != null)
                {
                    PositionChanged(this, EventArgs.Empty);
                }
                sync = false;
            }
            catch (Exception ex)
            {
                sync = false;
            }
        }

        void chartCursor_CursorValuesChanged(object sender, Charting.ChartingBase.CursorChangedEventArgs e)
        {
            try
            {
                if (e.CursorValues == null || e.CursorValues.Length == 0) return;

                if (e.Direction == CursorDirection.Vertical)
                {
                    // Only the first chart's cursor triggers time and channel evaluation, since
                    // all chart cursors are kept at the same position. This requires at least one
                    // chart cursor.
                    if (sender == chartCursor[0])
                    {
                        //make pickdata call only for the first cursor because all cursors will be at the same position

                        //Timing on the cursor bar
                        if (parentCursorModule.AbsTimeVisible | parentCursorModule.ChartTimeVisible | parentCursorModule.RecordTimeVisible | !parentCursorModule.ShowSelectedOnly)
                        {
                            // The cursor value is cast to long, which truncates any fraction, and
                            // is used as a tick count. For example, 15,000,000.7 becomes
                            // 15,000,000, which is 1.5 s.
                            long myValue = (long)e.CursorValues[0];
                            StatusTimes = new CursorTimes(
                                parentCursorModule.ParentChart.ChartOperating.PositionAbsolute + myValue,
                                parentCursorModule.ParentChart.ChartOperating.PositionOffset + myValue,
                                myValue,
                                parentCursorModule.DateTimeFormat,
                                parentCursorModule.RecordTimeFormat,
                                parentCursorModule.ChartTimeFormat);
                        }
                        // This relies on the ScopeViewControlStates ordering: any state at or above
                        // Running allows picking channel data.
                        if (parentCursorModule.ParentChart.ParentScope.State >= ScopeViewControlStates.RUNNING)
                        {
                            List<object> newChannelValues = new List<object>();
                            foreach (ScopeViewControlChannel chan in parentCursorModule.ParentChart.Channels)
                            {
                                if (!chan.Acquisition.Disabled)
                                {
                                    object channelValue = chan.PickData(chartCursor[0].Position);
                                    // A channel with no data at the position gets its default
                                    // value. This keeps one entry per enabled channel, in channel
                                    // order.
                                    if (channelValue == null) channelValue = chan.GetDefault();
                                    newChannelValues.Add(channelValue);
                                }
                            }
                            // An empty result is not published, so the previous ChannelValues are
                            // kept.
                            if (newChannelValues.Count > 0) ChannelValues = newChannelValues;
                        }
                    }
                }
                else //all other directions
                {
                    
                    int axesCount = parentCursorModule.ParentChart.Axes.Count;
                    // The buffer survives between calls until every chart cursor has reported, and
                    // it is then reset to null for the next round.
                    if (cursorCollect == null) //new axes values to collect
                    {
                        cursorCollect = new double[parentCursorModule.ParentChart.Style.StackedYAxes == true ? axesCount : axesCount * chartCursor.Count];
                        cursorCollect.Initialize();
                    }

                    //find out which cursor was changed
                    if (parentCursorModule.ParentChart.Style.StackedYAxes == true)
                    {
                        // With stacked Y axes, each chart cursor contributes one value, stored at
                        // its own chart index.
                        for (int i=0; i<chartCursor.Count;i++)
                            if (chartCursor[i] == sender)
                            {
                                cursorCollect[i] = e.CursorValues[0];
                                cursorCollectCount++;
                                // The counter counts reports, not distinct cursors. If one cursor
                                // reports twice, it advances twice.
                                if (cursorCollectCount == chartCursor.Count) //all cursors have been changed
                                {
                                    // A new list is built so the reference comparison in the
                                    // AxesValues setter sees a change and raises
                                    // AxesValuesChanged.
                                    AxesValues = new List<double>(cursorCollect);
                                    cursorCollectCount = 0;
                                    cursorCollect = null;
                                }
                                break;
                            }
                    }
                    else
                    {
                        // Without stacking, cursor i writes all of its axis values at offset
                        // i*axesCount. For example, with 2 axes, cursor 1 fills slots 2 and 3.
                        for (int i=0; i<chartCursor.Count;i++)
                            if (chartCursor[i] == sender)
                            {
                                for (int j=0; j<axesCount;j++)
                                   cursorCollect[i*axesCount+j] = e.CursorValues[j];
                                cursorCollectCount++;
                                if (cursorCollectCount >= chartCursor.Count) //all cursors have been changed
                                {
                                    AxesValues = new List<double>(cursorCollect);
                                    cursorCollectCount = 0;
                                    cursorCollect = null;
                                }
                                break;
                            }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        void ChartControl_ChartRemoved(object sender, ChartElementEventArgs e)
        {
            try
            {

                // Only Chart elements carry cursors, so other chart elements are ignored.
                if (!(e.ChartElement is Chart)) return;

                Chart chart = e.ChartElement as Chart;

                Cursor toRemove = null;
                if (chart.Cursors != null && chart.Cursors.Count > 0)
                {
                    foreach (Cursor cur in chart.Cursors)
                    {
                        if (chartCursor.Contains(cur))
                        {
                            toRemove = cur;
                            break;
                        }
                    }
                }
                if (toRemove != null)
                {
                    // The cursor is dropped from both lists and its handlers are detached, so the
                    // removed chart no longer drives this cursor.
                    this.chartCursor.Remove(toRemove);
                    chart.Cursors.Remove(toRemove);
                    toRemove.PositionChanged -= new EventHandler(chartCursor_PositionChanged);
                    toRemove.CursorValuesChanged -= new EventHandler<Charting.ChartingBase.CursorChangedEventArgs>(chartCursor_CursorValuesChanged);
                }
            }
            catch (Exception ex)
            {
            }
        }

        void ChartControl_ChartAdded(object sender, ChartElementEventArgs e)
        {
            try
            {

                if (!(e.ChartElement is Chart)) return;

                Chart chart = e.ChartElement as Chart;

                // A chart added later gets its own cursor with this cursor's orientation, color
                // and width.
                Cursor newCursor = new Cursor(this.style.Orientation);
                this.chartCursor.Add(newCursor);
                chart.Cursors.Add(newCursor);
                newCursor.PositionChanged += new EventHandler(chartCursor_PositionChanged);
                newCursor.CursorValuesChanged += new EventHandler<Charting.ChartingBase.CursorChangedEventArgs>(chartCursor_CursorValuesChanged);

                // After the Add above, chartCursor[0] always exists. The new cursor starts at the
                // shared position, which may fire the position sync.
                newCursor.Position = chartCursor[0].Position;
                newCursor.Color = style.Color;
                newCursor.LineWidth = (float)style.Width;
            }
            catch (Exception ex)
            {
            }
        }

        public event EventHandler PositionChanged;
  
		public void MoveCursor(int pixel)
		{
			if(chartCursor != null && chartCursor.Count > 0)
			{
				// Only the first chart cursor is moved. The others follow through
				// chartCursor_PositionChanged.
				chartCursor[0].Move(pixel);
			}
		}

        internal ReadOnlyCollection<Cursor> ChartCursor
        {
            get
            {
                // This is a read-only view over the live list, so it reflects later adds and
                // removes.
                return chartCursor.AsReadOnly();
            }
        }

        /// <summary>
        /// The cursormodule this cursor is attached to
        /// </summary>
        [XmlIgnore]
        public CursorModule ParentCursorModule
        {
            get
            {
                return parentCursorModule;
            }
            internal set
            {
                if (parentCursorModule != null)
                {
                    // This assumes the i-th entry of chartCursor belongs to the i-th chart of the
                    // chart control. It runs backwards from the end.
                    for (int i = chartCursor.Count - 1; i >= 0; i--)
                    {
                        parentCursorModule.ParentChart.ChartControl.Charts[i].Cursors.Remove((Cursor)chartCursor[i]);
                    }
                    // The list is emptied so that attaching to a module builds a fresh set of
                    // chart cursors.
                    chartCursor.Clear();
                    // The chart handlers are detached from the old module's chart control before
                    // the reference is replaced.
                    parentCursorModule.ParentChart.ChartControl.ChartAdded -= new EventHandler<ChartElementEventArgs>(this.ChartControl_ChartAdded);
                    parentCursorModule.ParentChart.ChartControl.ChartRemoved -= new EventHandler<ChartElementEventArgs>(this.ChartControl_ChartRemoved);
                }
                if (parentCursorModule != value)
                {
                    parentCursorModule = value;
                    // Only a different module triggers the change notification and the cursor
                    // re-creation.
                    OnParentCursorModuleChanged();
                }
            }
        }
        /// <summary>
        /// The ParentCursorModule has been changed
        /// </summary>
        internal event EventHandler ParentCursorModuleChanged;
        /// <summary>
        /// This method raises the ParentCursorModuleChanged event directly, or by overriding it in derived classes the event can be intercepted and additional functionality can be added
        /// </summary>
        protected internal virtual void OnParentCursorModuleChanged()
        {
            if (parentCursorModule != null)
            {
                //get access to the chart
                Cursor newCursor;
                // One cursor is created per existing chart. Charts added or removed later are
                // handled by the subscriptions below.
                foreach (Chart chart in parentCursorModule.ParentChart.ChartControl.Charts)
                {
                    newCursor = new Cursor(Style.Orientation);
                    chart.Cursors.Add(newCursor); //add graphics class of cursor to the surface
                    chartCursor.Add(newCursor); //save the graphics class
                    newCursor.PositionChanged += new EventHandler(chartCursor_PositionChanged);
                    newCursor.CursorValuesChanged += new EventHandler<Charting.ChartingBase.CursorChangedEventArgs>(chartCursor_CursorValuesChanged);
                }

                parentCursorModule.ParentChart.ChartControl.ChartAdded += new EventHandler<ChartElementEventArgs>(this.ChartControl_ChartAdded);
                parentCursorModule.ParentChart.ChartControl.ChartRemoved += new EventHandler<ChartElementEventArgs>(this.ChartControl_ChartRemoved);

                // This links the style back to this cursor once it is attached.
                Style.ParentCursor = this;
            }
            if (ParentCursorModuleChanged != null)
            {
                ParentCursorModuleChanged(this, EventArgs.Empty);
            }
        }

        private CursorStyle style;
        /// <summary>
        /// The attributes for the drawing
        /// </summary>
        public CursorStyle Style
        {
            get
            {
                return style;
            }
            set
            {
                if (style != value)
                {
                    style = value;
                    OnCursorStyleChanged();
                }
            }
        }
        /// <summary>
        /// One of the properties of the Style member object have been changed
        /// </summary>
        public event EventHandler CursorStyleChanged;
        /// <summary>
        /// This method raises the CursorStyleChanged event directly, or by overriding it in derived classes the event can be intercepted and additional functionality can be added
        /// </summary>
        protected internal virtual void OnCursorStyleChanged()
        {
            // Raised only when the Style reference is replaced, not when a member of the existing
            // style changes.
            if (CursorStyleChanged != null)
            {
                CursorStyleChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns the collection index of the cursor
        /// </summary>
        public int Index
        {
            get
            {
                if (parentCursorModule == null)
                    return -1;

                // Y cursors are looked up in YCursor. Every other orientation is looked up in
                // XCursor.
                if (style.Orientation == CursorDirection.Horizontal)
                {
                    for (int i = 0; i < parentCursorModule.YCursor.Count; i++)
                    {
                        if (parentCursorModule.YCursor[i] == this) return i;
                    }
                }
                else
                {
                    for (int i = 0; i < parentCursorModule.XCursor.Count; i++)
                    {
                        if (parentCursorModule.XCursor[i] == this) return i;
                    }
                }
                // -1 means no module is attached or the cursor is not in the matching list.
                return -1;
            }
        }

        /// <summary>
        /// Starts at zero positions with empty format strings until the first time cursor update.
        /// </summary>
        CursorTimes statusTimes = new CursorTimes(0, 0, 0, "", "", "");
        public CursorTimes StatusTimes
        {
            get { return statusTimes; }
            set 
            {
                // The comparison is by reference, so each new CursorTimes raises
                // StatusTimesChanged even if the values are equal.
                if (statusTimes != value)
                {
                    statusTimes = value;
                    OnStatusTimesChanged();
                }
            }
        }

        public event EventHandler StatusTimesChanged;
        /// <summary>
        /// This method raises the StatusTimesChanged event directly, or by overriding it in derived classes the event can be intercepted and additional functionality can be added
        /// </summary>
        protected internal virtual void OnStatusTimesChanged()
        {
            if (StatusTimesChanged != null)
            {
                StatusTimesChanged(this, EventArgs.Empty);
            }
        }

        List<Object> channelValues;
        /// <summary>
        /// Returns the last values taken from the channels
        /// </summary>
        public List<Object> ChannelValues
        {
            get
            {
                return channelValues;
            }
            set
            {
                // The comparison is by reference. Changing the current list in place raises
                // nothing.
                if (channelValues != value)
                {
                    channelValues = value;
                    OnChannelValuesChanged();
                }
            }
        }

        /// <summary>
        /// The collected channel values for this cursor have just changed
        /// </summary>
        public event EventHandler ChannelValuesChanged;
        /// <summary>
        /// This method raises the ChannelValuesChanged event directly, or by overriding it in derived classes the event can be intercepted and additional functionality can be added
        /// </summary>
        protected internal virtual void OnChannelValuesChanged()
        {
            if (ChannelValuesChanged != null)
            {
                ChannelValuesChanged(this, EventArgs.Empty);
            }
        }

        List<double> axesValues = new List<double>();
        /// <summary>
        /// Returns the last values taken from the axes
        /// </summary>
        public List<double> AxesValues
        {
            get
            {
                return axesValues;
            }
            set
            {
                if (axesValues != value)
                {
                    axesValues = value;
                    OnAxesValuesChanged();
                }
            }
        }

        /// <summary>
        /// The collected axes values for this cursor have just changed
        /// </summary>
        public event EventHandler AxesValuesChanged;
        /// <summary>
        /// This method raises the AxesValuesChanged event directly, or by overriding it in derived classes the event can be intercepted and additional functionality can be added
        /// </summary>
        protected internal virtual void OnAxesValuesChanged()
        {
            if (AxesValuesChanged != null)
            {
                AxesValuesChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Keeps an extendable object that can be used to store external values
        /// The Tag object will not be saved to nor loaded from a chart xml file
        /// </summary>
        [XmlIgnore]
        public object Tag
        {
            get
            {
                return tag;
            }
            set
            {
                if (this.tag != value)
                {
                    tag = value;
                    OnTagChanged();
                }
            }
        }

        /// <summary>
        /// Raised when the Tag property changes
        /// </summary>
        public event EventHandler TagChanged;
        /// <summary>
        /// This method raises the TagChanged event directly, or by overriding it in derived classes the event can be intercepted and additional functionality can be added
        /// </summary>
        protected internal virtual void OnTagChanged()
        {
            if (TagChanged != null)
            {
                TagChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Not to be handled by the control, this value can be changed from outside of the control for watch item maintaenance purpose
        /// </summary>
        [XmlIgnore]
        public bool UnsavedChanges
        {
            get
            {
                return unsavedChanges;
            }
            set
            {
                if (unsavedChanges != value)
                {
                    unsavedChanges = value;
                    OnUnsavedChangesChanged();
                }
            }
        }

        /// <summary>
        /// Raised when the UnsavedChanges property changes
        /// </summary>
        public event EventHandler UnsavedChangesChanged;
        /// <summary>
        /// This method raises the UnsavedChangesChanged event directly, or by overriding it in derived classes the event can be intercepted and additional functionality can be added
        /// </summary>
        protected internal virtual void OnUnsavedChangesChanged()
        {
            // Any change to the flag, including clearing it, marks the module as having unsaved
            // changes.
            if (parentCursorModule != null)
            {
                parentCursorModule.UnsavedChanges = true;
            }
            if (UnsavedChangesChanged != null)
            {
                UnsavedChangesChanged(this, EventArgs.Empty);
            }
        }

        private int sortPriority;
        /// <summary>
        /// Not to be handled by the control, this value can be changed from outside of the control
        /// </summary>
        public int SortPriority
        {
            get
            {
                return sortPriority;
            }
            set
            {
                // There is no change event and nothing in this class reads the value.
                sortPriority = value;
            }
        }
        #region IDisposable Members

        /// <summary>
        /// This method should release all unmnanaged Windows resources from this instance
        /// </summary>
        public void Dispose()
        {
        }
        #endregion
        #region IScopeCursor Members

        IScopeCursorStyle IScopeCursor.Style
        {
            get
            {
                return style;
            }
            set
            {
                // The incoming style is wrapped in a new CursorStyle, so the caller's object is
                // never stored directly.
                this.Style = new CursorStyle(value);
            }
        }

        #endregion
    }

    /// <summary>
    /// Holds one cursor position as absolute, record-relative and chart-relative tick counts, with
    /// their time values and formatted strings.
    /// </summary>
    public class CursorTimes
    {
        public long AbsolutePosition;
        public long RelativePosition;
        public long ChartPosition;

        public System.DateTime AbsolutePositionTime;
        public System.TimeSpan RelativePositionTime;
        public System.TimeSpan ChartPositionTime;

        public string AbsPosString;
        public string RelPosString;
        public string ChartPosString;

        internal CursorTimes(long abs, long rel, long chart, string DateTimeFormatString, string RecordtimeFormatString, string ChartTimeFormatString)
        {
            this.AbsolutePosition = abs;
            this.RelativePosition = rel;
            this.ChartPosition = chart;

            // The absolute position is read as a Windows file time: 100 ns ticks since 1601 UTC,
            // converted to local time. A value outside the file time range throws.
            this.AbsolutePositionTime = System.DateTime.FromFileTime(this.AbsolutePosition);
            // One tick is 100 ns. For example, 15,000,000 ticks is 1.5 s, giving Seconds 1 and
            // Milliseconds 500.
            this.RelativePositionTime = System.TimeSpan.FromTicks(this.RelativePosition);

            this.ChartPositionTime = System.TimeSpan.FromTicks(this.ChartPosition);
            // The format arguments are {0} short date, {1} hour, {2} minute, {3} second, {4}
            // millisecond, and {5}, which is always 0.
            this.AbsPosString = string.Format(DateTimeFormatString, AbsolutePositionTime.Date.ToShortDateString(), AbsolutePositionTime.Hour, AbsolutePositionTime.Minute, AbsolutePositionTime.Second, AbsolutePositionTime.Millisecond, 0);
            // The format arguments are {0}, which is always 0, {1} days, {2} hours, {3} minutes,
            // {4} seconds, {5} milliseconds, and {6} TotalMilliseconds % 1000. For example,
            // 1500.25 ms gives 500.25 for {6}.
            this.RelPosString = string.Format(RecordtimeFormatString, 0, RelativePositionTime.Days, RelativePositionTime.Hours, RelativePositionTime.Minutes, RelativePositionTime.Seconds, RelativePositionTime.Milliseconds, RelativePositionTime.TotalMilliseconds % 1000);
            // This uses the same argument layout as the record time, but based on the chart
            // position alone.
            this.ChartPosString = string.Format(ChartTimeFormatString, 0, ChartPositionTime.Days, ChartPositionTime.Hours, ChartPositionTime.Minutes, ChartPositionTime.Seconds, ChartPositionTime.Milliseconds, ChartPositionTime.TotalMilliseconds % 1000);
        }
    }
}
