/*
 * Holds the display settings of one scope channel and pushes each change into the parent channel's
 * chart series once that series exists. These settings are color, line width, marks, offset, bit
 * mask, scale factor, time shift, visibility and comment. Most property setters ignore an
 * unchanged value, store the field and call their On...Changed method. That method marks the
 * parent channel as having unsaved changes, copies the value to ChartChannel and, for settings
 * that affect Y values, rescales the axis and forces the chart to redetermine, then raises the
 * public event. When a parent channel is assigned, the style subscribes to its ChartChannelChanged
 * event, and InitGraph copies the stored fields to each new chart series, so values set earlier
 * are applied later. Whether marks are drawn is decided in CheckAutoMarks from display time per
 * pixel against the acquisition sample time.
 */
using System;
using System.Xml.Serialization;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using TwinCAT.Scope2.Tools;
using TwinCAT.Scope2.ScopeClient;
using TwinCAT.Scope2.Communications;

namespace TwinCAT.Scope2.View.ScopeViewControlLib
{
	//--------------------------------------------------------------------
	/// <summary>
	/// Style settings of @see TwinCAT.Scope2.View.ScopeViewControlLib.ScopeViewControlChannel.
	/// </summary>
	/// <remarks>
	/// These settings can be serialized in XML.
	/// </remarks>
	//--------------------------------------------------------------------
	[Serializable()]
	public class ChannelStyle : ICloneable, TwinCAT.Scope2.Communications.IScopeChannelStyle, ILayoutEvents
	{
        #region Constructor and Destructor
        #region Constructor
        //----------------------------------------------------------------
        /// <summary>
        /// Style constructor for property grid.
        /// </summary>
        //----------------------------------------------------------------
        public ChannelStyle()
        {
            // The table starts as 16 gray entries. The ColorTable getter later overwrites its
            // leading entries from the scope's channel color table once a parent channel is known.
            colorTable = new int[16];
            for (int i=0; i<colorTable.Length; i++) 
            {
                colorTable[i]=System.Drawing.Color.Gray.ToArgb();
            }
		}
		//----------------------------------------------------------------
		/// <summary>
		/// Style constructor for topology.xml deserialization.
		/// </summary>
		//----------------------------------------------------------------
		public ChannelStyle(IScopeChannelStyle iStyle) : this()
		{
			// Values are assigned through the properties, so each one that differs from the field
			// default raises its Changed event. No parent channel is set yet, so the On...Changed
			// methods raise events but touch no chart. Name is not copied because it lives on the
			// parent channel.
			Antialias	  = iStyle.Antialias;
			BitMask       = iStyle.BitMask;
			ColorValue    = iStyle.ColorValue;
			LineWidth     = iStyle.LineWidth;
			Marks         = iStyle.Marks;
			Offset		  = iStyle.Offset;
			ShowCursorValue = iStyle.ShowCursorValue;
			SolidLine     = iStyle.SolidLine;
			Visible       = iStyle.Visible;
			MarkColorValue = iStyle.MarkColorValue;
			MarkSize = iStyle.MarkSize;
			ScaleFactor = iStyle.ScaleFactor;
			TimeShift = iStyle.TimeShift;
			// Comment is written to the field directly, so CommentChanged is not raised here,
			// unlike the other copied values.
			comment = iStyle.Comment;
			AutoMarks = iStyle.AutoMarks;
		}
        //----------------------------------------------------------------
        /// <summary>
        /// Style constructor.
        /// </summary>
        //----------------------------------------------------------------
        internal ChannelStyle(ScopeViewControlChannel parent) : this()
        {
            // Only the field is assigned here, bypassing the ParentChannel setter.
            // OnParentChannelChanged does not run, so this constructor neither subscribes to
            // ChartChannelChanged nor replaces placeholder colors.
            parentChannel = parent;
        }
		#endregion

