/*
 * Holds the display settings of one scope chart (colors, smoothing, zoom mode, stacked axes, strip
 * visibility, button and font sizes) and pushes each change onto the attached
 * ScopeViewControlChart. Each property setter stores a value only when it differs and then calls
 * its On...Changed method, which updates the parent chart's controls if a parent is attached and
 * then raises the matching event. Assigning ParentChart applies the whole style at once and
 * subscribes to ChartAdded, so charts created later get the same canvas color and zoom scaling.
 * Colors are serialized as ARGB ints, because the Color properties are excluded from XML.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.ComponentModel;

using TwinCAT.Scope2.Charting.ChartingBase;
using TwinCAT.Scope2.Communications;
using TwinCAT.Scope2.Tools;

namespace TwinCAT.Scope2.View.ScopeViewControlLib
{
	[Serializable, Browsable(true)]
	public class ChartStyle : ICloneable, IScopeChartStyle, ILayoutEvents
	{
		#region Public Interface
		#region Constructors
		public ChartStyle()
		{
			// The 16 slots start gray; ColorTable overwrites only slots 0 to 4, 8 and 9 once a
			// parent chart is attached, so the others stay gray.
			colorTable = new int[16];
			for(int i=0; i<colorTable.Length; i++)
			{
				colorTable[i] = ColorConversion.ColorToRGB(System.Drawing.Color.Gray);
			}
		}

		/// <summary>
		/// Copies through the property setters, so SmoothTime is clamped to at least 10 and a
		/// ButtonSize below 16 by 16 is ignored, keeping the default. No parent is attached yet, so
		/// no chart is touched.
		/// </summary>
		public ChartStyle(IScopeChartStyle ichart): this()
		{
			BackgroundColorValue  = ichart.BackgroundColorValue;
			BorderColorValue      = ichart.BorderColorValue;
			IsSmooth              = ichart.IsSmooth;
			SmoothTime            = ichart.SmoothTime;
			StackedYAxes          = ichart.StackedYAxes;
			VisibleTimestrip      = ichart.VisibleTimestrip;
			VisibleToolstrip      = ichart.VisibleToolstrip;
			YZoom                 = ichart.YZoom;
			BaseTime              = ichart.BaseTime;
			Comment               = ichart.Comment;
			ScaleOnZoom           = ichart.ScaleOnZoom;
			AutoStartOnRecord     = ichart.AutoStartOnRecord;
			ButtonSize            = ichart.ButtonSize;
			TimeStripFontSize     = ichart.TimeStripFontSize;
			ToolStripFontSize     = ichart.ToolStripFontSize;
			EnabledButtons        = ichart.EnabledButtons;
			// These two are written to the fields directly, so their change events do not fire
			// here.
			enabledTimeLabels     = ichart.EnabledTimeLabels;
			showName              = ichart.ShowName;
		}

		/// <summary>
		/// Setting ParentChart here runs OnParentChartChanged at once, so the new chart gets this
		/// style's defaults immediately.
		/// </summary>
		internal ChartStyle(ScopeViewControlChart parent): this()
		{
			ParentChart = parent;
		}
		#endregion //Constructors

		#region Chart Style Values

		[XmlIgnore]
		public ScopeViewControlChart ParentChart
		{
			get
			{
				return parentChart;
			}
			// Assigning the same chart again does nothing; a different non-null chart triggers a
			// full re-apply of the style.
			internal set
			{
				if(parentChart != value)
				{
					parentChart = value;
					OnParentChartChanged();
				}
			}
		}

		internal event EventHandler ParentChartChanged;
		/// <summary>
		/// Applies every stored setting to a newly attached chart, then raises ParentChartChanged
		/// even when the parent was set to null.
		/// </summary>
		protected virtual void OnParentChartChanged()
		{
			if( parentChart != null)
			{
				// listen for new charts added to the control
				parentChart.ChartControl.ChartAdded += new EventHandler<ChartElementEventArgs>(ChartControl_ChartAdded);
				// set default colors
				if(backgroundColor == Color.Plum)
					BackgroundColorValue = ColorTable[0];
				if(borderColor == Color.Plum)
					BorderColorValue = ColorTable[1];
				// set the chart background and border colors
				parentChart.ChartControl.BackColor = borderColor;
                parentChart.ChartControl.TitleLabel.Enabled = showName;
				parentChart.ChartControl.TitleLabel.Color = parentChart.XAxis.Style.Color;
				parentChart.ChartControl.TitleLabel.Text  = parentChart.Title;

				// set the background and scaling for each subchart
				foreach(Chart chart in parentChart.ChartControl.Charts)
				{
					InitChart(chart);
				}

				// set the strip visibility and layout
				parentChart.ChartPanel.ShowTimebar = visibleTimestrip;
				parentChart.ChartPanel.ShowToolbar = visibleToolStrip;

				parentChart.ChartPanel.ButtonSize = buttonSize;
				parentChart.ChartPanel.ToolStripFontSize = toolStripFontSize;
				parentChart.ChartPanel.TimeStripFontSize = timeStripFontSize;
				parentChart.ChartPanel.EnabledButtons = enabledButtons;
				parentChart.ChartPanel.EnabledTimeLabels = enabledTimeLabels;
			}

			if(ParentChartChanged != null)
			{
				ParentChartChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Runs for charts added after attachment, so they match the ones InitChart handled in
		/// OnParentChartChanged.
		/// </summary>
		private void ChartControl_ChartAdded(object sender, ChartElementEventArgs e)
		{
			InitChart(e.ChartElement as Chart);
		}

		[XmlIgnore]
		public Color BackgroundColor
		{
			get
			{
				return backgroundColor;
			}
			set
			{
				if(backgroundColor!= value)
				{
					backgroundColor = value;
					OnBackgroundColorChanged();
				}
			}
		}
		public event EventHandler BackgroundColorChanged;
		/// <summary>
		/// Repaints every sub-chart canvas and marks the chart as changed. It also raises
		/// ColorChanged, which is the only place that ILayoutEvents event is raised.
		/// </summary>
		protected virtual void OnBackgroundColorChanged()
		{
			if(parentChart != null)
			{
				// set the background and scaling for each subchart
				foreach(Chart chart in parentChart.ChartControl.Charts)
				{
					chart.Canvas.BackColor = backgroundColor;
				}
				parentChart.UnsavedChanges = true;
			}

			if(BackgroundColorChanged != null)
			{
				BackgroundColorChanged(this, EventArgs.Empty);
			}
			if(ColorChanged != null)
			{
				ColorChanged(this, EventArgs.Empty);
			}
		}
		/// <summary>
		/// The ARGB integer form that XML serialization stores, since BackgroundColor itself is
		/// marked XmlIgnore. Setting it goes through BackgroundColor, so change handling still
		/// runs.
		/// </summary>
		public int BackgroundColorValue
		{
			get
			{
				return this.BackgroundColor.ToArgb();
			}
			set
			{
				this.BackgroundColor = Color.FromArgb(value);
			}
		}

		[XmlIgnore]
		public Color BorderColor
		{
			get
			{
				return borderColor;
			}
			set
			{
				if( borderColor!= value )
				{
					borderColor = value;
					OnBorderColorChanged();
				}
			}
		}
		public event EventHandler BorderColorChanged;
		protected virtual void OnBorderColorChanged()
		{
			if(parentChart != null)
			{
				parentChart.ChartControl.BackColor = borderColor;
				parentChart.UnsavedChanges = true;
			}

			if(BorderColorChanged != null)
			{
				BorderColorChanged(this, EventArgs.Empty);
			}
		}
		/// <summary>
		/// Serialized ARGB form of BorderColor, routed through the Color property setter.
		/// </summary>
		public int BorderColorValue
		{
			get
			{
				return this.BorderColor.ToArgb();
			}
			set
			{
				this.BorderColor = Color.FromArgb(value);
			}
		}


		public bool IsSmooth
		{
			get
			{
				return isSmooth;
			}
			set
			{
				if(isSmooth != value)
				{
					isSmooth = value;
					OnIsSmoothChanged();
				}
			}
		}

		public event EventHandler IsSmoothChanged;
		/// <summary>
		/// Only marks the chart as changed and raises the event; nothing is redrawn here.
		/// </summary>
		protected virtual void OnIsSmoothChanged()
		{
			if(parentChart != null)
			{
				parentChart.UnsavedChanges = true;
			}
			if(IsSmoothChanged != null)
			{
				IsSmoothChanged(this, EventArgs.Empty);
			}
		}

		public int SmoothTime
		{
			get
			{
				return smoothTime;
			}
			// Values below 10 are raised to 10 before the comparison, so setting 3 on a style
			// already at 10 causes no event.
			set
			{
				if(value < 10)
					value = 10;
				if(smoothTime != value)
				{
					smoothTime = value;
					OnSmoothTimeChanged();
				}
			}
		}

		public event EventHandler SmoothTimeChanged;
		protected virtual void OnSmoothTimeChanged()
		{
			if(parentChart != null)
			{
				parentChart.UnsavedChanges = true;
			}
			if(SmoothTimeChanged != null)
			{
				SmoothTimeChanged(this, EventArgs.Empty);
			}
		}


		public bool YZoom
		{
			get
			{
				return yZoom;
			}
			set
			{
				if(yZoom != value)
				{
					yZoom = value;
					OnYZoomChanged();
				}
			}
		}

		public event EventHandler YZoomChanged;
		/// <summary>
		/// Rescales every Y axis and switches the active mouse mode between its X-only and XY
		/// forms.
		/// </summary>
		protected virtual void OnYZoomChanged()
		{
			if(parentChart != null)
			{
				// force axes to resize for the current chart height
				foreach(ScopeViewControlYAxis yAxis in parentChart.Axes)
				{
					yAxis.Style.Rescale();
				}
				// Update the mouse mode
				if(!yZoom)
				{
					if(parentChart.ChartOperating.ActiveMouseMode == MouseModes.ZOOM_XY)
						parentChart.ChartOperating.ActiveMouseMode = MouseModes.ZOOM_X;
					else if(parentChart.ChartOperating.ActiveMouseMode == MouseModes.PANNING_XY)
						parentChart.ChartOperating.ActiveMouseMode = MouseModes.PANNING_X;
				}
				else
				{
					if(parentChart.ChartOperating.ActiveMouseMode == MouseModes.ZOOM_X)
						parentChart.ChartOperating.ActiveMouseMode = MouseModes.ZOOM_XY;
					else if(parentChart.ChartOperating.ActiveMouseMode == MouseModes.PANNING_X)
						parentChart.ChartOperating.ActiveMouseMode = MouseModes.PANNING_XY;
				}
			}
			
			if(YZoomChanged != null)
			{
				YZoomChanged(this, EventArgs.Empty);
			}
		}


		/// <summary>
		/// Returns the same array each time. When a parent is attached it first refreshes slots
		/// from the scope's chart, cursor and axis color tables and from this style's own
		/// background and border colors.
		/// </summary>
		[XmlIgnore]
		public int[] ColorTable
		{
			get
			{
				if(parentChart != null)
				{
					colorTable[ 0] = parentChart.ParentScope.ChartColorTable[0].ToArgb();
					colorTable[ 1] = parentChart.ParentScope.ChartColorTable[1].ToArgb();
					colorTable[ 2] = parentChart.ParentScope.CursorColorTable[0].ToArgb();
					colorTable[ 3] = parentChart.ParentScope.CursorColorTable[1].ToArgb();
					colorTable[ 4] = parentChart.ParentScope.AxisColorTable[0].ToArgb();
					colorTable[ 8] = backgroundColor.ToArgb();
					colorTable[ 9] = borderColor.ToArgb();
				}
				return colorTable;
			}
		}

		
		public bool StackedYAxes
		{
			get
			{
				return stackedYAxes;
			}
			set
			{
				if(stackedYAxes != value)
				{
					stackedYAxes = value;
					OnStackedYAxesChanged();
				}
			}
		}
		public event EventHandler StackedYAxesChanged;
		/// <summary>
		/// Rebuilds the chart layout: the first step detaches every channel graph, the layout is
		/// merged or split, and then the graphs are inserted again.
		/// </summary>
		protected virtual void OnStackedYAxesChanged()
		{
			if(parentChart != null)
			{
				parentChart.UnsavedChanges = true;

				// remove the channels from old parent axis
				foreach(ScopeViewControlYAxis yAxis in parentChart.Axes)
				{
					// Graphs must be removed before their axes move, because reinsertion later
					// looks up each axis's chart again.
					foreach(ScopeViewControlChannel channel in yAxis.Channels)
					{
						channel.ChartChannel.YAxis.ParentChart.RemoveGraph(channel.ChartChannel);
					}
				}


				// Merging: with three charts of one Y axis each, chart 1's axis moves to chart 0
				// and chart 1 is removed, twice, leaving one chart with three axes.
				if(!stackedYAxes)
				{
					// remove extra charts and move axis to the first chart
					parentChart.ChartControl.Charts[0].XAxes[0].Visible = true;
					while(parentChart.ChartControl.Charts.Count > 1)
					{
						while(parentChart.ChartControl.Charts[1].YAxes.Count > 0)
						{
							Axis tempAxis = parentChart.ChartControl.Charts[1].YAxes[0];
							parentChart.ChartControl.Charts[1].YAxes.Remove(tempAxis);
							parentChart.ChartControl.Charts[0].YAxes.Add(tempAxis);
						}
						parentChart.ChartControl.Charts.Remove(parentChart.ChartControl.Charts[1]);
					}
				}
				else
				{
					// add charts
					while(parentChart.ChartControl.Charts[0].YAxes.Count > 1)
					{
						Chart newChart = parentChart.NewChart(-1);
						Axis tempAxis = parentChart.ChartControl.Charts[0].YAxes[1];
						parentChart.ChartControl.Charts[0].YAxes.Remove(tempAxis);
						newChart.YAxes.Add(tempAxis);
					}
				}
				// put channels back in the axes
				foreach(ScopeViewControlYAxis yAxis in parentChart.Axes)
				{
					foreach(ScopeViewControlChannel channel in yAxis.Channels)
					{
						// Each graph is inserted into the chart that now owns its Y axis, using
						// that chart's first X axis.
						channel.ChartChannel.YAxis.ParentChart.InsertGraph(channel.ChartChannel,
							channel.ChartChannel.YAxis.ParentChart.XAxes[0],
							channel.ChartChannel.YAxis);
					}
				}
			}
			if(StackedYAxesChanged != null)
			{
				StackedYAxesChanged(this, EventArgs.Empty);
			}
		}


		public bool VisibleToolstrip
		{
			get
			{
				return visibleToolStrip;
			}
			set
			{
				if(visibleToolStrip != value)
				{
					visibleToolStrip = value;
					OnVisibleToolstripChanged();
				}
			}
		}
		public event EventHandler VisibleToolstripChanged;
		/// <summary>
		/// Shows or hides the toolbar on the chart panel and marks the chart as changed.
		/// </summary>
		protected virtual void OnVisibleToolstripChanged()
		{
			if(parentChart != null)
			{
				parentChart.ChartPanel.ShowToolbar = visibleToolStrip;
				parentChart.UnsavedChanges = true;
			}
			if(VisibleToolstripChanged != null)
			{
				VisibleToolstripChanged(this, EventArgs.Empty);
			}
		}
		public bool VisibleTimestrip
		{
			get
			{
				return visibleTimestrip;
			}
			set
			{
				if(visibleTimestrip != value)
				{
					visibleTimestrip = value;
					OnVisibleTimestripChanged();
				}
			}
		}
		public event EventHandler VisibleTimestripChanged;
		/// <summary>
		/// Shows or hides the time bar on the chart panel and marks the chart as changed.
		/// </summary>
		protected virtual void OnVisibleTimestripChanged()
		{
			if(parentChart != null)
			{
				parentChart.ChartPanel.ShowTimebar = visibleTimestrip;
				parentChart.UnsavedChanges = true;
			}
			if(VisibleTimestripChanged != null)
			{
				VisibleTimestripChanged(this, EventArgs.Empty);
			}
		}

		public bool AutoStartOnRecord
		{
			get
			{
				return autoStartOnRecord;
			}
			set
			{
				if(autoStartOnRecord != value)
				{
					autoStartOnRecord = value;
					OnAutoStartOnRecordChanged();
				}
			}
		}
		public event EventHandler AutoStartOnRecordChanged;
		/// <summary>
		/// Raises the event only; the parent chart is neither touched nor marked as changed.
		/// </summary>
		protected internal virtual void OnAutoStartOnRecordChanged()
		{
			if(AutoStartOnRecordChanged != null)
			{
				AutoStartOnRecordChanged(this, EventArgs.Empty);
			}
		}

		public long BaseTime
		{
			get
			{
				return baseTime;
			}
			set
			{
				if(baseTime != value)
				{
					baseTime = value;
					OnBaseTimeChanged();
				}
			}
		}
		public event EventHandler BaseTimeChanged;
		/// <summary>
		/// Raises the event only, with no update to the parent chart.
		/// </summary>
		protected internal virtual void OnBaseTimeChanged()
		{
			if(BaseTimeChanged != null)
			{
				BaseTimeChanged(this, EventArgs.Empty);
			}
		}
		public string Comment
		{
			get
			{
				return comment;
			}
			set
			{
				if(comment != value)
				{
					comment = value;
					OnCommentChanged();
				}
			}
		}
		public event EventHandler CommentChanged;
		protected internal virtual void OnCommentChanged()
		{
			if(parentChart != null)
			{
				parentChart.UnsavedChanges = true;
			}
			if(CommentChanged != null)
			{
				CommentChanged(this, EventArgs.Empty);
			}
		}

		public bool ScaleOnZoom
		{
			get
			{
				return scaleOnZoom;
			}
			set
			{
				if(scaleOnZoom != value)
				{
					scaleOnZoom = value;
					OnScaleOnZoomChanged();
				}
			}
		}
		public event EventHandler ScaleOnZoomChanged;
		/// <summary>
		/// Copies the flag to every existing sub-chart; charts added later receive it through
		/// InitChart.
		/// </summary>
		protected internal virtual void OnScaleOnZoomChanged()
		{
			if(parentChart != null)
			{
				// set the scaling for each subchart
				foreach(Chart chart in parentChart.ChartControl.Charts)
				{
					chart.ScaleAfterZoom = scaleOnZoom;
				}
			}

			if(ScaleOnZoomChanged != null)
			{
				ScaleOnZoomChanged(this, EventArgs.Empty);
			}
		}

		public System.Drawing.Size ButtonSize
		{
			get
			{
				return buttonSize;
			}
			set
			{
				// Sizes narrower or shorter than 16 pixels are dropped silently, leaving the
				// current size unchanged.
				if(value.Width < 16 || value.Height < 16)
					return;
				if(buttonSize != value)
				{
					buttonSize = value;
					OnButtonSizeChanged();
				}
			}
		}
		public event EventHandler ButtonSizeChanged;
		/// <summary>
		/// Pushes the size to the chart panel; the chart is not marked as changed.
		/// </summary>
		protected internal virtual void OnButtonSizeChanged()
		{
			if(parentChart != null)
			{
				parentChart.ChartPanel.ButtonSize = buttonSize;
			}
			if(ButtonSizeChanged != null)
			{
				ButtonSizeChanged(this, EventArgs.Empty);
			}
		}

		public float ToolStripFontSize
		{
			get
			{
				return toolStripFontSize;
			}
			set
			{
				if(toolStripFontSize != value)
				{
					toolStripFontSize = value;
					OnToolStripFontSizeChanged();
				}
			}
		}
		public event EventHandler ToolStripFontSizeChanged;
		/// <summary>
		/// Pushes the font size to the chart panel without marking the chart as changed.
		/// </summary>
		protected internal virtual void OnToolStripFontSizeChanged()
		{
			if(parentChart != null)
			{
				parentChart.ChartPanel.ToolStripFontSize = toolStripFontSize;
			}

			if(ToolStripFontSizeChanged != null)
			{
				ToolStripFontSizeChanged(this, EventArgs.Empty);
			}
		}

		public float TimeStripFontSize
		{
			get
			{
				return timeStripFontSize;
			}
			set
			{
				if(timeStripFontSize != value)
				{
					timeStripFontSize = value;
					OnTimeStripFontSizeChanged();
				}
			}
		}
		public event EventHandler TimeStripFontSizeChanged;
		/// <summary>
		/// Pushes the time strip font size to the chart panel without marking the chart as changed.
		/// </summary>
		protected internal virtual void OnTimeStripFontSizeChanged()
		{
			if(parentChart != null)
			{
				parentChart.ChartPanel.TimeStripFontSize = timeStripFontSize;
			}

			if(TimeStripFontSizeChanged != null)
			{
				TimeStripFontSizeChanged(this, EventArgs.Empty);
			}
		}

		public ButtonsEnabled EnabledButtons
		{
			get
			{
				return enabledButtons;
			}
			set
			{
				if(enabledButtons != value)
				{
					enabledButtons = value;
					OnEnabledButtonsChanged();
				}
			}
		}

		public event EventHandler EnabledButtonsChanged;
		/// <summary>
		/// Passes the enabled-button set to the chart panel.
		/// </summary>
		protected internal virtual void OnEnabledButtonsChanged()
		{
			if(parentChart != null)
			{
				parentChart.ChartPanel.EnabledButtons = enabledButtons;
			}
			if(EnabledButtonsChanged != null)
			{
				EnabledButtonsChanged(this , EventArgs.Empty);
			}
		}

		public TimesEnabled EnabledTimeLabels
		{
			get
			{
				return enabledTimeLabels;
			}
			set
			{
				if(enabledTimeLabels != value)
				{
					enabledTimeLabels = value;
					OnEnabledTimeLabelsChanged();
				}
			}
		}

		public event EventHandler EnabledTimeLabelsChanged;
		/// <summary>
		/// Passes the enabled time labels to the chart panel.
		/// </summary>
		protected internal virtual void OnEnabledTimeLabelsChanged()
		{
			if(parentChart != null)
			{
				parentChart.ChartPanel.EnabledTimeLabels = enabledTimeLabels;
			}
			if(EnabledTimeLabelsChanged != null)
			{
				EnabledTimeLabelsChanged(this, EventArgs.Empty);
			}
		}

		public bool ShowName
		{
			get
			{
				return showName;
			}
			set
			{
				if(showName != value)
				{
					showName = value;
					OnShowNameChanged();
				}
			}
		}

		public event EventHandler ShowNameChanged;
		/// <summary>
		/// Refreshes the title text and color along with its visibility, so a title changed since
		/// attachment is shown current.
		/// </summary>
		protected internal virtual void OnShowNameChanged()
		{
			if(parentChart != null)
			{
				parentChart.ChartControl.TitleLabel.Text = parentChart.Title;
				parentChart.ChartControl.TitleLabel.Color = parentChart.XAxis.Style.Color;
				parentChart.ChartControl.TitleLabel.Enabled = showName;
			}
			if(ShowNameChanged != null)
			{
				ShowNameChanged(this , EventArgs.Empty);
			}
		}
										
		#endregion //Properties

		/// <summary>
		/// Shows as the parent chart's name followed by ".Style" when attached, otherwise as the
		/// default type name.
		/// </summary>
		public override string ToString()
		{
			if(parentChart == null)
				return base.ToString();
			return parentChart.Name + ".Style";
		}
		#endregion // Public Interface

		/// <summary>
		/// Requires parentChart to be set, because it asks the chart's operating object to re-apply
		/// the active mouse mode after setting the canvas color and zoom scaling.
		/// </summary>
		private void InitChart(Chart c)
		{

			c.Canvas.BackColor = backgroundColor;
			c.ScaleAfterZoom = scaleOnZoom;

			parentChart.ChartOperating.OnActiveMouseModeChanged();
		}

		#region ICloneable Members

		/// <summary>
		/// Goes through the copy constructor, so the clone has no parent chart and no subscribers.
		/// </summary>
		public object Clone()
		{
			ChartStyle c = new ChartStyle(this);
			return c;
		}

		#endregion

		#region IScopeStyled members
		[XmlIgnore]
		public IScopeStyled ParentScopeStyled
		{
			get
			{
				return this.ParentChart;
			}
		}
		#endregion

		#region ILayoutEvents Members
		// one color/event is all we need for charts
		Color ILayoutEvents.Color
		{
			get
			{
				return this.BackgroundColor;
			}
			set
			{
				this.BackgroundColor = value;
			}
		}
		public event EventHandler ColorChanged;
		#endregion

		/// <summary>
		/// Copies settings through the setters, so only values that differ fire events and update
		/// the chart. IsSmooth, SmoothTime and Comment are not copied. StackedYAxes can rebuild the
		/// chart layout here.
		/// </summary>
		public void ApplyStyle(ChartStyle chartStyle)
		{
			AutoStartOnRecord  = chartStyle.AutoStartOnRecord;
			BackgroundColor    = chartStyle.BackgroundColor;
			BaseTime           = chartStyle.BaseTime;
			BorderColor        = chartStyle.borderColor;
			ButtonSize         = chartStyle.ButtonSize;
			EnabledButtons     = chartStyle.EnabledButtons;
			EnabledTimeLabels  = chartStyle.EnabledTimeLabels;
			ScaleOnZoom        = chartStyle.ScaleOnZoom;
			ShowName           = chartStyle.ShowName;
			StackedYAxes       = chartStyle.StackedYAxes;
			TimeStripFontSize  = chartStyle.TimeStripFontSize;
			ToolStripFontSize  = chartStyle.ToolStripFontSize;
			VisibleTimestrip   = chartStyle.VisibleTimestrip;
			VisibleToolstrip   = chartStyle.VisibleToolstrip;
			YZoom              = chartStyle.YZoom;
		}

		#region Variables
		// Chart style values.
		private ScopeViewControlChart parentChart;
		private int[] colorTable;
		/// <summary>
		/// Plum marks a color not yet chosen; OnParentChartChanged replaces it from ColorTable.
		/// </summary>
		private Color backgroundColor = Color.Plum;
		private Color borderColor = Color.Plum;
		private bool isSmooth;
		private int smoothTime = 100;
		private bool yZoom = true;
		private bool stackedYAxes = false;
		private bool visibleToolStrip = true;
		private bool visibleTimestrip = true;
		private bool autoStartOnRecord = true;
		private long baseTime = 100000000;
		private string comment;
		private bool scaleOnZoom = true;


		/// <summary>
		/// Matches the 16-pixel minimum that the ButtonSize setter enforces.
		/// </summary>
		private Size buttonSize = new Size(16, 16);
		private float toolStripFontSize;
		private float timeStripFontSize;
		



		private bool showName;
		
		private ButtonsEnabled enabledButtons = ButtonsEnabled.All;
		private TimesEnabled enabledTimeLabels = TimesEnabled.All;
		#endregion //Variables

	}
}
