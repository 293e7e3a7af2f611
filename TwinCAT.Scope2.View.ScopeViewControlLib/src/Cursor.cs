using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;


using TwinCAT.Scope2.Tools;
using TwinCAT.Scope2.Charting.ChartingBase;

using WFControl = System.Windows.Forms.Control;

namespace TwinCAT.Scope2.View.ScopeViewControlLib
{
	#region EventArgs
	/// <summary>
	/// Encapsulates the parameters for CursorChanged events.
	/// </summary>
	public class CursorChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Encapsulates the parameters for CursorChanged events.
		/// </summary>
		/// <param name="cIdx">Array of indices of the cursors from which the value has changed.</param>		
		internal CursorChangedEventArgs(Int32[] cIdx)
		{
			cusorIdx = cIdx;
		}

		/// <summary>
		/// Array of indices of the cursors from which the value has changed.
		/// </summary>
		public Int32[] cusorIdx;
	}

	/// <summary>
	/// Contains the parameters for the CursorAdded and CursorRemoved event.
	/// </summary>
	public class CursorEventArgs : EventArgs
	{
		/// <summary>
		/// Contains the parameters for the CursorAdded and CursorRemoved event.
		/// </summary>
		/// <param name="cursor">The ScopeViewControlCursor that as been added or removed.</param>		
		internal CursorEventArgs(ScopeViewControlCursor cursor)
		{
			RemovedCursor = cursor;
			// Horizontal is captured from the style at construction time. Later orientation
			// changes are not reflected in these args.
			Horizontal = cursor.Style.Orientation == CursorDirection.Horizontal;
		}

		/// <summary>
		/// The ScopeViewControlCursor that as been added or removed.
		/// </summary>
		public ScopeViewControlCursor RemovedCursor;
		/// <summary>
		/// Type of the Cursor.
		/// <para>This is <b>true</b> if the cursor is horizontal.</para>
		/// <para>This is <b>false</b> if the cursor is vertical.</para>
		/// </summary>
		public Boolean Horizontal;
	}
	#endregion

	[Serializable]
	public class CursorModule : IDisposable, Communications.IScopeCursorModule
	{
		public CursorModule()
		{
			cursors = new List<ScopeViewControlCursor>();
		}

		public CursorModule(Communications.IScopeCursorModule icm)
			: this()
		{
			// Copies the display flags from the interface instance. Their setters fire change
			// events only when a value differs from the default false.
			this.AbsTimeVisible = icm.AbsTimeVisible;
			this.ChartTimeVisible = icm.ChartTimeVisible;
			((Communications.IScopeCursorModule)this).Cursors = icm.Cursors;
			this.DeltaValues = icm.DeltaValues;
			this.RecordTimeVisible = icm.RecordTimeVisible;
			this.ShowSelectedOnly = icm.ShowSelectedOnly;
		}

		internal CursorModule(ScopeViewControlChart parent)
			: this()
		{
			ParentChart = parent;
		}

		#region Events

		#region CursorRemoved

		/// <summary>
		/// Occurs if the value of a cursor has changed.
		/// </summary>
		public event EventHandler<CursorChangedEventArgs> CursorChangedEvent;
		/// <summary>
		/// Occurs if the content of a channel of a EnabledChannels collection has changed.
		/// </summary>
		public event EventHandler<EventArgs> ChannelContentChanged;
		/// <summary>
		/// Occurs if a cursor has been removed.
		/// </summary>
		public event EventHandler<CursorEventArgs> CursorRemovedEvent;
		/// <summary>
		/// Occurs if a cursor has been added.
		/// </summary>
		public event EventHandler<CursorEventArgs> CursorAddedEvent;
		#endregion

		private void Operating_DisplayWidthChanged(object sender, EventArgs e)
		{
			// Any exception here, such as a missing ChartOperating, leaves the previous
			// ChartTimeFormat in place.
			try
			{
				// Choose a chart time format for the visible width. If DisplayWidth is in 100 ns
				// ticks, the thresholds are 1 s (10,000,000), 1 min (600,000,000), 1 h
				// (36,000,000,000) and 1 day (864,000,000,000). The last two products exceed
				// Int32, so the long suffix on them is required; without it the constant
				// expression would not compile as an int.
				if (parentChart.ChartOperating.DisplayWidth<10000000)
					ChartTimeFormat= "{6:000.000}ms";
				else if (parentChart.ChartOperating.DisplayWidth<10*1000000*60)
					ChartTimeFormat= "{4:D2}:{6:000.00}s";
				else if (parentChart.ChartOperating.DisplayWidth<600*1000000L*60)
					ChartTimeFormat="{3:D2}:{4:D2}:{5:D3}m";
				else if (parentChart.ChartOperating.DisplayWidth<10*1000000L*60*60*24)
					ChartTimeFormat="{2:D2}:{3:D2}:{4:D2}h";
				else ChartTimeFormat="{1:G3}:{2:D2}:{3:D2}d";
			}
			catch (Exception) { }
		}

		private void Operating_EndTimeChanged(object sender, EventArgs e)
		{
			try
			{
				// A long is used because the span between start and end can exceed the Int32
				// range.
				long delta;
				delta = parentChart.ChartOperating.EndTime - parentChart.ChartOperating.StartTime;
				// Choose the record time format from the recorded span EndTime - StartTime, using
				// the same tick thresholds as the chart format: under 1 min, under 1 h, under 1
				// day, otherwise days. There is no millisecond-only tier here, so a short record
				// still shows seconds.
				if (delta < (10 * 1000000 * 60))
					RecordTimeFormat = "{4:D2}:{6:000.000}s";
				else if (delta < (600 * 1000000L * 60))
					RecordTimeFormat = "{3:D2}:{4:D2}:{6:000.0}m";
				else if (delta < (10 * 1000000L * 60 * 60 * 24))
					RecordTimeFormat = "{2:D2}:{3:D2}:{4:D2}h";
				else RecordTimeFormat = "{1:G3}:{2:D2}:{3:D2}d";
			}

			catch (Exception) { }
		}

		private void EnabledChannels_ContentChanged(object sender, EventList<ScopeViewControlChannel>.TCollection_Changed_EventArgs<ScopeViewControlChannel> e)
		{
			if (ChannelContentChanged!=null)
				ChannelContentChanged(sender, EventArgs.Empty);
		}

		private void InternAxes_ContentChanged(object sender, EventList<ScopeViewControlYAxis>.TCollection_Changed_EventArgs<ScopeViewControlYAxis> e)
		{
			if (ChannelContentChanged != null)
				ChannelContentChanged(sender, EventArgs.Empty);
		}

		#endregion

		#region ParentChart
		[XmlIgnore]
		public ScopeViewControlChart ParentChart
		{
			get { return parentChart; }
			internal set
			{
				// Reassigning the same chart does nothing, so handlers are not subscribed twice by
				// a repeated set.
				if (parentChart != value)
				{
					parentChart = value;
					OnParentChartChanged();
				}
			}
		}

		private ScopeViewControlChart parentChart;

		internal event EventHandler ParentChartChanged;

		/// <summary>
		/// Raises the ParentChartChanged event.
		/// </summary>
		protected internal virtual void OnParentChartChanged()
		{
			
			if (parentChart != null)
			{
				// Cursors restored before a parent existed get their back-reference and their
				// position handler here, once the chart is known.
				foreach (ScopeViewControlCursor item in cursors)
				{
					item.ParentCursorModule = this;
					item.PositionChanged += new EventHandler(newCursor_PositionChanged);
				}
				// Each handler is called once right after it is subscribed, so both formats match
				// the current chart before the first change event arrives.
				parentChart.ChartOperating.DisplayWidthChanged += new EventHandler(Operating_DisplayWidthChanged);
				Operating_DisplayWidthChanged(null, EventArgs.Empty);
				parentChart.ChartOperating.EndTimeChanged += new EventHandler(Operating_EndTimeChanged);
				Operating_EndTimeChanged(null, EventArgs.Empty);
				parentChart.EnabledChannels.ContentChanged += new EventHandler<EventList<ScopeViewControlChannel>.TCollection_Changed_EventArgs<ScopeViewControlChannel>>(EnabledChannels_ContentChanged);
				parentChart.InternAxes.ContentChanged += new EventHandler<EventList<ScopeViewControlYAxis>.TCollection_Changed_EventArgs<ScopeViewControlYAxis>>(InternAxes_ContentChanged);
			}


			if (ParentChartChanged != null)
			{
				ParentChartChanged(this, EventArgs.Empty);
			}
		}
		#endregion

		#region Cursors

		/// <summary>
		/// Gets the cursors.
		/// </summary>
		public List<ScopeViewControlCursor> Cursors
		{
			get
			{
				return cursors;
			}
			internal set { cursors = value; }
		}
		private List<ScopeViewControlCursor> cursors;

		List<ScopeViewControlCursor> xCursor = new List<ScopeViewControlCursor>();
		List<ScopeViewControlCursor> yCursor = new List<ScopeViewControlCursor>();

		/// <summary>
		/// TRUE if the out of view cursors hould not be shown in the chart, FALSE otherwise.
		/// <para>
		/// Cursors that are set to be shown in the selection can still be invisible because they are out
		/// of the rectangle of the x and y axes.
		/// </para>
		/// </summary>
		public Boolean ShowSelectedOnly
		{
			get
			{
				return showSelectedOnly;
			}
			set
			{
				// The event fires only on an actual change. The other flag properties below follow
				// the same rule.
				if (showSelectedOnly != value)
				{
					showSelectedOnly = value;
					OnShowSelectedOnlyChanged();
				}
			}
		}
		private Boolean showSelectedOnly;
		/// <summary>
		/// Raised whenever the ShowSelectedOnly property has changed.
		/// </summary>
		public event EventHandler ShowSelectedOnlyChanged;

		/// <summary>
		/// Raises the ShowSelectedOnlyChanged event.
		/// </summary>
		protected internal virtual void OnShowSelectedOnlyChanged()
		{
			if (ShowSelectedOnlyChanged != null)
			{
				ShowSelectedOnlyChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Should Cursor Time be displayed as wall time
		/// </summary>
		public Boolean AbsTimeVisible
		{
			get
			{
				return absTimeVisible;
			}
			set
			{
				if (absTimeVisible != value)
				{
					absTimeVisible = value;
					OnAbsTimeVisibleChanged();
				}
			}
		}
		private Boolean absTimeVisible;
		/// <summary>
		/// Raised whenever the AbsTimeVisible property has changed.
		/// </summary>
		public event EventHandler AbsTimeVisibleChanged;

		/// <summary>
		/// Raises the AbsTimeVisibleChanged event.
		/// </summary>
		protected internal virtual void OnAbsTimeVisibleChanged()
		{
			if (AbsTimeVisibleChanged != null)
			{
				AbsTimeVisibleChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Should Cursor Time be displayed as time since trace was recorded
		/// </summary>
		public Boolean RecordTimeVisible
		{
			get
			{
				return recordTimeVisible;
			}
			set
			{
				if (recordTimeVisible != value)
				{
					recordTimeVisible = value;
					OnRecordTimeVisibleChanged();
				}
			}
		}
		private Boolean recordTimeVisible;
		/// <summary>
		/// Raised whenever the RecordTimeVisible property has changed.
		/// </summary>
		public event EventHandler RecordTimeVisibleChanged;

		/// <summary>
		/// Raises the RecordTimeVisibleChanged event.
		/// </summary>
		protected internal virtual void OnRecordTimeVisibleChanged()
		{
			if (RecordTimeVisibleChanged != null)
			{
				RecordTimeVisibleChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Should Chart Time be displayed
		/// </summary>
		public Boolean ChartTimeVisible
		{
			get
			{
				return chartTimeVisible;
			}
			set
			{
				if (chartTimeVisible != value)
				{
					chartTimeVisible = value;
					OnChartTimeVisibleChanged();
				}
			}
		}
		private Boolean chartTimeVisible;
		/// <summary>
		/// Raised whenever the ChartTimeVisible property has changed.
		/// </summary>
		public event EventHandler ChartTimeVisibleChanged;

		/// <summary>
		/// Raises the ChartTimeVisibleChanged event.
		/// </summary>
		protected internal virtual void OnChartTimeVisibleChanged()
		{
			if (ChartTimeVisibleChanged != null)
			{
				ChartTimeVisibleChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// If TRUE all values will shown as deltas instead of absolute values, default false.
		/// </summary>
		public Boolean DeltaValues
		{
			get
			{
				return deltaValues;
			}
			set
			{
				if (deltaValues != value)
				{
					deltaValues = value;
					OnDeltaValuesChanged();
				}
			}
		}
		private Boolean deltaValues;
		/// <summary>
		/// Raised whenever the DeltaValues property has changed.
		/// </summary>
		public event EventHandler DeltaValuesChanged;

		/// <summary>
		/// Raises the DeltaValuesChanged event.
		/// </summary>
		protected internal virtual void OnDeltaValuesChanged()
		{
			if (DeltaValuesChanged != null)
			{
				DeltaValuesChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// If TRUE all values will shown as hexvalues (for integer values only).
		/// </summary>
		public Boolean HexValues
		{
			get
			{
				return hexValues;
			}
			set
			{
				if (hexValues != value)
				{
					hexValues = value;
					OnHexValuesChanged();
				}
			}
		}
		private Boolean hexValues;
		/// <summary>
		/// Raised whenever the HexValues property has changed.
		/// </summary>
		public event EventHandler HexValuesChanged;

		/// <summary>
		/// Raises the HexValuesChanged event.
		/// </summary>
		protected internal virtual void OnHexValuesChanged()
		{
			if (HexValuesChanged != null)
			{
				HexValuesChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets a reader-Array of all x-Cursors
		/// </summary>
		public ReadOnlyCollection<ScopeViewControlCursor> XCursor
		{
			get
			{
				// AsReadOnly wraps the live list, so the view shows later additions and removals
				// but cannot modify them.
				return this.xCursor.AsReadOnly();
			}
		}

		/// <summary>
		/// Gets a reader-Array of all y-Cursors
		/// </summary>
		public ReadOnlyCollection<ScopeViewControlCursor> YCursor
		{
			get { return this.yCursor.AsReadOnly(); }
		}
		#endregion

		#region TimeDisplay
		/// <summary>
		/// Defines the DecimalPlaces, TimeUnits, and the order of displaying the Chart Time Parameters
		/// Default-Format: "{4:D2}:{6:000.00}s" for days:hours:minutes:seconds.milliseconds
		/// </summary>
		public String ChartTimeFormat
		{
			get { return chartTimeFormat; }
			set
			{
				if (chartTimeFormat != value)
				{
					chartTimeFormat = value;
					OnChartTimeFormatChanged();
				}
			}
		}
		/// <summary>
		/// Used until a parent chart is set and Operating_DisplayWidthChanged replaces it.
		/// </summary>
		private String chartTimeFormat = "{4:D2}:{6:000.00}s";
		/// <summary>
		/// Raised whenever the ChartTimeFormat property has changed.
		/// </summary>
		public event EventHandler ChartTimeFormatChanged;

		/// <summary>
		/// Raises the ChartTimeFormatChanged event.
		/// </summary>
		protected internal virtual void OnChartTimeFormatChanged()
		{
			if (ChartTimeFormatChanged != null)
			{
				ChartTimeFormatChanged(this, EventArgs.Empty);
			}
		}


		/// <summary>
		/// Defines the DecimalPlaces, TimeUnits, and the order of displaying the Record and Absolute Time Parameters
		/// Default-Format: "{1:G3}d : {2:D2}h : {3:D2}m : {4:D2}s : {5:D2}ms" for days:hours:minutes:seconds.milliseconds
		/// </summary>
		[XmlIgnore]
		public String RecordTimeFormat
		{
			get { return recordTimeFormat; }
			set
			{
				if (recordTimeFormat != value)
				{
					recordTimeFormat = value;
					OnRecordTimeFormatChanged();
				}
			}
		}
		/// <summary>
		/// Used until a parent chart is set and Operating_EndTimeChanged replaces it. XmlIgnore
		/// keeps it out of saved charts because it is recomputed from the record length.
		/// </summary>
		private String recordTimeFormat = "{1:G3}d : {2:D2}h : {3:D2}m : {4:D2}s : {5:D2}ms";
		/// <summary>
		/// Raised whenever the RecordTimeFormat property has changed.
		/// </summary>
		public event EventHandler RecordTimeFormatChanged;

		/// <summary>
		/// Raises the RecordTimeFormatChanged event.
		/// </summary>
		protected internal virtual void OnRecordTimeFormatChanged()
		{
			if (RecordTimeFormatChanged != null)
			{
				RecordTimeFormatChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Defines the TimeUnits, and the order of displaying the Date Time Parameters
		/// Default: "{1:D2}:{2:D2}:{3:D2}:{4:D2}.{5:D3} {0}"
		/// </summary>
		public String DateTimeFormat
		{
			get { return dateTimeFormat; }
			set
			{
				if (dateTimeFormat != value)
				{
					dateTimeFormat = value;
					OnDateTimeFormatChanged();
				}
			}
		}
		private String dateTimeFormat = "{1:D2}:{2:D2}:{3:D2}:{4:D2}.{5:D3} {0}";
		/// <summary>
		/// Raised whenever the DateTimeFormat property has changed.
		/// </summary>
		public event EventHandler DateTimeFormatChanged;

		/// <summary>
		/// Raises the DateTimeFormatChanged event.
		/// </summary>
		protected internal virtual void OnDateTimeFormatChanged()
		{
			if (DateTimeFormatChanged != null)
			{
				DateTimeFormatChanged(this, EventArgs.Empty);
			}
		}
		#endregion

		#region State

		/// <summary>
		/// Gets or Sets if there are unsaved changes.
		/// </summary>
		[XmlIgnore]
		public Boolean UnsavedChanges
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
		private Boolean unsavedChanges;

		/// <summary>
		/// Raised whenever the UnsavedChanges property has changed.
		/// </summary>
		public event EventHandler UnsavedChangesChanged;

		/// <summary>
		/// Raises the UnsavedChangesChanged event.
		/// </summary>
		protected internal virtual void OnUnsavedChangesChanged()
		{
			// Only a true value is pushed to the parent chart. Clearing this flag never clears the
			// chart's flag, while the cursors receive both true and false.
			if (parentChart != null)
			{
				if (unsavedChanges) parentChart.UnsavedChanges = true;
			}

			// Only xCursor and yCursor are walked. A cursor that is in neither list keeps its own
			// flag.
			foreach (ScopeViewControlCursor v in this.xCursor)
				v.UnsavedChanges = this.unsavedChanges;
			foreach (ScopeViewControlCursor v in this.yCursor)
				v.UnsavedChanges = this.unsavedChanges;

			if (UnsavedChangesChanged != null)
			{
				UnsavedChangesChanged(this, EventArgs.Empty);
			}
		}

		#endregion


		#region Methods/Handler

		/// <summary>
		/// Creates a new Cursor for chart
		/// </summary>
		/// <param name="horizontal">If this is <b>TRUE</b>, new Cursor is horizontal else new Cursor is vertical.</param>
		public ScopeViewControlCursor NewCursor(Boolean horizontal)
		{
			try
			{
				ScopeViewControlCursor cursor = new ScopeViewControlCursor();
				cursor.Style.Orientation = horizontal ? CursorDirection.Horizontal : CursorDirection.Vertical;
				// A horizontal cursor marks a y value, so it goes into yCursor, and a vertical one
				// goes into xCursor. Every cursor is kept in cursors and in exactly one of these
				// two lists by orientation, and DeleteCursor relies on that.
				if (horizontal)
					yCursor.Add(cursor);
				else
					xCursor.Add(cursor);
				cursor.ParentCursorModule = this;
				cursors.Add(cursor);

				// CursorAddedEvent fires before PositionChanged is hooked, so a handler that moves
				// the new cursor does not raise CursorChangedEvent.
				if (CursorAddedEvent != null)
				{
					CursorAddedEvent(this, new CursorEventArgs(cursor));
				}
				cursor.PositionChanged += new EventHandler(newCursor_PositionChanged);
				// Adding a cursor marks the module, and through it the parent chart, as having
				// unsaved changes.
				UnsavedChanges = true;
				return cursor;
			}
			catch (Exception err)
			{
				// Errors go to Errorhandler, and null is returned when that handler does not
				// throw.
				Errorhandler(err);
				return null;
			}

		}

		/// <summary>
		/// Creates a new ScopeCursor from a IScopeCursor.
		/// </summary>
		/// <param name="cursor">Basic IScopeCursor.</param>
		/// <remarks>
		/// This method is used at deserializing of a saved chart
		/// </remarks>
		public ScopeViewControlCursor NewCursor(Communications.IScopeCursor cursor)
		{
			try
			{
				// Orientation comes from the copied IScopeCursor, so the target list follows the
				// stored style.
				ScopeViewControlCursor scursor = new ScopeViewControlCursor(cursor);
				if (scursor.Style.Orientation == CursorDirection.Horizontal)
					yCursor.Add(scursor);
				else
					xCursor.Add(scursor);
				scursor.ParentCursorModule = this;
				cursors.Add(scursor);

				if (CursorAddedEvent != null)
				{
					CursorAddedEvent(this, new CursorEventArgs(scursor));
				}
				scursor.PositionChanged += new EventHandler(newCursor_PositionChanged);
				UnsavedChanges = true;
				return scursor;
			}
			catch (Exception err)
			{
				Errorhandler(err);
				return null;
			}
		}

		/// <summary>
		/// Deletes a Cursor from the chart.
		/// </summary>
		/// <param name="cursor">Reference to the Cursor.</param>
		public Boolean DeleteCursor(ScopeViewControlCursor cursor)
		{
			try
			{
				// The list lookup is by reference, so a cursor that was never added here returns
				// false.
				Boolean wasRemoved = cursors.Remove(cursor);
				if (wasRemoved)
				{
					if (cursor.Style.Orientation == CursorDirection.Horizontal)
						yCursor.Remove(cursor);
					else
						xCursor.Remove(cursor);
					cursor.ParentCursorModule = null;
				}
				// CursorRemovedEvent is raised even when the cursor was not in cursors and
				// wasRemoved is false.
				if (CursorRemovedEvent != null)
				{
					CursorRemovedEvent(this, new CursorEventArgs(cursor));
				}
				cursor.PositionChanged -= new EventHandler(newCursor_PositionChanged);
				return wasRemoved;
			}
			catch (Exception err) { Errorhandler(err); return false; }
		}

		/// <summary>
		/// Delete the last created horizontal Cursor
		/// </summary>
		/// <returns>The deleted cursor or null</returns>
		public ScopeViewControlCursor DeleteXCursor()
		{
			try
			{
				// xCursor holds vertical cursors, so this removes the most recently added vertical
				// one.
				if (xCursor.Count < 1) return null;
				// The last list entry is the newest cursor, because NewCursor always appends.
				ScopeViewControlCursor cursor = xCursor[xCursor.Count - 1];
				if (DeleteCursor(cursor))
					return cursor;
				return null;
			}
			catch (Exception err) { Errorhandler(err); return null; }
		}

		/// <summary>
		/// Delete the last created vertical Cursor
		/// </summary>
		/// <returns>The deleted cursor or null</returns>
		public ScopeViewControlCursor DeleteYCursor()
		{
			try
			{
				// yCursor holds horizontal cursors, so this removes the most recently added
				// horizontal one.
				if (yCursor.Count < 1) return null;
				ScopeViewControlCursor cursor = yCursor[yCursor.Count - 1];
				if (DeleteCursor(cursor))
					return cursor;
				return null;
			}
			catch (Exception err) { Errorhandler(err); return null; }
		}

		private void newCursor_PositionChanged(object sender, EventArgs e)
		{
			if (sender is ScopeViewControlCursor)
			{
				if (CursorChangedEvent != null)
				{
					ScopeViewControlCursor cursor = (ScopeViewControlCursor)sender;
					// idx is -1 when the sender is not in cursors. Listeners receive a one-element
					// array in every case.
					Int32 idx = cursors.FindIndex(intern => intern == cursor);
					CursorChangedEvent(this,
						new CursorChangedEventArgs(new Int32[] { idx }));
				}
			}
		}

		/// <summary>
		/// Without a parent chart there is no central handler, so the exception propagates to the
		/// caller of NewCursor or DeleteCursor.
		/// </summary>
		private void Errorhandler(Exception err)
		{
			if (parentChart != null)
				parentChart.ParentScope.Errorhandler(err);
			else throw err;
		}
		#endregion

		public void Dispose()
		{
		}


		#region IScopeCursorModule Members

		List<Communications.IScopeCursor> Communications.IScopeCursorModule.Cursors
		{
			get
			{
				// Returns a new list, so adding to or removing from the result does not change the
				// module's cursors.
				List<Communications.IScopeCursor> cursors = new List<Communications.IScopeCursor>();
				foreach (Communications.IScopeCursor cursor in this.Cursors)
				{
					cursors.Add(cursor);
				}
				return cursors;
			}
			set
			{
				// Cursors built here only get list entries and raise no CursorAddedEvent. The parent
				// link and the PositionChanged subscription are set later in OnParentChartChanged.
				foreach (Communications.IScopeCursor cursor in value)
				{
					ScopeViewControlCursor nCursor = new ScopeViewControlCursor(cursor);
					if (nCursor.Style.Orientation == CursorDirection.Vertical)
						xCursor.Add(nCursor);
					else
						yCursor.Add(nCursor);
					cursors.Add(nCursor);
				}
			}
		}

		#endregion
	}
}