		#region ParentChannel
		//================================================================
		/// <summary>
		/// Event indicating parent channel changed.
		/// </summary>
		//================================================================
		internal event System.EventHandler ParentChannelChanged;
		//----------------------------------------------------------------
		/// <summary>
		/// Provokes event ParentChannelChanged.
		/// </summary>
		//----------------------------------------------------------------
		protected virtual void OnParentChannelChanged()
		{
			// With a parent, this subscribes to chart series changes, resolves placeholder colors
			// and initializes an existing series. The public event is raised in every case,
			// including when the parent becomes null.
			if (parentChannel!=null)
			{
				// The subscription lets InitGraph run again whenever the parent channel gets a new
				// chart series, so all stored settings reach the new series.
				parentChannel.ChartChannelChanged += new EventHandler(parentChannel_ChartChannelChanged);
				// Plum is the field default for both colors and serves as the marker for a color
				// not yet chosen. For example, with a 16-entry table and a parent Count of 18, the
				// index is 18 % 16 = 2. The ColorTable getter refreshes the table from the scope
				// before indexing.
				if (LineColor.ToArgb()==Color.Plum.ToArgb())
					LineColor = Color.FromArgb(ColorTable[parentChannel.Count % ColorTable.Length]);
				if (MarkColor.ToArgb()==Color.Plum.ToArgb())
					MarkColor = Color.FromArgb(ColorTable[parentChannel.Count % ColorTable.Length]);

				// If the series already exists, the settings are pushed now. Otherwise the
				// ChartChannelChanged handler calls InitGraph when the series appears.
				if (parentChannel.ChartChannel!=null) 
				{
					InitGraph();
				}
			}
			if (ParentChannelChanged != null)
			{
				ParentChannelChanged(this, EventArgs.Empty);
			}
		}
		//----------------------------------------------------------------
		/// <summary>
		/// Gets or sets @see ScopeViewControlChannel. Set by @see TwinCAT.Scope2.View.ScopeViewControlLib.ScopeViewControlChannel.
		/// </summary>
		//----------------------------------------------------------------
		internal ScopeViewControlChannel ParentChannel
        {
            get {return parentChannel;}
            set 
			{
				// Assigning the same parent again returns early, so it does not subscribe a second
				// time or re-run the initialization.
				if (parentChannel == value) return;
				parentChannel=value;
				OnParentChannelChanged();
			}
        }
		//----------------------------------------------------------------
		/// <summary>
		/// Gets or sets name of channel.
		/// </summary>
		//----------------------------------------------------------------
		public string Name
		{
			get
			{
				// The name is stored on the parent channel, not in the style. Without a parent the
				// getter returns an empty string and the setter does nothing.
				if (parentChannel==null) return "";
				else return parentChannel.Name;
			}
			set
			{
				if(parentChannel != null) parentChannel.Name = value;
			}
		}
		//----------------------------------------------------------------
		/// <summary>
		/// Gets fullsymname of channel.
		/// </summary>
		//----------------------------------------------------------------
		public string GetFullSymName()
		{
			if (parentChannel!=null) 
			{
				// The acquisition's symbol name wins when it is non-empty. Otherwise the channel
				// name is returned, which is empty when there is no parent.
				if (! string.IsNullOrEmpty(parentChannel.Acquisition.SymbolName)) return parentChannel.Acquisition.SymbolName;
			}
			return Name;
		}
		#endregion

		#region LineColor
		//================================================================
		/// <summary>
		/// Line color of channel in Dataview.
		/// </summary>
		//================================================================
        [XmlIgnore ()]        
		public Color LineColor
        {
            get {return lineColor;}
            set 
            {
                // Color equality also compares named-color state. A known color and a FromArgb
                // color with the same ARGB value therefore count as different and still trigger
                // the change path.
                if (lineColor!=value) 
                {
                    lineColor = value;
                    OnLineColorChanged();
                }
            }
        }

		//================================================================
		/// <summary>
		/// Event indicating line color changed.
		/// </summary>
		//================================================================
		public event System.EventHandler LineColorChanged;
		//----------------------------------------------------------------
		/// <summary>
		/// Provokes events LineColorChanged and ColorChanged.
		/// </summary>
		//----------------------------------------------------------------
		protected virtual void OnLineColorChanged()
		{
            // The chart is updated only when the series exists; InitGraph applies the color later.
            // Every line color change raises both LineColorChanged and ColorChanged, in that
            // order.
            if (parentChannel!=null && parentChannel.ChartChannel!=null) 
			{
				parentChannel.UnsavedChanges = true;
                parentChannel.ChartChannel.Color = lineColor;
            }
			if (LineColorChanged!=null) 
			{
				LineColorChanged(this,EventArgs.Empty);
			}
			if (ColorChanged != null) 
			{
				ColorChanged(this, EventArgs.Empty);
			}
		}

		//================================================================
		/// <summary>
		/// Event indicating color changed.
		/// </summary>
		//================================================================
		public event System.EventHandler ColorChanged;

		//----------------------------------------------------------------
		/// <summary>
		/// Line color of channel in Dataview as integer value.
		/// </summary>
		//----------------------------------------------------------------
		public int ColorValue
		{
			// LineColor is excluded from XML, so this integer is the serialized form. The
			// ToArgb/FromArgb round trip keeps alpha, red, green and blue.
			get
			{
				return LineColor.ToArgb();
			}
			set
			{
				LineColor = Color.FromArgb(value);
			}
		}

