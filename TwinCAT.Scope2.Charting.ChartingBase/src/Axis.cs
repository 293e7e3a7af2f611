/*
 * Draws a horizontal or vertical chart axis (a base line, tick marks and one value label per tick)
 * and decides which value range it shows. Graphs in the GraphCollection report changed extremes;
 * depending on ScaleMode, the axis either widens ConnectedRange itself or calls ReScale, which
 * merges the extremes of all visible graphs. A change to ConnectedRange or ManualRange goes
 * through PreSetDisplayRange. With Autoscale that step only sets the rescale flag and notifies the
 * parent control, and Scale applies the range later; otherwise SetDisplayRange runs at once.
 * DisplayRange then becomes LabelRange unless FixLabels is set, and LabelRange selects the label
 * format and each label's value. On resize the axis measures a sample label, derives how many
 * ticks fit, uses the smaller of that and BaseTicks, and rebuilds tick points and label positions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using System.Drawing;

namespace TwinCAT.Scope2.Charting.ChartingBase
{
	/// <summary>
	/// Constants and range fields sit at the top of the class; the backing fields for most
	/// properties are declared at its end.
	/// </summary>
	public class Axis : ChartElement
	{
		#region private fields

		/// <summary>
		/// Length in pixels of each tick mark. It is also added to label offsets and to the
		/// preferred size.
		/// </summary>
		private const int TICKLINEWIDTH = 5;
		private const int LABELCHARACTER = 8;
		private const int FontSize = 8;
		private const int FontHeight = 12; 

		/// <summary>
		/// Start and end point of the axis line, placed on the top edge for horizontal axes and the
		/// right edge for vertical ones.
		/// </summary>
		private PointF[] baseLine;
		/// <summary>
		/// Holds point pairs: entries 2i and 2i+1 are the two ends of tick i, so n intervals need
		/// 2*(n+1) points.
		/// </summary>
		private PointF[] tickLines;
		private Pen linePen;
		/// <summary>
		/// Holds one label per tick mark; its add, remove and clear events mirror the labels into
		/// SubElements so they get drawn.
		/// </summary>
		private ChartElementCollection<ValueLabel> baseTickLabels;

		/// <summary>
		/// Range the graphs are drawn against; it feeds labelRange unless labels are fixed.
		/// </summary>
		private ValueRange displayRange = new ValueRange();
		/// <summary>
		/// Range whose values are written into the tick labels; it also picks the TimeSpan and
		/// DateTime formats.
		/// </summary>
		private ValueRange labelRange = new ValueRange();
		/// <summary>
		/// Union of the extremes of the attached graphs, used as the source range when autoscaling.
		/// </summary>
		private ValueRange connectedRange = new ValueRange();
		/// <summary>
		/// Range used instead of connectedRange when Autoscale is off.
		/// </summary>
		private ValueRange manualRange = new ValueRange();

		/// <summary>
		/// Set when an autoscaled display range is due; Scale acts on it and SetDisplayRange clears
		/// it.
		/// </summary>
		private bool rescale;

		/// <summary>
		/// Passed to ScaleAutomat.Scale when autoscaling linear ranges.
		/// </summary>
		private int autoScalePrecission = 2;
		/// <summary>
		/// Culture decimal separator, inserted between seconds and milliseconds in one TimeSpan
		/// label format.
		/// </summary>
		private string decimalSeparator;
		/// <summary>
		/// Format used only by the DateTimeCustomFormat label type.
		/// </summary>
		private string dateTimeFormatString = "HH:mm:ss.fff";


		#endregion

		#region ctors

		/// <summary>
		/// direction is stored before InitLabels runs, because InitLabels reads it to make vertical
		/// titles draw vertically. baseTicks is written to the field directly, so none of the tick
		/// events fire during construction. possibleBaseTicks and visibleBaseTicks stay 0 until
		/// layout runs.
		/// </summary>
		public Axis(Orientation direction)
		{
			// Builds a culture from the application's current culture id and reads its decimal
			// separator.
			NumberFormatInfo NFi = new CultureInfo(Application.CurrentCulture.LCID).NumberFormat;
			this.decimalSeparator = NFi.NumberDecimalSeparator;

			// Uses the constructor parameter and the base class element number, giving a name such
			// as "Vertical-Axis(id:3)".
			this.Name = string.Format("{0}-Axis(id:{1})", direction, elementNumber);
			this.direction = direction;

			this.displayRange = new ValueRange();

			this.font = new Font("Verdana", 8.25f);
			// Starting format with six significant digits, built before labelFormatType has been
			// set, so it uses that field's default value.
			this.labelFormat = new LabelFormat(this.labelFormatType, "G6", -0.123456);

			this.baseLine = new PointF[2];
			this.color = Color.Black;
			this.lineWidth = 1;
			this.linePen = new Pen(this.color, lineWidth);
			// Square caps extend each line end by half the pen width, so the base line and the end
			// ticks close their corners.
			this.linePen.EndCap = System.Drawing.Drawing2D.LineCap.Square;
			this.linePen.StartCap = System.Drawing.Drawing2D.LineCap.Square;
			this.baseLine.Initialize();

			this.baseTicks = 10;
			// Sized for the 10 default ticks; AddRemoveTicksNLables reallocates it once the
			// visible tick count is known.
			this.tickLines = new PointF[2 * baseTicks];
			this.tickLines.Initialize();
			this.InitLabels();

			this.Margin = new Padding(5);

			// Adding, removing or clearing graphs rewires the extreme-changed events and rescales
			// the axis.
			this.graphs = new GraphCollection();
			graphs.GraphCollectionCleard += new EventHandler<GraphCollectoinMultiEventArgs>(graphs_GraphCollectionCleard);
			graphs.GraphRemoved += new EventHandler<GraphCollectoinEventArgs>(graphs_GraphRemoved);
			graphs.GraphAdded += new EventHandler<GraphCollectoinEventArgs>(graphs_GraphAdded);

		}

		/// <summary>
		/// The title label starts disabled. Only the title is added to SubElements here; value
		/// labels join through the ElementAdded handler.
		/// </summary>
		private void InitLabels()
		{
			this.titleLabel = new TextLabel();

			this.titleLabel.Enabled = false;
			this.titleLabel.EnabledChanged += new EventHandler(titleLabel_EnabledChanged);
			if (this.direction == Orientation.Vertical)
			{
				// Vertical axes render title text top to bottom using the vertical and
				// right-to-left string flags.
				this.titleLabel.DrawStringFormat.FormatFlags |= StringFormatFlags.DirectionRightToLeft | StringFormatFlags.DirectionVertical;
			}

			this.baseTickLabels = new ChartElementCollection<ValueLabel>();
			this.baseTickLabels.ElementAdded += new EventHandler<ChartCollectionEventArgs>(baseTickLabels_ElementAdded);
			baseTickLabels.ElementRemoved += new EventHandler<ChartCollectionEventArgs>(baseTickLabels_ElementRemoved);
			baseTickLabels.CollectionCleared += new EventHandler<ChartCollectionEventArgs>(baseTickLabels_CollectionCleared);
			this.SubElements.Add(titleLabel);
		}

		/// <summary>
		/// Empties the whole SubElements list, the title label included, then repaints the axis
		/// area unless the element is being disposed.
		/// </summary>
		private void baseTickLabels_CollectionCleared(object sender, ChartCollectionEventArgs e)
		{
			this.SubElements.Clear();
			if (!Disposing && this.ParentControl != null)
				this.ParentControl.Invalidate(this.ClientRectangle);
		}

		private void baseTickLabels_ElementRemoved(object sender, ChartCollectionEventArgs e)
		{
			SubElements.Remove(e.Item);
		}

		/// <summary>
		/// A new label becomes a subelement at once and its rectangle is repainted if a host
		/// control exists.
		/// </summary>
		private void baseTickLabels_ElementAdded(object sender, ChartCollectionEventArgs e)
		{
			SubElements.Add(e.Item);
			if (ParentControl != null)
				ParentControl.Invalidate(e.Item.ClientRectangle);
		}

		/// <summary>
		/// Horizontal axes follow X extremes and vertical axes follow Y extremes; every added graph
		/// triggers a full ReScale.
		/// </summary>
		private void graphs_GraphAdded(object sender, GraphCollectoinEventArgs e)
		{
			if (direction == Orientation.Horizontal)
				e.Item.XExtremeChanged += new EventHandler(Item_XExtremeChanged);
			else
				e.Item.YExtremeChanged += new EventHandler(Item_YExtremeChanged);

			ReScale();
		}

		/// <summary>
		/// Reacts to a graph's new Y extreme. AutoGrowOnly (linear) and MinMaxGrowOnly only widen
		/// ConnectedRange and never shrink it. Logarithmic AutoGrowOnly and every other mode fall
		/// back to a full ReScale. sender is expected to be an IGraph.
		/// </summary>
		private void Item_YExtremeChanged(object sender, EventArgs e)
		{
			IGraph graph = sender as IGraph;
			double newMin;
			double newMax;
			switch (scaleMode)
			{
				case ScaleModes.AutoGrowOnly:
					newMin = graph.YExtreme.Min;
					newMax = graph.YExtreme.Max;
					if (Logarithmic == false)
					{
						// Seeds an empty connected range from the graph. Otherwise it takes the
						// union: connected [0,10] and graph [-2,5] give [-2,10].
						if (connectedRange.Empty & (!graph.YExtreme.Empty))
						{
							ConnectedRange = new ValueRange(graph.YExtreme.Min, graph.YExtreme.Max);
						}
						else if (!graph.YExtreme.Empty)
						{
							double min = newMin < connectedRange.Min ? newMin : connectedRange.Min;
							double max = newMax > connectedRange.Max ? newMax : connectedRange.Max;
							ConnectedRange = new ValueRange(min, max);
						}
					}
					else
					{
						this.ReScale();
					}
					break;

				case ScaleModes.AutoGrowNShrink:
					this.ReScale();
					break;

				case ScaleModes.MinMaxGrowOnly:
					newMin = graph.YExtreme.Min;
					newMax = graph.YExtreme.Max;
					// MinMaxGrowOnly seeds an empty range and afterwards only grows it.
					if (!graph.YExtreme.Empty)
					{
						// Example: connected [1,4] and graph [2,9] keep min 1 and take max 9,
						// giving [1,9].
						if (!connectedRange.Empty && newMin > connectedRange.Min) newMin = connectedRange.Min;
						if (!connectedRange.Empty && newMax < connectedRange.Max) newMax = connectedRange.Max;
						ConnectedRange = new ValueRange(newMin, newMax);
					}
					break;

				case ScaleModes.MinMax:
					this.ReScale();
					break;

				case ScaleModes.MinMaxAbs:
					this.ReScale();
					break;

				case ScaleModes.ZeroAutoGrowNShrink:
					this.ReScale();
					break;
			}
		}

		/// <summary>
		/// Same as the Y handler but on X extremes. The grow-only modes return early when the graph
		/// has no X extreme, and here AutoGrowOnly makes no logarithmic distinction.
		/// </summary>
		private void Item_XExtremeChanged(object sender, EventArgs e)
		{
			IGraph graph = sender as IGraph;
			double newMin;
			double newMax;
			switch (scaleMode)
			{
				case ScaleModes.AutoGrowOnly:
					if (graph.XExtreme.Empty)
						return;
					newMin = graph.XExtreme.Min;
					newMax = graph.XExtreme.Max;
					// An empty connected range is replaced outright; otherwise each bound only
					// moves outward.
					if (connectedRange.Empty)
					{
						ConnectedRange = new ValueRange(newMin, newMax);
					}
					else
					{
						if (connectedRange.Min < newMin) newMin = connectedRange.Min;
						if (connectedRange.Max > newMax) newMax = connectedRange.Max;
						ConnectedRange = new ValueRange(newMin, newMax);
					}
					break;

				case ScaleModes.AutoGrowNShrink:
					this.ReScale();
					break;

				case ScaleModes.MinMaxGrowOnly:
					if (graph.XExtreme.Empty)
						return;
					newMin = graph.XExtreme.Min;
					newMax = graph.XExtreme.Max;
					if (connectedRange.Empty)
					{
						ConnectedRange = new ValueRange(newMin, newMax);
					}
					else
					{
						if (connectedRange.Min < newMin) newMin = connectedRange.Min;
						if (connectedRange.Max > newMax) newMax = connectedRange.Max;
						ConnectedRange = new ValueRange(newMin, newMax);
					}
					break;

				case ScaleModes.MinMax:
					this.ReScale();
					break;

				case ScaleModes.MinMaxAbs:
					this.ReScale();
					break;

				case ScaleModes.ZeroAutoGrowNShrink:
					this.ReScale();
					break;
			}
		}

		/// <summary>
		/// Unsubscribes the handler that matches the axis direction; removing a newly created
		/// delegate works because delegates compare by target and method.
		/// </summary>
		private void graphs_GraphRemoved(object sender, GraphCollectoinEventArgs e)
		{
			if (direction == Orientation.Horizontal)
				e.Item.XExtremeChanged -= new EventHandler(Item_XExtremeChanged);
			else
				e.Item.YExtremeChanged -= new EventHandler(Item_YExtremeChanged);
			ReScale();
		}

		/// <summary>
		/// Unsubscribes every cleared graph. ReScale runs once per cleared graph, and not at all
		/// when the cleared set is empty.
		/// </summary>
		private void graphs_GraphCollectionCleard(object sender, GraphCollectoinMultiEventArgs e)
		{
			foreach (IGraph graph in e.Items)
			{
				if (direction == Orientation.Horizontal)
					graph.XExtremeChanged -= new EventHandler(Item_XExtremeChanged);
				else
					graph.YExtremeChanged -= new EventHandler(Item_YExtremeChanged);
				ReScale();
			}
		}

		private void titleLabel_EnabledChanged(object sender, EventArgs e)
		{
		}

		#endregion

		#region properties

		#region AppearanceProperties


		/// <summary>
		/// Fixed at construction; there is no setter.
		/// </summary>
		public Orientation Direction
		{
			get { return direction; }
		}

		/// <summary>
		/// The setter acts only on a real change; OnColorChanged then recolours the pen and every
		/// tick label.
		/// </summary>
		[Category("Charting")]
		public Color Color
		{
			get { return color; }
			set
			{
				if (color != value)
				{
					color = value;
					OnColorChanged();
				}
			}
		}
		public event EventHandler ColorChanged;


		[Category("Charting")]
		public int LineWidth
		{
			get { return lineWidth; }
			set
			{
				if (lineWidth != value)
				{
					lineWidth = value;
					OnLineWidthChanged();
				}
			}
		}
		public event EventHandler LineWidthChanged;


		/// <summary>
		/// A value of 0 is stored as 1; other values are stored as given. This is the upper limit
		/// for visible ticks, not the count drawn.
		/// </summary>
		[Category("Charting")]
		public int BaseTicks
		{
			get { return baseTicks; }
			set
			{
				// Zero would make visibleBaseTicks 0 and the tick spacing a division by zero in
				// the layout methods.
				if (value == 0)
					value = 1;
				if (baseTicks != value)
				{
					this.baseTicks = value;
					OnBaseTicksChanged();
				}
			}
		}
		public event EventHandler BaseTicksChanged;


		/// <summary>
		/// Number of labels that fit into the axis at the current label size; values of 0 or less
		/// become 1.
		/// </summary>
		[Category("Charting")]
		internal int PossibleBaseTicks
		{
			get { return possibleBaseTicks; }
			set
			{
				if (!(value > 0)) value = 1;
				if (possibleBaseTicks != value)
				{
					possibleBaseTicks = value;
					OnPossibleBaseTicksChanged();
				}
			}
		}
		internal event EventHandler PossibleBaseTicksChanged;


		/// <summary>
		/// Actual tick interval count, derived in SetVisibleBaseTicks or set by logarithmic
		/// scaling; kept at 1 or more.
		/// </summary>
		[Category("Charting")]
		public int VisibleBaseTicks
		{
			get { return visibleBaseTicks; }
			private set
			{
				if (!(value > 0)) value = 1;
				if (visibleBaseTicks != value)
				{
					visibleBaseTicks = value;
					OnVisibleBaseTicksChanged();
				}
			}
		}
		public event EventHandler VisibleBaseTicksChanged;


		/// <summary>
		/// Stores a new Font built from the given one, so the axis owns its own instance and
		/// disposes it in Dispose.
		/// </summary>
		[Category("Charting")]
		public Font Font
		{
			get { return font; }
			set
			{
				if (font != value)
				{
					this.font = new Font(value, value.Style);
					OnFontChanged();
				}
			}
		}
		public event EventHandler FontChanged;

		#endregion


		#region RangeProperties

		/// <summary>
		/// Setting it refreshes the label range and repaints the whole parent chart, since graphs
		/// are drawn against it.
		/// </summary>
		[Category("Charting")]
		public ValueRange DisplayRange
		{
			get { return displayRange; }
			internal set
			{
				if (displayRange != value)
				{
					displayRange = value;
					OnDisplayRangeChanged();
				}
			}
		}
		public event EventHandler DisplayRangeChanged;


		/// <summary>
		/// Public, so it can be set directly while FixLabels keeps SetLabelRange from overwriting
		/// it.
		/// </summary>
		[Category("Charting")]
		public ValueRange LabelRange
		{
			get { return labelRange; }
			set
			{
				if (labelRange != value)
				{
					labelRange = value;
					OnLabelRangeChanged();
				}
			}
		}
		public event EventHandler LabelRangeChanged;


		/// <summary>
		/// Written by the extreme handlers and ReScale; each change runs PreSetDisplayRange.
		/// </summary>
		[Category("Charting")]
		public ValueRange ConnectedRange
		{
			get { return connectedRange; }
			internal set
			{
				if (connectedRange != value)
				{
					connectedRange = value;
					OnConnectedRangeChanged();
				}
			}
		}
		public event EventHandler ConnectedRangeChanged;


		/// <summary>
		/// Only used for display while Autoscale is false.
		/// </summary>
		[Category("Charting")]
		public ValueRange ManualRange
		{
			get { return manualRange; }
			set
			{
				if (manualRange != value)
				{
					manualRange = value;
					OnManualRangeChanged();
				}
			}
		}
		public event EventHandler ManualRangeChanged;

		#endregion

		#region LabelProperties

		/// <summary>
		/// Measured size of one sample label; it drives the preferred size and the count of ticks
		/// that fit.
		/// </summary>
		[Category("Charting")]
		internal Size LabelTextSize
		{
			get { return labelTextSize; }
			set
			{
				if (labelTextSize != value)
				{
					labelTextSize = value;
					OnLabelTextSizeChanged();
				}
			}
		}
		internal event EventHandler LabelTextSizeChanged;


		#endregion


		#region GridProperties

		/// <summary>
		/// Grid and SubGrid are stored and announced here. SubGrid must be set before logarithmic
		/// scaling, which writes its SubGridDivisions.
		/// </summary>
		[Category("Charting")]
		public IGrid Grid
		{
			get { return grid; }
			set
			{
				if (grid != value)
				{
					grid = value;
					OnGridChanged();
				}
			}
		}
		public event EventHandler GridChanged;


		[Category("Charting")]
		public ISubGrid SubGrid
		{
			get { return subGrid; }
			set
			{
				if (subGrid != value)
				{
					subGrid = value;
					OnSubGridChanged();
				}
			}
		}
		public event EventHandler SubGridChanged;

		#endregion

		#region ScalingProperties

		/// <summary>
		/// Collection whose graphs' extremes feed ConnectedRange.
		/// </summary>
		internal GraphCollection Graphs
		{
			get { return graphs; }
		}


		/// <summary>
		/// Switches the source of DisplayRange between ConnectedRange and ManualRange; the change
		/// triggers ReScale.
		/// </summary>
		[Category("Charting")]
		public bool Autoscale
		{
			get { return autoscale; }
			set
			{
				if (autoscale != value)
				{
					autoscale = value;
					OnAutoscaleChanged();
				}
			}
		}
		public event EventHandler AutoscaleChanged;


		/// <summary>
		/// Chooses how graph extremes become ConnectedRange and DisplayRange; see the extreme
		/// handlers and SetDisplayRange.
		/// </summary>
		[Category("Charting")]
		public ScaleModes ScaleMode
		{
			get { return scaleMode; }
			set
			{
				if (scaleMode != value)
				{
					scaleMode = value;
					OnScaleModeChanged();
				}
			}
		}
		public event EventHandler ScaleModeChanged;


		/// <summary>
		/// In logarithmic mode the ranges hold exponents: SetLabelText shows 10 raised to each tick
		/// value.
		/// </summary>
		[Category("Charting")]
		public bool Logarithmic
		{
			get { return logarithmic; }
			set
			{
				if (logarithmic != value)
				{
					logarithmic = value;
					OnLogarithmicChanged();
				}
			}
		}
		public event EventHandler LogarithmicChanged;


		/// <summary>
		/// While true, LabelRange stays where it is and no longer follows DisplayRange.
		/// </summary>
		[Category("Charting")]
		public bool FixLabels
		{
			get { return fixLables; }
			set
			{
				if (fixLables != value)
				{
					fixLables = value;
					OnFixlabelsChanged();
				}
			}
		}
		public event EventHandler FixlabelsChanged;

		#endregion

		#region FormatProperties

		[Category("Charting")]
		public LabelFormatType LabelFormatType
		{
			get { return labelFormatType; }
			set
			{
				if (labelFormatType != value)
				{
					labelFormatType = value;
					OnLabelFormatTypeChanged();
				}
			}
		}
		public event EventHandler LabelFormatTypeChanged;



		/// <summary>
		/// Null when the parent element is not a Chart.
		/// </summary>
		public Chart ParentChart
		{
			get { return Parent as Chart; }
		}




		[Category("Charting")]
		public int AutoScalePrecission
		{
			get { return autoScalePrecission; }
			set
			{
				if (autoScalePrecission != value)
				{
					autoScalePrecission = value;
					OnAutoScalePrecissionChanged();
				}
			}
		}
		public event EventHandler AutoScalePrecissionChanged;



		/// <summary>
		/// Built only by SetLabelFormat; a change pushes the format into every tick label.
		/// </summary>
		[Category("Charting")]
		internal LabelFormat LabelFormat
		{
			get { return labelFormat; }
			private set
			{
				if (labelFormat != value)
				{
					labelFormat = value;
					OnLabelFormatChanged();
				}
			}
		}
		/// <summary>
		/// The string is read by SetLabelFormat for DateTimeCustomFormat. This setter itself only
		/// reapplies the current LabelFormat to the labels, then remeasures and rewrites them.
		/// </summary>
		[Category("Charting")]
		public string DateTimeFormatString
		{
			get { return dateTimeFormatString; }
			set
			{
				if (dateTimeFormatString != value)
				{
					dateTimeFormatString = value;
					OnLabelFormatChanged();
				}
			}
		}
		public event EventHandler LabelFormatChanged;

		#endregion

		#region TitleLabelProperties

		/// <summary>
		/// Replacing the label recomputes the preferred size.
		/// </summary>
		[Category("Charting")]
		public TextLabel TitleLabel
		{
			get { return titleLabel; }
			set
			{
				if (titleLabel != value)
				{
					titleLabel = value;
					OnTitleLabelChanged();
				}
			}
		}
		public event EventHandler TitleLabelChanged;

		#endregion

		#region SettingProperties

		/// <summary>
		/// Used as the digit count n in the "Gn" numeric label format.
		/// </summary>
		[Category("Charting")]
		public int MinDecimalPlaces
		{
			get { return minDecimalPlaces; }
			set
			{
				if (minDecimalPlaces != value)
				{
					minDecimalPlaces = value;
					OnMinDecimalPlacesChanged();
				}
			}
		}
		public event EventHandler MinDecimalPlacesChanged;

		#endregion

		#endregion

		#region protected

		#region ValueChangedMethodes

		


		/// <summary>
		/// Handlers run before the pen and labels pick up the new colour; the repaint comes last.
		/// </summary>
		protected virtual void OnColorChanged()
		{
			if (ColorChanged != null)
			{
				ColorChanged(this, EventArgs.Empty);
			}
			this.linePen.Color = this.color;
			foreach (ValueLabel valueLabel in baseTickLabels)
			{
				valueLabel.Color = color;
			}
            this.Refresh();
		}

		/// <summary>
		/// Only the pen width changes here; label offsets that include lineWidth are recomputed on
		/// the next layout.
		/// </summary>
		protected virtual void OnLineWidthChanged()
		{
			if (LineWidthChanged != null)
			{
				LineWidthChanged(this, EventArgs.Empty);
			}
			this.linePen.Width = this.lineWidth;
			this.Refresh();
		}

		/// <summary>
		/// Recomputes what fits, then the visible count. Example: BaseTicks 10 with 6 possible
		/// gives 6 visible.
		/// </summary>
		protected virtual void OnBaseTicksChanged()
		{
			SetPossibleBaseTicks();

			if (!(baseTicks == visibleBaseTicks))
				SetVisibleBaseTicks();

			if (BaseTicksChanged != null)
			{
				BaseTicksChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Any change in available space re-derives the visible tick count.
		/// </summary>
		protected virtual void OnPossibleBaseTicksChanged()
		{
			SetVisibleBaseTicks();

			if (PossibleBaseTicksChanged != null)
			{
				PossibleBaseTicksChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Order matters: the point array and label list are resized first so SetTickLayout indexes
		/// valid entries. The display range is recomputed next because the tick count affects
		/// ScaleAutomat. Label values are written last.
		/// </summary>
		protected internal virtual void OnVisibleBaseTicksChanged()
		{
			this.AddRemoveTicksNLables();
			this.SetTickLayout();
			PreSetDisplayRange();

			SetLabelText();

			if (VisibleBaseTicksChanged != null)
			{
				VisibleBaseTicksChanged(this, EventArgs.Empty);
			}
			this.Refresh(ClientRectangle);
		}

		/// <summary>
		/// Every label gets the new font, and the sample label is remeasured because a size change
		/// alters the tick count.
		/// </summary>
		protected virtual void OnFontChanged()
		{
			foreach (ValueLabel valueLabel in baseTickLabels)
			{
				valueLabel.Font = font;
			}
			this.SetLabelTextSize();

			if (FontChanged != null)
			{
				FontChanged(this, EventArgs.Empty);
			}
			this.Refresh();
		}

		/// <summary>
		/// The label range is updated before listeners run, so they see consistent labels.
		/// </summary>
		protected internal virtual void OnDisplayRangeChanged()
		{
			SetLabelRange();

			if (DisplayRangeChanged != null)
			{
				DisplayRangeChanged(this, EventArgs.Empty);
			}
			if (ParentChart != null)
				ParentChart.Refresh();
		}

		/// <summary>
		/// The format is set before the text, because TimeSpan and DateTime formats depend on
		/// labelRange.
		/// </summary>
		protected virtual void OnLabelRangeChanged()
		{
			this.SetLabelFormat();
			this.SetLabelText();
			if (LabelRangeChanged != null)
			{
				LabelRangeChanged(this, EventArgs.Empty);
			}
			this.Refresh(this.ClientRectangle);
		}

		/// <summary>
		/// A new union of graph extremes may change what is displayed.
		/// </summary>
		protected virtual void OnConnectedRangeChanged()
		{
			this.PreSetDisplayRange();
			if (ConnectedRangeChanged != null)
			{
				ConnectedRangeChanged(this, EventArgs.Empty);
			}
		}

		protected virtual void OnManualRangeChanged()
		{
			PreSetDisplayRange();
			if (ManualRangeChanged != null)
			{
				ManualRangeChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// A different label size changes both the axis's preferred size and how many labels fit.
		/// </summary>
		protected internal virtual void OnLabelTextSizeChanged()
		{
			SetPreferredSize();
			SetPossibleBaseTicks();

			if (LabelTextSizeChanged != null)
			{
				LabelTextSizeChanged(this, EventArgs.Empty);
			}
		}

		protected virtual void OnGridChanged()
		{
			if (GridChanged != null)
			{
				GridChanged(this, EventArgs.Empty);
			}
		}

		protected virtual void OnSubGridChanged()
		{
			if (SubGridChanged != null)
			{
				SubGridChanged(this, EventArgs.Empty);
			}
		}


		/// <summary>
		/// Toggling recomputes the range from the graphs or from ManualRange.
		/// </summary>
		protected virtual void OnAutoscaleChanged()
		{
			this.ReScale();
			if (AutoscaleChanged != null)
			{
				AutoscaleChanged(this, EventArgs.Empty);
			}
		}

		protected virtual void OnScaleModeChanged()
		{
			this.ReScale();
			if (ScaleModeChanged != null)
			{
				ScaleModeChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Leaving logarithmic mode re-derives the visible tick count, because logarithmic scaling
		/// had set it from ScaleLogarithmic, and then recomputes the display range.
		/// </summary>
		protected virtual void OnLogarithmicChanged()
		{
			ReScale();
			if (!logarithmic)
			{
				this.SetVisibleBaseTicks();
				this.SetDisplayRange();
			}

			if (LogarithmicChanged != null)
			{
				LogarithmicChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Releasing fixed labels snaps LabelRange back to the current display range, or to the
		/// manual range without autoscale.
		/// </summary>
		protected virtual void OnFixlabelsChanged()
		{
			if (!fixLables)
			{
				this.ReScale();
				if (autoscale)
					this.LabelRange = displayRange;
				else
					this.LabelRange = manualRange;
			}
			if (FixlabelsChanged != null)
			{
				FixlabelsChanged(this, EventArgs.Empty);
			}
		}

		protected internal virtual void OnLabelFormatTypeChanged()
		{
			SetLabelFormat();
			if (LabelFormatTypeChanged != null)
			{
				LabelFormatTypeChanged(this, EventArgs.Empty);
			}
		}


		/// <summary>
		/// Precision only affects autoscaled ranges, so nothing is recomputed otherwise.
		/// </summary>
		protected internal virtual void OnAutoScalePrecissionChanged()
		{
			if (autoscale)
			{
				this.ReScale();
			}

			if (AutoScalePrecissionChanged != null)
			{
				AutoScalePrecissionChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Pushes the format into each label, then remeasures, since a longer sample can reduce the
		/// tick count, and rewrites the label values.
		/// </summary>
		protected internal virtual void OnLabelFormatChanged()
		{
			foreach (ValueLabel valueLabel in baseTickLabels)
			{
				valueLabel.LabelFormat = this.LabelFormat;
			}
			this.SetLabelTextSize();
			this.SetLabelText();
			if (LabelFormatChanged != null)
			{
				LabelFormatChanged(this, EventArgs.Empty);
			}
		}

		protected internal virtual void OnTitleLabelChanged()
		{
			SetPreferredSize();
			if (TitleLabelChanged != null)
			{
				TitleLabelChanged(this, EventArgs.Empty);
			}
		}

		protected internal virtual void OnMinDecimalPlacesChanged()
		{
			this.SetLabelFormat();
			if (MinDecimalPlacesChanged != null)
			{
				MinDecimalPlacesChanged(this, EventArgs.Empty);
			}
		}

		#endregion

		#region initializing

		/// <summary>
		/// Picks a label format from LabelFormatType; the third argument is a sample value for the
		/// format. Numeric types use "Gn" with minDecimalPlaces. TimeSpan compares labelRange.Max
		/// against fixed thresholds, and DateTime compares labelRange.Difference, using coarser
		/// formats for larger values. Example: a Difference above 600000000 but not above
		/// 6000000000 selects "HH:mm:ss".
		/// </summary>
		private void SetLabelFormat()
		{
			switch (LabelFormatType)
			{
				case LabelFormatType.NumericShort:
					this.LabelFormat = new LabelFormat(this.LabelFormatType, string.Format("G{0}", minDecimalPlaces), -0.123456);
					break;
				case LabelFormatType.NumericLarge:
					this.LabelFormat = new LabelFormat(this.LabelFormatType, string.Format("G{0}", minDecimalPlaces), -0.123456);
					break;
				case LabelFormatType.TimeSpan:
					// Thresholds are checked from smallest to largest, so the first one that Max
					// falls below wins.
					if (labelRange.Max < 10000000)
						this.LabelFormat = new LabelFormat(this.LabelFormatType, "{4:N2}ms", 2345600.0);
					else if (labelRange.Max < 600000000)
						this.LabelFormat = new LabelFormat(this.LabelFormatType, "{2:G2}" + decimalSeparator + "{3:D3}s", 598880000.0);
					else if (labelRange.Max < 36000000000)
						this.LabelFormat = new LabelFormat(this.LabelFormatType, "{1:G2}:{2:D2}m", 35990000000.0);
					else
						this.LabelFormat = new LabelFormat(this.LabelFormatType, "{0:G2}:{1:D2}h", 2159400000000.0);
					break;
				case LabelFormatType.DateTime:
					if (labelRange.Difference > 8640000000000)
						this.LabelFormat = new LabelFormat(this.LabelFormatType, "dd.MM.yyyy", 2987998880000.0);
					else if (labelRange.Difference > 864000000000)
						this.LabelFormat = new LabelFormat(this.LabelFormatType, "dd.MM.yyyy HH:mm", 2987998880000.0);
					else if (labelRange.Difference > 6000000000)
						this.LabelFormat = new LabelFormat(this.LabelFormatType, "HH:mm", 2987998880000.0);
					else if (labelRange.Difference > 600000000)
						this.LabelFormat = new LabelFormat(this.LabelFormatType, "HH:mm:ss", 2987998880000.0);
					else
						this.LabelFormat = new LabelFormat(this.LabelFormatType, "HH:mm:ss.fff", 2987998880000.0);
					break;
				case LabelFormatType.DateTimeCustomFormat:
					this.LabelFormat = new LabelFormat(this.LabelFormatType, dateTimeFormatString, 2987998880000.0);
					break;

				default:
					this.LabelFormat = new LabelFormat(this.LabelFormatType, string.Format("G{0}", minDecimalPlaces), -9.99987999999847E-219);
					break;
			}
		}

		/// <summary>
		/// Measures the format's sample string in the current font. For NumericLarge only the text
		/// before 'E' is measured and the height doubled, which reserves two lines. Without a host
		/// control, or while disposing, a fixed 100x17 is used.
		/// </summary>
		private void SetLabelTextSize()
		{
			if ((ParentControl != null) && (!Disposing))
			{
				using (Graphics g = ParentControl.CreateGraphics())
				{
					string check;
					SizeF size;
					if (labelFormat.Type == LabelFormatType.NumericLarge)
					{
						check = labelFormat.SampleString.Split('E')[0];
						size = g.MeasureString(check, this.Font);
						LabelTextSize = new Size((int)Math.Ceiling(size.Width), (int)Math.Ceiling(2 * size.Height));
					}
					else
					{
						size = g.MeasureString(labelFormat.SampleString, this.Font);
						LabelTextSize = new Size((int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height));
					}
				}
			}
			else
			{
				LabelTextSize = new Size(100, 17);
			}

		}

		/// <summary>
		/// Integer division: a 400 px wide axis with 60 px labels gives 6 possible ticks. A result
		/// of 0 is raised to 1 by the setter.
		/// </summary>
		private void SetPossibleBaseTicks()
		{
			switch (direction)
			{
				case Orientation.Horizontal:
					PossibleBaseTicks = (ClientRectangle.Width / LabelTextSize.Width);
					break;
				case Orientation.Vertical:
					PossibleBaseTicks = (ClientRectangle.Height / LabelTextSize.Height);
					break;
			}
		}

		/// <summary>
		/// Uses the smaller of the space limit and the requested count, never less than 1. Example:
		/// possible 6 and base 10 give 6.
		/// </summary>
		private void SetVisibleBaseTicks()
		{
			int preset = possibleBaseTicks < baseTicks ? possibleBaseTicks : baseTicks;
			if (preset < 1)
				preset = 1;

			this.VisibleBaseTicks = preset;
		}

		/// <summary>
		/// n intervals need n+1 tick marks and labels. Missing labels are created with the axis
		/// colour, font and format; extra ones are removed from the end, and their areas are
		/// repainted.
		/// </summary>
		private void AddRemoveTicksNLables()
		{
			this.tickLines = new PointF[(visibleBaseTicks + 1) * 2];
			this.tickLines.Initialize();
			while (baseTickLabels.Count < visibleBaseTicks + 1)
			{
				ValueLabel valueLabel = new ValueLabel();
				// Vertical axes right-align labels toward the axis line; horizontal axes centre
				// them under the tick.
				valueLabel.DrawStringFormat.Alignment = direction == Orientation.Vertical ? StringAlignment.Far : StringAlignment.Center;
				valueLabel.DrawStringFormat.LineAlignment = StringAlignment.Center;
				valueLabel.Color = this.color;
				valueLabel.Font = this.font;
				valueLabel.LabelFormat = labelFormat;
				this.baseTickLabels.Add(valueLabel);
			}
			while (baseTickLabels.Count > visibleBaseTicks + 1)
			{
				ValueLabel removee = baseTickLabels[baseTickLabels.Count - 1];
				baseTickLabels.Remove(removee);
				if (ParentControl != null)
					ParentControl.Invalidate(removee.ClientRectangle);
			}
		}

		/// <summary>
		/// Skipped while hidden; OnResize recomputes the layout later.
		/// </summary>
		private void SetTickLayout()
		{
			if (!Visible)
				return;

			switch (direction)
			{
				case Orientation.Horizontal:
					this.SetHorizontalBaseTicks();
					this.SetHorizontalBaseLabels();
					break;
				case Orientation.Vertical:
					this.SetVerticalBaseTicks();
					this.SetVerticalBaseLabels();
					break;
			}
		}

		/// <summary>
		/// With autoscale the range is only flagged and the host is notified, and Scale applies it
		/// when rescale is set. Without autoscale the manual range is applied at once.
		/// </summary>
		private void PreSetDisplayRange()
		{
			if (autoscale)
			{
				this.SetDisplayRangeOnInvalidation();
				if (ParentControl != null)
					ParentControl.InvokeDetermin();
			}
			else
			{
				this.SetDisplayRange();
			}
		}

		private void SetDisplayRangeOnInvalidation()
		{
			rescale = true;
		}

		/// <summary>
		/// Linear autoscale: the AutoGrow modes round via ScaleAutomat; MinMaxAbs makes the range
		/// symmetric; ZeroAutoGrowNShrink extends it to include zero before rounding; MinMax and
		/// MinMaxGrowOnly use ConnectedRange unchanged. Logarithmic: ScaleLogarithmic may change
		/// the tick count through ref, and that count becomes VisibleBaseTicks.
		/// </summary>
		private void SetDisplayRange()
		{
			double preset, presetMin, presetMax;
			int ticks;
			if (autoscale)
			{
				rescale = false;
				if (!logarithmic)
				{
					if ((this.scaleMode == ScaleModes.AutoGrowOnly) || (this.scaleMode == ScaleModes.AutoGrowNShrink))
						DisplayRange = ScaleAutomat.Scale(connectedRange, visibleBaseTicks, AutoScalePrecission, 1);
					else if (this.scaleMode == ScaleModes.MinMaxAbs)
					{
						// Example: connected [-3,7] gives preset 7 and display range [-7,7].
						preset = Math.Max(Math.Abs(connectedRange.Min), Math.Abs(connectedRange.Max));
						this.DisplayRange = new ValueRange(-preset, preset);
					}
					else if (this.scaleMode == ScaleModes.ZeroAutoGrowNShrink)
					{
						ValueRange zeroIncluder = new ValueRange(this.connectedRange);
						presetMin = zeroIncluder.Min;
						presetMax = zeroIncluder.Max;
						// Example: [2,9] becomes [0,9] and [-8,-1] becomes [-8,0]; a range that
						// already spans zero is kept.
						if (zeroIncluder.Min > 0)
							presetMin = 0;
						else if (zeroIncluder.Max < 0)
							presetMax = 0;
						zeroIncluder = new ValueRange(presetMin, presetMax);
						this.DisplayRange = ScaleAutomat.Scale(zeroIncluder, visibleBaseTicks, AutoScalePrecission, 1);
					}
					else
						DisplayRange = connectedRange;
				}
				else
				{
					// The autoscaled logarithmic tick count is capped by BaseTicks; the manual
					// branch below uses the possible count without that cap.
					ticks = possibleBaseTicks;
					if (ticks > baseTicks)
						ticks = baseTicks;
					DisplayRange = ScaleAutomat.ScaleLogarithmic(connectedRange, ref ticks);
					VisibleBaseTicks = ticks;
					// Integer subdivisions per tick: a difference of 6 over 3 ticks gives 2.
					SubGrid.SubGridDivisions = (int)DisplayRange.Difference / VisibleBaseTicks;
				}
			}
			else
			{
				if (logarithmic)
				{
					ticks = possibleBaseTicks;
					DisplayRange = ScaleAutomat.ScaleLogarithmic(this.manualRange, ref ticks);
					VisibleBaseTicks = ticks;
					SubGrid.SubGridDivisions = (int)DisplayRange.Difference / VisibleBaseTicks;
				}
				else
				{
					DisplayRange = this.manualRange;
				}
			}
		}

		/// <summary>
		/// Unless labels are fixed, labels always show exactly the displayed range.
		/// </summary>
		private void SetLabelRange()
		{
			if (!fixLables)
				this.LabelRange = this.displayRange;
		}

		/// <summary>
		/// Linear: label i gets min + i*difference/visible, and the last label is set to Max
		/// exactly; [0,10] with 4 ticks gives 0, 2.5, 5, 7.5, 10. Logarithmic: labels are powers of
		/// ten over an integer step; [-2,4] with 3 ticks gives step 2 and values 0.01, 1, 100 and
		/// 10000.
		/// </summary>
		private void SetLabelText()
		{
			if ((baseTickLabels != null) && (baseTickLabels.Count > 0))
			{
				int i;
				if (!this.logarithmic)
				{
					for (i = 0; i < visibleBaseTicks; i++)
					{
						// Relies on the label list holding visibleBaseTicks+1 entries, which
						// AddRemoveTicksNLables ensures.
						baseTickLabels[i].Value = (double)labelRange.Min + (double)(i * labelRange.Difference / visibleBaseTicks);
					}
					baseTickLabels[baseTickLabels.Count - 1].Value = labelRange.Max;
				}
				else
				{
					int Step = (int)(LabelRange.Difference / visibleBaseTicks);
					for (i = 0; i < this.visibleBaseTicks; i++)
					{
						baseTickLabels[i].Value = Math.Pow(10, labelRange.Min + i * Step);
					}
					baseTickLabels[baseTickLabels.Count - 1].Value = Math.Pow(10, labelRange.Max);
				}
			}
		}

		/// <summary>
		/// Ticks hang down from the top edge at equal spacing. A width of 300 with 6 intervals
		/// gives 7 ticks, 50 px apart.
		/// </summary>
		private void SetHorizontalBaseTicks()
		{
			float distance = (float)ClientRectangle.Width / (float)visibleBaseTicks;
			float y1 = ClientRectangle.Top;
			float y2 = ClientRectangle.Top + TICKLINEWIDTH;
			float x = ClientRectangle.Left;
			for (int i = 0; i <= visibleBaseTicks; i++)
			{
				float X = x + i * distance;
				this.tickLines[2 * i] = new PointF(X, y1);
				this.tickLines[2 * i + 1] = new PointF(X, y2);
			}
		}

		/// <summary>
		/// Ticks stick out left from the right edge, spaced from the top downward; the spacing is
		/// even, so they line up with the labels placed bottom-up.
		/// </summary>
		private void SetVerticalBaseTicks()
		{
			float distance = (float)ClientRectangle.Height / (float)visibleBaseTicks;
			float x1 = ClientRectangle.Right;
			float x2 = x1 - TICKLINEWIDTH;
			float y = ClientRectangle.Top;
			for (int i = 0; i <= visibleBaseTicks; i++)
			{
				float Y = y + i * distance;
				this.tickLines[2 * i] = new PointF(x2, Y);
				this.tickLines[2 * i + 1] = new PointF(x1, Y);
			}
		}

		/// <summary>
		/// Each label gets a cell one tick spacing wide that starts half a spacing left of its
		/// tick, centring the text on it. Labels sit below the tick and the line.
		/// </summary>
		private void SetHorizontalBaseLabels()
		{
			float distance = (float)ClientRectangle.Width / (float)visibleBaseTicks;
			float y = ClientRectangle.Top + TICKLINEWIDTH + lineWidth;
			float x = ClientRectangle.Left - distance / 2;
			for (int i = 0; i < baseTickLabels.Count; i++)
			{
				this.baseTickLabels[i].Location = new Point((int)(x + distance * i), (int)y);
				this.baseTickLabels[i].Size = new Size((int)distance, this.Font.Height);
			}
		}

		/// <summary>
		/// Labels run from the bottom up, so label 0 (the minimum) sits at the bottom. Each cell is
		/// one spacing tall and centred on its tick, and the width leaves room for the ticks, the
		/// line and an enabled title.
		/// </summary>
		private void SetVerticalBaseLabels()
		{
			float distance = (float)ClientRectangle.Height / (float)visibleBaseTicks;
			float y = ClientRectangle.Bottom - distance / 2;
			float x = ClientRectangle.Left;
			if (titleLabel.Enabled)
				x += titleLabel.Font.Height;
			float width = ClientRectangle.Width - TICKLINEWIDTH - lineWidth;
			if (titleLabel.Enabled)
				width -= titleLabel.Font.Height;
			for (int i = 0; i < baseTickLabels.Count; i++)
			{
				this.baseTickLabels[i].Location = new Point((int)x, (int)(y - i * distance));
				this.baseTickLabels[i].Size = new Size((int)width, (int)distance);
			}
		}


		#endregion

		/// <summary>
		/// Skipped while hidden, like the tick layout.
		/// </summary>
		private void SetBaseline()
		{
			if (!Visible)
				return;

			switch (direction)
			{
				case Orientation.Horizontal:
					this.SetBaseLineHorizontal();
					break;
				case Orientation.Vertical:
					this.SetBaseLineVertical();
					break;
			}
		}


		/// <summary>
		/// The horizontal base line runs along the top edge, where the ticks start.
		/// </summary>
		private void SetBaseLineHorizontal()
		{
			this.baseLine[0].X = ClientRectangle.Left;
			this.baseLine[0].Y = ClientRectangle.Top;
			this.baseLine[1].X = ClientRectangle.Right;
			this.baseLine[1].Y = ClientRectangle.Top;
		}

		/// <summary>
		/// The vertical base line runs along the right edge, next to the plot.
		/// </summary>
		private void SetBaseLineVertical()
		{
			this.baseLine[0].X = ClientRectangle.Right;
			this.baseLine[0].Y = ClientRectangle.Top;
			this.baseLine[1].X = ClientRectangle.Right;
			this.baseLine[1].Y = ClientRectangle.Bottom;
		}

		#region Scaling

		/// <summary>
		/// Applies a range deferred by PreSetDisplayRange; it does nothing when no rescale is
		/// pending.
		/// </summary>
		internal void Scale()
		{
			if (rescale)
			{
				this.SetDisplayRange();
			}

		}

		/// <summary>
		/// Without autoscale the manual range is shown, passing through ScaleLogarithmic in
		/// logarithmic mode. With autoscale and no graphs both ranges become empty. Otherwise the
		/// extremes of visible graphs along this axis's direction are merged into ConnectedRange,
		/// and the display range is set at once.
		/// </summary>
		public void ReScale()
		{
			if (!autoscale)
			{
				if (Logarithmic)
				{
					int intVisibleBaseTicks = possibleBaseTicks;
					DisplayRange = ScaleAutomat.ScaleLogarithmic(manualRange, ref intVisibleBaseTicks);
					VisibleBaseTicks = (int)intVisibleBaseTicks;
				}
				else
					this.DisplayRange = this.manualRange;
			}
			else
			{
				this.rescale = true;
				if (graphs.Count == 0)
				{
					this.ConnectedRange = new ValueRange();
					this.DisplayRange = new ValueRange();
				}
				else
				{
					ValueRange range;
					int i;
					double newMin;
					double newMax;
					if (this.direction == Orientation.Horizontal)
					{
						range = new ValueRange();
						for (i = 0; i < graphs.Count; i++)
						{
							if ((graphs[i]).Visible)
							{
								if (!this.Logarithmic)
								{
									if (! (graphs[i]).XExtreme.Empty)
									{
										if (range.Empty)
											range = new ValueRange(graphs[i].XExtreme);
										else
										{
											newMax = graphs[i].XExtreme.Max > range.Max ? graphs[i].XExtreme.Max : range.Max;
											newMin = graphs[i].XExtreme.Min < range.Min ? graphs[i].XExtreme.Min : range.Min;
											range = new ValueRange(newMin, newMax);
										}
									}
								}
								else
								{
									// For the first logarithmic graph, the bounds are ordered by
									// magnitude and made absolute, and zero becomes the lower
									// bound when the extreme spans zero. Example: [-100,5] swaps
									// to max -100 and min 5, then straddles zero, giving [0,100].
									if (range.Empty)
									{
										newMax = graphs[i].XExtreme.Max;
										newMin = graphs[i].XExtreme.Min;
										if (Math.Abs(newMax) < Math.Abs(newMin))
										{
											double ex = newMax;
											newMax = newMin;
											newMin = ex;
										}
										if ((graphs[i].XExtreme.Max > 0) && (graphs[i].XExtreme.Min < 0))
											newMin = 0;
										range = new ValueRange(Math.Abs(newMin), Math.Abs(newMax));
									}
									else if (!graphs[i].XExtreme.Empty)
									{
										newMax = 0;
										newMin = 0;
										if (Math.Abs(graphs[i].XExtreme.Min) < range.Min)
											newMin = Math.Abs(graphs[i].XExtreme.Min);
										else
											newMin = range.Min;
										if (Math.Abs(graphs[i].XExtreme.Max) > range.Max)
											newMax = Math.Abs(graphs[i].XExtreme.Max);
										else
											newMax = range.Max;
										if (newMax < newMin)
										{
											double ex = newMax;
											newMax = newMin;
											newMin = ex;
										}
										if ((graphs[i].XExtreme.Max > 0) && (graphs[i].XExtreme.Min < 0))
											newMin = 0;
										range = new ValueRange(newMin, newMax);
									}
								}
							}
						}
						// The ConnectedRange setter only flags a rescale under autoscale, so
						// SetDisplayRange is called directly to apply it now.
						this.ConnectedRange = new ValueRange(range);
						SetDisplayRange();
					}
					else
					{
						// Mirrors the horizontal branch using Y extremes.
						range = new ValueRange();
						for (i = 0; i < graphs.Count; i++)
						{
							if ((graphs[i]).Visible)
							{
								if (!this.Logarithmic)
								{
									if (!(graphs[i]).YExtreme.Empty)
									{
										if (range.Empty)
											range = new ValueRange(graphs[i].YExtreme);
										else
										{
											newMax = graphs[i].YExtreme.Max > range.Max ? graphs[i].YExtreme.Max : range.Max;
											newMin = graphs[i].YExtreme.Min < range.Min ? graphs[i].YExtreme.Min : range.Min;
											range = new ValueRange(newMin, newMax);
										}
									}
								}
								else
								{
									if (range.Empty)
									{
										newMax = graphs[i].YExtreme.Max;
										newMin = graphs[i].YExtreme.Min;
										if (Math.Abs(newMax) < Math.Abs(newMin))
										{
											double ex = newMax;
											newMax = newMin;
											newMin = ex;
										}
										if ((graphs[i].YExtreme.Max > 0) && (graphs[i].YExtreme.Min < 0))
											newMin = 0;
										range = new ValueRange(Math.Abs(newMin), Math.Abs(newMax));
									}
									else if (!graphs[i].YExtreme.Empty)
									{
										newMax = 0;
										newMin = 0;
										if (Math.Abs(graphs[i].YExtreme.Min) < range.Min)
											newMin = Math.Abs(graphs[i].YExtreme.Min);
										else
											newMin = range.Min;
										if (Math.Abs(graphs[i].YExtreme.Max) > range.Max)
											newMax = Math.Abs(graphs[i].YExtreme.Max);
										else
											newMax = range.Max;
										if (newMax < newMin)
										{
											double ex = newMax;
											newMax = newMin;
											newMin = ex;
										}
										if ((graphs[i].YExtreme.Max > 0) && (graphs[i].YExtreme.Min < 0))
											newMin = 0;
										range = new ValueRange(newMin, newMax);
									}
								}
							}
						}
						this.ConnectedRange = new ValueRange(range);
						this.SetDisplayRange();
					}
				}
			}
		}


		#endregion

		#region Layout

		/// <summary>
		/// A horizontal title fills a strip one font-height tall along the bottom edge; a vertical
		/// title fills a strip along the left edge.
		/// </summary>
		private void SetTitleLabel()
		{
			switch (direction)
			{
				case Orientation.Horizontal:
					this.SetTitleLabelHorizontal();
					break;
				case Orientation.Vertical:
					this.SetTitleLabelVertical();
					break;
			}
		}

		private void SetTitleLabelHorizontal()
		{
			titleLabel.Location = new Point(ClientRectangle.Left, ClientRectangle.Bottom - titleLabel.Font.Height);
			titleLabel.Size = new Size(ClientRectangle.Width, titleLabel.Font.Height);
		}

		private void SetTitleLabelVertical()
		{
			titleLabel.Location = ClientRectangle.Location;
			titleLabel.Size = new Size(titleLabel.Font.Height, ClientRectangle.Height);
		}


		#endregion

		#region Events

		/// <summary>
		/// Draws the base line and visibleBaseTicks+1 ticks, which needs tickLines to hold at least
		/// 2*(visibleBaseTicks+1) points.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			e.Graphics.DrawLines(this.linePen, this.baseLine);
			for (int i = 0; i <= visibleBaseTicks; i++)
			{
				e.Graphics.DrawLine(this.linePen, this.tickLines[2 * i], this.tickLines[2 * i + 1]);
			}
		}

		/// <summary>
		/// Order matters: remeasuring the label size can change PossibleBaseTicks and the visible
		/// ticks before the final tick and label layout.
		/// </summary>
		protected override void OnResize()
		{
			base.OnResize();
			this.SetBaseline();
			SetTitleLabel();
			SetLabelTextSize();
			SetPossibleBaseTicks();
			SetTickLayout();
		}

		/// <summary>
		/// Asks the chart's host control to relayout, so it depends on the axis being inside a
		/// Chart.
		/// </summary>
		protected override void OnVisibleChanged()
		{
			ParentChart.ParentControl.ReLayout();
			base.OnVisibleChanged();
		}

		protected override void OnEnabledChanged()
		{
			ParentChart.ParentControl.ReLayout();
			base.OnEnabledChanged();
		}

		protected override void SetPreferredSize()
		{
			int width = 0;
			int height = 0;
			if (this.direction == Orientation.Horizontal)
			{
				if (titleLabel.Enabled)
					height += titleLabel.Font.Height;
				height += labelTextSize.Height;
				width += labelTextSize.Width;
				height += TICKLINEWIDTH + lineWidth;
			}
			else
			{
				if (titleLabel.Enabled)
					width += titleLabel.Font.Height;
				height += labelTextSize.Height;
				width += labelTextSize.Width;
				width += TICKLINEWIDTH + lineWidth;
			}
			width += this.Margin.Horizontal;
			height += this.Margin.Vertical;

			if (!MinSize.IsEmpty)
			{
				if (height < MinSize.Height)
					height = MinSize.Height;
				if (width < MinSize.Width)
					width = MinSize.Width;
			}
			if (!MaxSize.IsEmpty)
			{
				if (height > MaxSize.Height)
					height = MaxSize.Height;
				if (width > MaxSize.Width)
					width = MaxSize.Width;
			}
			PreferredSize = new Size(width, height);
		}

		/// <summary>
		/// Disposes the graphs, each tick label and the owned font once. Clearing the label list
		/// raises CollectionCleared, which empties SubElements.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposed)
				return;

			if (disposing)
			{
				if (this.graphs != null)
				{
					graphs.Dispose();
					graphs = null;
				}
				if (this.baseTickLabels != null)
				{
					foreach (ValueLabel label in baseTickLabels)
					{
						label.Dispose();
					}
					baseTickLabels.Clear();
					baseTickLabels = null;
				}
				if (this.font != null)
				{
					this.font.Dispose();
					this.font = null;
				}
			}
			base.Dispose(disposing);
		}

		#endregion

		#endregion

		#region private fields

		private Orientation direction;

		#region AppearanceFields

		private Color color;
		private int lineWidth;


		#endregion


		/// <summary>
		/// baseTicks is the requested maximum, possibleBaseTicks the count that fits and
		/// visibleBaseTicks the count drawn.
		/// </summary>
		private int baseTicks;
		private int possibleBaseTicks;
		private int visibleBaseTicks;


		private Font font;



		#region AxisFields


		private Size labelTextSize;

		#endregion


		private IGrid grid;
		private ISubGrid subGrid;

		private GraphCollection graphs;

		private bool autoscale;
		private ScaleModes scaleMode;
		private bool logarithmic;
		private bool fixLables;

		private LabelFormatType labelFormatType;

		private LabelFormat labelFormat;

		private TextLabel titleLabel;
		#endregion
		/// <summary>
		/// Digit count used in the "Gn" numeric label formats.
		/// </summary>
		private int minDecimalPlaces = 6;
	}



}