		//----------------------------------------------------------------
		/// <summary>
		/// Color of channel. Alias for LineColor.
		/// </summary>
		//----------------------------------------------------------------
		[XmlIgnore ()]        
		public Color Color
		{
			// Reading and writing go through LineColor, so the same change detection and events
			// apply.
			get
			{
				return LineColor;
			}
			set
			{
				LineColor = value;
			}
		}
        #endregion

        #region SolidLine
        //================================================================
        /// <summary>
        /// If true, channel is displayed as a solid line in Dataview, otherwise as a dash-dotted one.
        /// </summary>
        //================================================================
        public bool SolidLine
        {
            get { return solidLine; }
            set {
                // SolidLine is only stored and announced. It is not pushed to the chart series,
                // does not mark unsaved changes and is not applied by InitGraph.
                if (solidLine==value) return;
                solidLine = value;
                OnSolidLineChanged();
            }
        }

		//================================================================
		/// <summary>
		/// Event indicating solid line changed.
		/// </summary>
		//================================================================
		public event System.EventHandler SolidLineChanged;
		//----------------------------------------------------------------
		/// <summary>
		/// Provokes event SolidLineChanged.
		/// </summary>
		//----------------------------------------------------------------
		protected virtual void OnSolidLineChanged()
		{
			if (SolidLineChanged!=null) 
			{
				SolidLineChanged(this,EventArgs.Empty);
			}
		}
		#endregion

		#region Marks
		/// <summary>
		/// Point representation, if channel has more points than width of dataview.
		/// </summary>
		public bool Marks
		{
			get {return marks;}
			set 
			{
				if (marks==value) return;
				marks = value;
				OnMarksChanged();
			}
		}

		//================================================================
		/// <summary>
		/// Event indicating marks changed.
		/// </summary>
		//================================================================
		public event System.EventHandler MarksChanged;
		//----------------------------------------------------------------
		/// <summary>
		/// Provokes event MarksChanged.
		/// </summary>
		//----------------------------------------------------------------
		protected virtual void OnMarksChanged()
		{
			// The marks flag is not copied to the chart directly. CheckMarksVisibility recomputes
			// it because Marks and AutoMarks together decide what the series shows.
			if (parentChannel != null && parentChannel.ChartChannel!= null)
			{
				parentChannel.UnsavedChanges = true;
				CheckMarksVisibility();
			}
			if (MarksChanged != null)
			{
				MarksChanged(this, EventArgs.Empty);
			}
		}
		#endregion

		#region AutoMarks
		/// <summary>
		/// Point representation, if you are near enough to the cursor.
		/// </summary>
		/// <remarks>
		/// If AutoMarks is set but Marks is not, the marks of the channel are only displayed if you are near enough to the cursor.
		/// </remarks>
		public bool AutoMarks
		{
			get {return autoMarks;}
			set 
			{
				if (autoMarks==value) return;
				autoMarks = value;
				OnAutoMarksChanged();
			}
		}

		//================================================================
		/// <summary>
		/// Event indicating automatic marks flag changed.
		/// </summary>
		//================================================================
		public event System.EventHandler AutoMarksChanged;
		//----------------------------------------------------------------
		/// <summary>
		/// Provokes event AutoMarksChanged.
		/// </summary>
		//----------------------------------------------------------------
		protected internal virtual void OnAutoMarksChanged()
		{
			// Changing AutoMarks reevaluates mark visibility for the current zoom through the same
			// path as Marks.
			if (parentChannel != null && parentChannel.ChartChannel!= null)
			{
				parentChannel.UnsavedChanges = true;
				CheckMarksVisibility();
			}
			if (AutoMarksChanged != null)
			{
				AutoMarksChanged(this, EventArgs.Empty);
			}
		}
		#endregion

        #region CanUseBitMask
        /// <summary>
        /// True, if bitmask can be used with selected simbols data type.
        /// </summary>
        /// <remarks>
        /// BOOL, BYTE, (U)SINT, (U)INT, (U)DINT and (U)LINT
        /// </remarks>
        public bool CanUseBitMask
        {
            get
            {
                // Without a parent the result is false. Otherwise it is true only for the listed
                // boolean and integer data types, so any other type yields false.
                if (parentChannel == null) return false;
                else return (parentChannel.Acquisition.DataType == Scope2DataType.SCOPE2_DATATYPE_BOOL ||
                    parentChannel.Acquisition.DataType == Scope2DataType.SCOPE2_DATATYPE_BYTE ||
                    parentChannel.Acquisition.DataType == Scope2DataType.SCOPE2_DATATYPE_INT16 ||
                    parentChannel.Acquisition.DataType == Scope2DataType.SCOPE2_DATATYPE_INT32 ||
                    parentChannel.Acquisition.DataType == Scope2DataType.SCOPE2_DATATYPE_INT64 ||
                    parentChannel.Acquisition.DataType == Scope2DataType.SCOPE2_DATATYPE_INT8 ||
                    parentChannel.Acquisition.DataType == Scope2DataType.SCOPE2_DATATYPE_UINT16 ||
                    parentChannel.Acquisition.DataType == Scope2DataType.SCOPE2_DATATYPE_UINT32 ||
                    parentChannel.Acquisition.DataType == Scope2DataType.SCOPE2_DATATYPE_UINT64 ||
                    parentChannel.Acquisition.DataType == Scope2DataType.SCOPE2_DATATYPE_UINT8);
            }
        }
        #endregion

        #region LineWidth
		/// <summary>
        /// Line thickness of channel.
        /// </summary>
        public float LineWidth
        {
            get { return lineWidth; }
			set 
			{
				// Widths below 1 are raised to 1 before the equality check. Setting 0.5 while the
				// width is already 1 therefore raises no event.
				if (value<1.0f) value=1.0f;
				if (lineWidth==value) return;
				lineWidth = value;
				OnLineWidthChanged();
			}
        }

		//================================================================
		/// <summary>
		/// Event indicating line thickness changed.
		/// </summary>
		//================================================================
		public event System.EventHandler LineWidthChanged;
		//----------------------------------------------------------------
		/// <summary>
		/// Provokes event LineWidthChanged.
		/// </summary>
		//----------------------------------------------------------------
		protected virtual void OnLineWidthChanged()
		{
            // The width is copied to an existing series; before that, InitGraph applies it.
            if (parentChannel!=null && parentChannel.ChartChannel!=null) 
			{
				parentChannel.UnsavedChanges = true;
                parentChannel.ChartChannel.LineWidth = lineWidth;
            }
			if (LineWidthChanged!=null) 
			{
				LineWidthChanged(this,EventArgs.Empty);
			}
		}
        #endregion

		#region Antialias
		/// <summary>
		/// True, if line should drawn with antialiasing algorithm.
		/// </summary>
		public bool Antialias
		{
			get {return antialias;}
			set 
			{
				if (antialias==value) return;
				antialias = value;
				OnAntialiasChanged();
			}
		}

		//================================================================
		/// <summary>
		/// Event indicating antialias changed.
		/// </summary>
		//================================================================
		public event System.EventHandler AntialiasChanged;
		//----------------------------------------------------------------
		/// <summary>
		/// Provokes event AntialiasChanged.
		/// </summary>
		//----------------------------------------------------------------
		protected virtual void OnAntialiasChanged()
		{
			// Antialias follows the same pattern: copy to an existing series, otherwise apply
			// later through InitGraph.
			if (parentChannel != null && parentChannel.ChartChannel != null)
			{
				parentChannel.UnsavedChanges = true;
				parentChannel.ChartChannel.Antialias = antialias;
			}
			if (AntialiasChanged != null)
			{
				AntialiasChanged(this, EventArgs.Empty);
			}
		}
		#endregion

		#region Offset
		//----------------------------------------------------------------
		/// <summary>
		/// Shift value of channel in XScopeView.
		/// </summary>
		//----------------------------------------------------------------
		public double Offset
		{
			get {return offset;}
			set 
			{
				if (offset==value) return;
				offset = value;
				OnOffsetChanged();
			}
		}

		//================================================================
		/// <summary>
		/// Event indicating offset value changed.
		/// </summary>
		//================================================================
		public event System.EventHandler OffsetChanged;
		//----------------------------------------------------------------
		/// <summary>
		/// Provokes event OffsetChanged.
		/// </summary>
		//----------------------------------------------------------------
		protected virtual void OnOffsetChanged()
		{
			// The offset shifts the curve vertically. The axis is rescaled and the chart control
			// forced to redetermine so the new Y range is shown at once. This path assumes
			// ParentAxis and its chart are set whenever the series exists.
			if (parentChannel != null && parentChannel.ChartChannel!= null)
			{
				parentChannel.UnsavedChanges = true;
				parentChannel.ChartChannel.YOffset = offset;
				parentChannel.ParentAxis.Style.Rescale();
				parentChannel.ParentAxis.ParentChart.ChartControl.ForceDetermin();
			}
			if (OffsetChanged != null)
			{
				OffsetChanged(this, EventArgs.Empty);
			}
		}
		#endregion

		#region ColorTable
		//----------------------------------------------------------------
		/// <summary>
		/// Gets default color table of dataview.
		/// </summary>
		//----------------------------------------------------------------
        [XmlIgnore ()]        
		public int []ColorTable
		{
			get 
			{
				// At most 16 scope colors are copied. A scope table of 10 colors fills indices 0
				// to 9, and indices 10 to 15 keep their earlier values. The internal array itself
				// is returned, so callers that write into it change this style's table.
				if (parentChannel!=null) 
				{
                    int count = parentChannel.ParentAxis.ParentChart.ParentScope.ChannelColorTable.Length;
                    if (count > colorTable.Length) count = colorTable.Length;
                    for (int i = 0; i < count; i++)
                    {
                        colorTable[i] = parentChannel.ParentAxis.ParentChart.ParentScope.ChannelColorTable[i].ToArgb();
                    }
                }
				return colorTable;
			}
			
		}
		#endregion

		#region Bitmask
		//----------------------------------------------------------------
		/// <summary>
		/// Sets or gets the bit pattern to be shown.
		/// </summary>
		/// <remarks>
		/// If, for instance, only the high 4 bits of a 8 bit routing bits are shown, the integer value 0xf0 has to be used.
		/// </remarks>
		//----------------------------------------------------------------
		public ulong BitMask
		{
			get {return bitMask;}
			set 
			{
				// The default mask has all 64 bits set, so every bit of the value is shown until a
				// narrower mask is chosen.
				if (bitMask==value) return;
				bitMask = value;
				OnBitMaskChanged();
			}
		}

		//================================================================
		/// <summary>
		/// Event indicating bit mask changed.
		/// </summary>
		//================================================================
		public event System.EventHandler BitMaskChanged;
		//----------------------------------------------------------------
		/// <summary>
		/// Provokes event BitMaskChanged.
		/// </summary>
		//----------------------------------------------------------------
		protected virtual void OnBitMaskChanged()
		{
			// Like the offset, a new mask changes Y values, so the axis is rescaled and the chart
			// redetermined.
			if (parentChannel != null && parentChannel.ChartChannel!= null)
			{
				parentChannel.UnsavedChanges = true;
				parentChannel.ChartChannel.YBitMask = bitMask;
				parentChannel.ParentAxis.Style.Rescale();
				parentChannel.ParentAxis.ParentChart.ChartControl.ForceDetermin();
			}
			if (BitMaskChanged != null)
			{
				BitMaskChanged(this, EventArgs.Empty);
			}
		}
		#endregion

		#region ShowCursorValue
		//----------------------------------------------------------------
		/// <summary>
		/// True, if cursor value should be overlaid.
		/// </summary>
		//----------------------------------------------------------------
		public bool ShowCursorValue
		{
			// ShowCursorValue is only stored and announced. It does not reach the chart series or
			// mark unsaved changes.
			get { return showCursorValue;}
			set 
			{
				if (showCursorValue==value) return;
				showCursorValue = value;
				OnShowCursorValueChanged();
			}
		}

		//================================================================
		/// <summary>
		/// Event indicating ShowCursorValue value changed.
		/// </summary>
		//================================================================
		public event System.EventHandler ShowCursorValueChanged;
		//----------------------------------------------------------------
		/// <summary>
		/// Provokes event ShowCursorValueChanged.
		/// </summary>
		//----------------------------------------------------------------
		protected virtual void OnShowCursorValueChanged()
		{
			if (ShowCursorValueChanged != null)
			{
				ShowCursorValueChanged(this, EventArgs.Empty);
			}
		}
		#endregion

		#region Visible
		//----------------------------------------------------------------
		/// <summary>
		/// True if channel is visible.
		/// </summary>
		//----------------------------------------------------------------
		public bool Visible
		{
			get {return visible;}
			set 
			{
				if (visible==value) return;
				visible = value;
				OnVisibleChanged();
			}
		}

		//================================================================
		/// <summary>
		/// Event indicating visibility changed.
		/// </summary>
		//================================================================
		public event System.EventHandler VisibleChanged;
		//----------------------------------------------------------------
		/// <summary>
		/// Provokes event VisibleChanged.
		/// </summary>
		//----------------------------------------------------------------
		protected virtual void OnVisibleChanged()
		{
			// Visibility is copied to an existing series and also applied by InitGraph.
			if (parentChannel != null && parentChannel.ChartChannel!= null)
			{
				parentChannel.UnsavedChanges = true;
				parentChannel.ChartChannel.Visible = visible;
			}
			if (VisibleChanged != null)
			{
				VisibleChanged(this, EventArgs.Empty);
			}
		}
		#endregion

		#region MarkColor
		//================================================================
		/// <summary>
		/// Mark color of channel in Dataview.
		/// </summary>
		//================================================================
		[XmlIgnore ()]        
		public Color MarkColor
		{
			get {return markColor;}
			set 
			{
				// This uses the same Color equality as LineColor, so named and ARGB-built colors
				// with equal values still count as a change.
				if (markColor!=value) 
				{
					markColor = value;
					OnMarkColorChanged();
				}
			}
		}

		//================================================================
		/// <summary>
		/// Event indicating mark color changed.
		/// </summary>
		//================================================================
		public event System.EventHandler MarkColorChanged;
		//----------------------------------------------------------------
		/// <summary>
		/// Provokes event MarkColorChanged.
		/// </summary>
		//----------------------------------------------------------------
		protected internal virtual void OnMarkColorChanged()
		{
            // Unlike most handlers, unsaved changes are flagged whenever a parent exists, even
            // before a chart series is there.
            if (parentChannel!=null)
            {
				parentChannel.UnsavedChanges = true;
                if (parentChannel.ChartChannel != null)
                    parentChannel.ChartChannel.MarkColor = markColor;
			}
			if (MarkColorChanged!=null) 
			{
				MarkColorChanged(this,EventArgs.Empty);
			}
		}

		//----------------------------------------------------------------
		/// <summary>
		/// Mark color of channel in Dataview as integer value.
		/// </summary>
		//----------------------------------------------------------------
		public int MarkColorValue
		{
			get
			{
				return MarkColor.ToArgb();
			}
			set
			{
				MarkColor = Color.FromArgb(value);
			}
		}
		#endregion

		#region MarkSize
		//================================================================
		/// <summary>
		/// Size of mark symbols.
		/// </summary>
		//================================================================
		public int MarkSize
		{
			get {return markSize;}
			set 
			{
				// Sizes are not range-checked here. Zero or negative values are stored as given.
				if (markSize==value) return;
				markSize = value;
				OnMarkSizeChanged();
			}
		}
		//================================================================
		/// <summary>
		/// Event indicating mark size changed.
		/// </summary>
		//================================================================
		public event System.EventHandler MarkSizeChanged;
		//----------------------------------------------------------------
		/// <summary>
		/// Provokes event MarkSizeChanged.
		/// </summary>
		//----------------------------------------------------------------
		protected internal virtual void OnMarkSizeChanged()
		{
			if (parentChannel!=null)
			{
				parentChannel.UnsavedChanges = true;
				// The chart series is updated only once it exists; InitGraph applies the size later.
				if (parentChannel.ChartChannel != null)
					parentChannel.ChartChannel.MarkSize = (float)markSize;
				// The mark size enters the threshold in CheckAutoMarks, so changing it can switch
				// automatic marks on or off at the current zoom.
				CheckMarksVisibility();
			}
			if (MarkSizeChanged!=null) 
			{
				MarkSizeChanged(this,EventArgs.Empty);
			}
		}
		#endregion

		#region TimeShift
		//================================================================
		/// <summary>
		/// Shift of time.
		/// </summary>
		//================================================================
		public long TimeShift
		{
			get {return timeShift;}
			set 
			{
				// This only stores the raw shift; the value written to the chart is derived in
				// OnTimeShiftChanged and InitGraph.
				if (timeShift==value) return;
				timeShift = value;
				OnTimeShiftChanged();
			}
		}
		//================================================================
		/// <summary>
		/// Event indicating time shift changed.
		/// </summary>
		//================================================================
		public event System.EventHandler TimeShiftChanged;
		//----------------------------------------------------------------
		/// <summary>
		/// Provokes event TimeShiftChanged.
		/// </summary>
		//----------------------------------------------------------------
		protected internal virtual void OnTimeShiftChanged()
		{
			// Before the chart series exists nothing is pushed; InitGraph applies the shift later.
			if (parentChannel!=null && parentChannel.ChartChannel!=null)
			{
				parentChannel.UnsavedChanges = true;
                // The chart offset is timeShift * 10000 / 1000, which equals timeShift * 10: a
                // shift of 5 becomes 50. The multiplication comes first, so the division is exact.
                // Values above long.MaxValue / 10000 overflow the multiplication.
                parentChannel.ChartChannel.XOffset = timeShift * 10000L / 1000L;
				parentChannel.ParentAxis.ParentChart.ChartControl.ForceDetermin();
			}
			if (TimeShiftChanged!=null) 
			{
				TimeShiftChanged(this,EventArgs.Empty);
			}
		}
		#endregion

		#region ScaleFactor
		//================================================================
		/// <summary>
		/// Scale factor of Y values. Default = 1
		/// </summary>
		//================================================================
		public double ScaleFactor
		{
			get {return scaleFactor;}
			set
			{
				// Zero is rejected silently and the previous factor is kept. Negative factors are
				// accepted.
				if (value==0) return;
				if (scaleFactor==value) return;
				scaleFactor = value;
				OnScaleFactorChanged();
			}
		}
		//================================================================
		/// <summary>
		/// Event indicating scale factor changed.
		/// </summary>
		//================================================================
		public event System.EventHandler ScaleFactorChanged;
		//----------------------------------------------------------------
		/// <summary>
		/// Provokes event ScaleFactorChanged.
		/// </summary>
		//----------------------------------------------------------------
		protected internal virtual void OnScaleFactorChanged()
		{
			// Like the other Y settings, a new scale factor rescales the axis and forces the chart
			// to redraw once the chart series exists.
			if (parentChannel!=null && parentChannel.ChartChannel!=null)
			{
				parentChannel.UnsavedChanges = true;
				parentChannel.ChartChannel.YScaleFactor = scaleFactor;
				parentChannel.ParentAxis.Style.Rescale();
				parentChannel.ParentAxis.ParentChart.ChartControl.ForceDetermin();
			}
			if (ScaleFactorChanged!=null) 
			{
				ScaleFactorChanged(this,EventArgs.Empty);
			}
		}
		#endregion

		#region Comment
		//----------------------------------------------------------------
		/// <summary>
		/// Comment string of this channel.
		/// </summary>
		//----------------------------------------------------------------
		public string Comment
		{
			get {return comment;}
			set 
			{
				// Strings are compared by value, so assigning an equal text raises no event.
				if (comment==value) return;
				comment = value;
				OnCommentChanged();
			}
		}

		//================================================================
		/// <summary>
		/// Event indicating comment changed.
		/// </summary>
		//================================================================
		public event System.EventHandler CommentChanged;
		//----------------------------------------------------------------
		/// <summary>
		/// Provokes event CommentChanged.
		/// </summary>
		//----------------------------------------------------------------
		protected internal virtual void OnCommentChanged()
		{
			// The comment has no chart counterpart; a change only flags unsaved changes and raises
			// the event.
			if (parentChannel != null)
			{
				parentChannel.UnsavedChanges = true;
			}
			if (CommentChanged != null)
			{
				CommentChanged(this, EventArgs.Empty);
			}
		}
        #endregion

        #region ToString
        //================================================================
        /// <summary>
        /// Returns "&lt;Name&gt;.Style".
        /// </summary>
        //================================================================
        public override string ToString()
        {
            // Without a parent the fixed text "ChannelStyle" is returned, since there is no name
            // to prefix.
            if (parentChannel != null)
                return parentChannel.Name + ".Style";
            else return "ChannelStyle";
        }
        #endregion
        #endregion

        #region Private Methods
        #region parentChannel_ChartChannelChanged
        //================================================================
        /// <summary>
        /// Handles event ChartChannelChanged of parent channel.
        /// </summary>
        //================================================================
        private void parentChannel_ChartChannelChanged(object sender, System.EventArgs e)
        {
            // Runs on each new chart series of the parent so the series receives the stored
            // settings.
            InitGraph();
        }
        #endregion
        #region InitGraph
        //================================================================
        /// <summary>
        /// Initializes relevant properties in Dataview channel.
        /// </summary>
        //================================================================
        private void InitGraph()
        {
            // Copies the stored fields into a freshly assigned series. SolidLine, AutoMarks,
            // ShowCursorValue and Comment are not transferred. The raw marks flag is written here,
            // not the result of CheckAutoMarks.
            if (parentChannel != null && parentChannel.ChartChannel != null)
            {
                parentChannel.ChartChannel.Name = parentChannel.Name;
                parentChannel.ChartChannel.Antialias = antialias;
                parentChannel.ChartChannel.YBitMask = bitMask;
                parentChannel.ChartChannel.Color = lineColor;
                parentChannel.ChartChannel.LineWidth = lineWidth;
                parentChannel.ChartChannel.MarkColor = markColor;
                parentChannel.ChartChannel.Marks = marks;
                parentChannel.ChartChannel.MarkSize = (float)markSize;
                parentChannel.ChartChannel.YOffset = offset;
                parentChannel.ChartChannel.Visible = visible;

                // These series behaviors are fixed and set on every initialization, regardless of
                // the style's values.
                parentChannel.ChartChannel.SeriesType = TwinCAT.Scope2.Charting.ChartingBase.SeriesTypes.Line;
                parentChannel.ChartChannel.AllowXRolling = true;
                parentChannel.ChartChannel.AllowYRolling = false;
                parentChannel.ChartChannel.XGrowOnly = true;
                parentChannel.ChartChannel.YGrowOnly = true;
                parentChannel.ChartChannel.RescaleOnClear = false;
                // Same conversion as in OnTimeShiftChanged: the stored shift times 10.
                parentChannel.ChartChannel.XOffset = timeShift * 10000L / 1000L;
                parentChannel.ChartChannel.YScaleFactor = scaleFactor;
            }
        }
        #endregion
        #region ApplyStyle
        /// <summary>
        /// Apply given style (e.g. line width and color)
        /// </summary>
        /// <param name="channelStyle">new style</param>
        public void ApplyStyle(ChannelStyle channelStyle)
        {
            // Only the appearance subset is copied: width, antialias, line style, marks flags and
            // mark size. Colors, offset, bit mask, scale factor, time shift, visibility and
            // comment stay as they are. Each assignment goes through its setter, so events fire
            // for every differing value.
            LineWidth = channelStyle.LineWidth;
            Antialias = channelStyle.Antialias;
            SolidLine = channelStyle.SolidLine;
            Marks = channelStyle.Marks;
            AutoMarks = channelStyle.autoMarks;
            MarkSize = channelStyle.MarkSize;
        }
        #endregion

        #region CheckAutoMarks
        internal void CheckAutoMarks(long displayTime, int displayPixel)
        {
            // For example, 10000 display time units over 500 pixels gives 20 per pixel. With
            // MarkSize 3 the threshold is (3 + 1) * 20 = 80, so automatic marks appear only when
            // SampleTime exceeds 80. A pixel count of 0 gives infinity or NaN, the comparison is
            // false and marks stay off.
            double timePerPixel = ((double)displayTime / (double)displayPixel);
			if (Marks)
			{
                // An explicit Marks setting shows marks at any zoom level and takes precedence
                // over AutoMarks.
                parentChannel.ChartChannel.Marks = true;
			}
			else
				if (AutoMarks)
				{
                    if ((MarkSize + 1) * timePerPixel < parentChannel.Acquisition.SampleTime)
					{
                        parentChannel.ChartChannel.Marks = true;
					}
					else parentChannel.ChartChannel.Marks = false;
				}
				else
				{
                    parentChannel.ChartChannel.Marks = false;
				}
        }
        #endregion

        #region CheckMarksVisibility
        internal void CheckMarksVisibility()
        {
            // CheckAutoMarks dereferences the parent and its series without checks, so this guard
            // skips the evaluation until both exist. The display time comes from the chart's
            // operating state and the pixel count from the canvas width.
            if (parentChannel != null && parentChannel.ChartChannel != null)
                CheckAutoMarks(parentChannel.ParentAxis.ParentChart.ChartOperating.DisplayWidth, parentChannel.ChartChannel.YAxis.ParentChart.Canvas.Width);
        }
        #endregion
        #endregion

		#region Fields
		/// <summary>
		/// Stays null until a parent channel is assigned; every chart update depends on it.
		/// </summary>
		private ScopeViewControlChannel parentChannel = null;

		/// <summary>
		/// Plum is the placeholder that OnParentChannelChanged replaces with a color-table entry.
		/// </summary>
		private Color lineColor = Color.Plum;

		private bool solidLine = false;

		private bool marks = false;

		/// <summary>
		/// Automatic marks are on by default, so marks appear once samples are far enough apart on
		/// screen.
		/// </summary>
		private bool autoMarks = true;

		private float lineWidth = 1.0f;

		private bool antialias = true;

		private double offset = 0.0f;

		private int[] colorTable;

		/// <summary>
		/// All 64 bits are set, so by default nothing is masked out.
		/// </summary>
		private ulong bitMask = 0xffffffffffffffffUL;

		private bool showCursorValue = true;

		private bool visible = true;

		private System.Drawing.Color markColor = Color.Plum;

		/// <summary>
		/// The default mark size of 3 gives an automatic-marks threshold of 4 pixels per sample.
		/// </summary>
		private int markSize = 3;

		private long timeShift = 0;

		private double scaleFactor = 1.0;

		/// <summary>
		/// Null by default; the interface copy constructor may also set it to null.
		/// </summary>
		private string comment;

		#endregion
		#region ICloneable Members

		public object Clone()
		{
			// The copy goes through the interface constructor, so the clone has no parent channel,
			// a fresh gray color table and raises its own Changed events during construction.
			ChannelStyle cloneStyle = new ChannelStyle(this);
			return (cloneStyle);
		}

		#endregion


		#region Implementation of ILayoutEvents
		//================================================================
		/// <summary>
		/// Styled parent channel.
		/// </summary>
		//================================================================
		[XmlIgnore()]
		public IScopeStyled ParentScopeStyled
		{
			// Exposes the parent channel through the styled interface; null when no parent is set.
			get { return parentChannel; }
		}

		#endregion

        public void SetColorFromCount()
        {
        }
    }
}
