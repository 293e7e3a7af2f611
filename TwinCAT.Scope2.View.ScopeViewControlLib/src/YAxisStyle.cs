using System;

using TwinCAT.Scope2.Charting.ChartingBase;
using TwinCAT_Ads = TwinCAT.Scope2.Communications;

using System.Drawing;
using System.Xml.Serialization;

namespace TwinCAT.Scope2.View.ScopeViewControlLib {
    #region YaxisStyle
    /// <include file='NETClasses.xml' path='ScopeViewControlLib/Class[@Name="YAxisStyle"]/Docs/*'/>
    [Serializable]
    public class YAxisStyle : ICloneable, TwinCAT_Ads.IScopeYAxisStyle, ILayoutEvents {

        /// <summary>
        /// Initializes a new instance of the <see cref="YAxisStyle"/> class.
        /// </summary>
        public YAxisStyle() {
            // Sixteen gray entries serve as the colour table while no parent axis exists to supply
            // the scope colours.
            colorTable = new int[16];
            for (int i = 0; i < colorTable.Length; i++)
                colorTable[i] = Color.Gray.ToArgb();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="YAxisStyle"/> class.
        /// </summary>
        /// <param name="iaxis">The iaxis.</param>
        public YAxisStyle(TwinCAT_Ads.IScopeYAxisStyle iaxis)
            : this() {
            // Every value goes through its property setter, so the clamps to at least 1 for ticks,
            // widths and subdivisions apply to copied values too. No parent is set yet, so nothing
            // is pushed to a chart here.
            Enabled = iaxis.Enabled;
            AutoScale = iaxis.AutoScale;
            // AxisMax is copied before AxisMin; both only store values here because there is no
            // parent axis.
            AxisMax = iaxis.AxisMax;
            AxisMin = iaxis.AxisMin;
            ColorValue = iaxis.ColorValue;
            LineWidth = iaxis.LineWidth;
            ShowCursorValue = iaxis.ShowCursorValue;
            Ticks = iaxis.Ticks;
            UseGrid = iaxis.UseGrid;
            GridColorValue = iaxis.GridColorValue;
            GridLineWidth = iaxis.GridLineWidth;
            UseSubGrid = iaxis.UseSubGrid;
            SubDivisions = iaxis.SubDivisions;
            Logarithmic = iaxis.Logarithmic;
            Comment = iaxis.Comment;
            ShowName = iaxis.ShowName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="YAxisStyle"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        internal YAxisStyle(ScopeViewControlYAxis parent)
            : this() {
            ParentAxis = parent;
        }

        #region YAxisStyle interface
        #region parentAxis
        private ScopeViewControlYAxis parentAxis;
        /// <summary>
        /// Gets or sets the parent axis.
        /// </summary>
        /// <value>The parent axis.</value>
        [XmlIgnore]
        public ScopeViewControlYAxis ParentAxis {
            get { return parentAxis; }
            internal set {
                if (parentAxis != value) {
                    parentAxis = value;
                    OnParentAxisChanged();
                }
            }
        }
        internal event EventHandler ParentAxisChanged;

        private void ChartAxis_ParentChanged(object sender, EventArgs e) {
            try {
                // Only the chart axis of the current parent is handled; events from an axis this
                // style was attached to earlier are ignored. An axis without a chart has nothing
                // to draw on yet.
                if (sender !=  parentAxis.ChartAxis) return;
                if (parentAxis.ChartAxis.ParentChart == null ) return;
                // Any failure while re-applying the settings is swallowed, so a half-built chart
                // cannot break the parent change.
                InitChartAxis();
            }
            catch (Exception) {
                
            }
        }


        /// <summary>
        /// Called when [parent axis changed].
        /// </summary>
        protected virtual void OnParentAxisChanged() {
            if (parentAxis != null) {
                // init new colors
                if (color == Color.Plum)
                    Color = Color.FromArgb(ColorTable[0]);
                if (gridColor == Color.Plum)
                    GridColor = Color.FromArgb(ColorTable[0]);
                InitChartAxis();
                // The handler re-applies every stored setting whenever the drawn axis is moved to
                // another chart, so the chart keeps this style after re-parenting. The
                // subscription is added on every parent change and is not removed here.
                parentAxis.ChartAxis.ParentChanged += new EventHandler(ChartAxis_ParentChanged);
            }
            // ok
            if (ParentAxisChanged != null) ParentAxisChanged(this, EventArgs.Empty);
        }
        #endregion

        #region Enabled
        private bool enabled = true;
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="YAxisStyle"/> is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        public bool Enabled {
            get { return enabled; }
            set {
                if (enabled != value) {
                    enabled = value;
                    OnEnabledChanged();
                }
            }
        }
        /// <summary>
        /// Occurs when [enabled changed].
        /// </summary>
        public event EventHandler EnabledChanged;

        /// <summary>
        /// Called when [enabled changed].
        /// </summary>
        protected internal virtual void OnEnabledChanged() {
            if (parentAxis != null) {
                parentAxis.ChartAxis.Enabled = enabled;
                parentAxis.UnsavedChanges = true;
            }
            // ok
            if (EnabledChanged != null) EnabledChanged(this, EventArgs.Empty);
        }
        #endregion

        #region Color
        private Color color = Color.Plum;
        /// <summary>
        /// Gets or sets the color.
        /// </summary>
        /// <value>The color.</value>
        [XmlIgnore]
        public Color Color {
            get { return color; }
            set {
                if (color != value) {
                    color = value;
                    OnColorChanged();
                }
            }
        }

        /// <summary>
        /// Occurs when [color changed].
        /// </summary>
        public event EventHandler ColorChanged;

        /// <summary>
        /// Called when [color changed].
        /// </summary>
        protected virtual void OnColorChanged() {
            if (parentAxis != null) {
                parentAxis.ChartAxis.Color = color;
                parentAxis.UnsavedChanges = true;
                // also set title color
                parentAxis.ChartAxis.TitleLabel.Color = color;
            }
            // ok
            if (ColorChanged != null) ColorChanged(this, EventArgs.Empty);
        }
        /// <summary>
        /// Gets or sets the color value.
        /// </summary>
        /// <value>The color value.</value>
        public int ColorValue {
            // The ARGB integer form is what gets serialized, since the Color property itself is
            // excluded from XML.
            get { return Color.ToArgb(); }
            set { Color = Color.FromArgb(value); }
        }
        #endregion

        #region UseGrid
        private bool useGrid = true;
        /// <summary>
        /// Determines whether [uses values grid].
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if [uses values grid]; otherwise, <c>false</c>.
        /// </returns>
        public bool UseGrid {
            get { return useGrid; }
            set {
                if (useGrid != value) {
                    useGrid = value;
                    OnuseGridChanged();
                }
            }
        }
        /// <summary>
        /// Occurs when [use grid changed].
        /// </summary>
        public event EventHandler useGridChanged;

        /// <summary>
        /// Called when [use grid changed].
        /// </summary>
        protected virtual void OnuseGridChanged() {
            if (parentAxis != null) {
                parentAxis.ChartAxis.Grid.Visible = useGrid;
                parentAxis.UnsavedChanges = true;
            }
            // ok
            if (useGridChanged != null) useGridChanged(this, EventArgs.Empty);
        }
        #endregion

        #region Ticks
        private int ticks = 10;
        /// <summary>
        /// Gets or sets the ticks.
        /// </summary>
        /// <value>The ticks.</value>
        public int Ticks {
            get { return ticks; }
            set {
                // Values below 1 are clamped to 1; for example 0 or -5 become 1, so the axis
                // always has at least one base tick.
                if (value < 1) value = 1;
                if (ticks != value) {
                    ticks = value;
                    OnTicksChanged();
                }
            }
        }
        /// <summary>
        /// Occurs when [ticks changed].
        /// </summary>
        public event EventHandler TicksChanged;

        /// <summary>
        /// Called when [ticks changed].
        /// </summary>
        protected virtual void OnTicksChanged() {
            if (parentAxis != null) {
                parentAxis.ChartAxis.BaseTicks = ticks;
                parentAxis.UnsavedChanges = true;
            }
            // ok
            if (TicksChanged != null) TicksChanged(this, EventArgs.Empty);
        }
        #endregion

        #region LineWidth

        private int lineWidth = 1;
        /// <summary>
        /// Gets or sets the width of the line.
        /// </summary>
        /// <value>The width of the line.</value>
        public int LineWidth {
            get { return lineWidth; }
            set {
                // Widths below 1 are raised to 1 so the axis line stays visible.
                if (value < 1) value = 1;
                if (lineWidth != value) {
                    lineWidth = value;
                    OnLineWidthChanged();
                }
            }
        }
        /// <summary>
        /// Occurs when [line width changed].
        /// </summary>
        public event EventHandler LineWidthChanged;

        /// <summary>
        /// Called when [line width changed].
        /// </summary>
        protected virtual void OnLineWidthChanged() {
            if (parentAxis != null) {
                parentAxis.ChartAxis.LineWidth = lineWidth;
                parentAxis.UnsavedChanges = true;
            }
            // ok
            if (LineWidthChanged != null) LineWidthChanged(this, EventArgs.Empty);
        }
        #endregion

        #region Autoscale
        private bool autoscale = true;
        /// <summary>
        /// Determines whether [is autoscaling].
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if [is autoscaling]; otherwise, <c>false</c>.
        /// </returns>
        public bool AutoScale {
            get { return autoscale; }
            set {
                if (autoscale != value) {
                    autoscale = value;
                    OnAutoscaleChanged();
                }
            }
        }
        /// <summary>
        /// Occurs when [autoscale changed].
        /// </summary>
        public event EventHandler AutoscaleChanged;

        /// <summary>
        /// Called when [autoscale changed].
        /// </summary>
        protected virtual void OnAutoscaleChanged() {
            if (parentAxis != null) {
                parentAxis.UnsavedChanges = true;
                // activate growonly on all charts cept when this is false
                if (autoscale) {
                    foreach (ScopeViewControlChannel c in parentAxis.Channels)
                        c.ChartChannel.YGrowOnly = true;

                    // The scale mode is set before the autoscale flag, matching the order used in
                    // the manual branch.
                    parentAxis.ChartAxis.ScaleMode = ScaleModes.AutoGrowOnly;
                    parentAxis.ChartAxis.Autoscale = autoscale;
                }
                else {
                    // A manual range of 0..0 means no range was ever set, so the current display
                    // range is taken over. The backing fields are written directly, so no AxisMin
                    // or AxisMax change events fire and the chart is not rescaled twice.
                    if(axisMax == 0 && axisMin == 0 ) {
                        axisMin = parentAxis.ChartAxis.DisplayRange.Min;
                        axisMax = parentAxis.ChartAxis.DisplayRange.Max;
                        parentAxis.ChartAxis.ManualRange = new ValueRange(axisMin, axisMax);
                    }
                    // Manual scaling switches off grow-only so that channels follow the fixed
                    // range.
                    foreach (ScopeViewControlChannel c in parentAxis.Channels)
                        c.ChartChannel.YGrowOnly = false;
                    parentAxis.ChartAxis.ScaleMode = ScaleModes.MinMax;
                    parentAxis.ChartAxis.Autoscale = autoscale;
                    
                }
                // Changing the scaling mode requires the chart to determine its layout again.
                parentAxis.ParentChart.ChartControl.ForceDetermin();
            }
            // ok
            if (AutoscaleChanged != null) AutoscaleChanged(this, EventArgs.Empty);
        }
        #endregion

        #region MinVal
        private double axisMin;
        /// <summary>
        /// Gets or sets the min val.
        /// </summary>
        /// <value>The min val.</value>
        public double AxisMin {
            get { return axisMin; }
            set {
                if (axisMin != value) {
                    axisMin = value;
                    OnAxisMinChanged();
                }
            }
        }
        /// <summary>
        /// Occurs when [min val changed].
        /// </summary>
        public event EventHandler AxisMinChanged;

        /// <summary>
        /// Called when [min val changed].
        /// </summary>
        protected virtual void OnAxisMinChanged() {
            if (parentAxis != null) {
                // Both ends are sent together, so while editing a range the axis may briefly
                // receive a minimum above the maximum.
                parentAxis.ChartAxis.ManualRange = new ValueRange(axisMin, axisMax);
                parentAxis.ParentChart.ChartControl.ForceDetermin();

                parentAxis.UnsavedChanges = true;
            }
            // ok
            if (AxisMinChanged != null) AxisMinChanged(this, EventArgs.Empty);
        }
        #endregion

        #region MaxVal
        private double axisMax;
        /// <summary>
        /// Gets or sets the max val.
        /// </summary>
        /// <value>The max val.</value>
        public double AxisMax {
            get { return axisMax; }
            set {
                if ( axisMax != value ) {
                    axisMax = value;
                    OnAxisMaxChanged();
                }
            }
        }
        /// <summary>
        /// Occurs when [max val changed].
        /// </summary>
        public event EventHandler AxisMaxChanged;

        /// <summary>
        /// Called when [max val changed].
        /// </summary>
        protected virtual void OnAxisMaxChanged() {
            if (parentAxis != null) {
                // Same pairing as for the minimum: the range is rebuilt from both stored ends.
                parentAxis.ChartAxis.ManualRange = new ValueRange(axisMin, axisMax);
                parentAxis.ParentChart.ChartControl.ForceDetermin();

                parentAxis.UnsavedChanges = true;
            }
            // ok
            if (AxisMaxChanged != null) AxisMaxChanged(this, EventArgs.Empty);
        }
        #endregion

        #region ColorTable

        private int[] colorTable;
        /// <summary>
        /// Gets the color table.
        /// </summary>
        /// <value>The color table.</value>
        [XmlIgnore]
        public int[] ColorTable {
            get {
                if (parentAxis != null) {
                    // The table is refreshed from the scope's axis colours on every read while
                    // attached. The scope table must not be longer than sixteen entries, the size
                    // allocated in the constructor; a shorter table leaves the remaining entries
                    // at their last value.
                    for (int i = 0; i < parentAxis.ParentChart.ParentScope.AxisColorTable.Length; i++)
                        colorTable[i] = parentAxis.ParentChart.ParentScope.AxisColorTable[i].ToArgb();
                }
                return colorTable;
            }
        }
        #endregion

        #region ShowCursorValue
        private bool showCursorValue = true;
        /// <summary>
        /// Gets or sets a value indicating whether [show cursor value].
        /// </summary>
        /// <value><c>true</c> if [show cursor value]; otherwise, <c>false</c>.</value>
        public bool ShowCursorValue {
            get { return showCursorValue; }
            set {
                if (showCursorValue != value) {
                    showCursorValue = value;
                    OnShowCursorValueChanged();
                }
            }
        }
        /// <summary>
        /// Occurs when [show cursor value changed].
        /// </summary>
        public event EventHandler ShowCursorValueChanged;

        /// <summary>
        /// Called when [show cursor value changed].
        /// </summary>
        protected virtual void OnShowCursorValueChanged() {
            if (parentAxis != null) {
                // Only the unsaved flag changes; this setting is not pushed to the drawn axis
                // here.
                parentAxis.UnsavedChanges = true;
            }
            // ok
            if (ShowCursorValueChanged != null) ShowCursorValueChanged(this, EventArgs.Empty);
        }
        #endregion


        #region GridColor
        private Color gridColor = Color.Plum;
        /// <summary>
        /// Gets or sets the color of the grid.
        /// </summary>
        /// <value>The color of the grid.</value>
        [XmlIgnore]
        public Color GridColor {
            get { return gridColor; }
            set {
                if (gridColor != value) {
                    gridColor = value;
                    OnGridColorChanged();
                }
            }
        }

        /// <summary>
        /// Occurs when [grid color changed].
        /// </summary>
        public event EventHandler GridColorChanged;

        /// <summary>
        /// Called when [grid color changed].
        /// </summary>
        protected internal virtual void OnGridColorChanged() {
            if (parentAxis != null) {
                parentAxis.ChartAxis.Grid.Color = gridColor;
                // The sub-grid always shares the grid colour; there is no separate sub-grid
                // colour.
                parentAxis.ChartAxis.SubGrid.Color = gridColor;
                parentAxis.UnsavedChanges = true;
            }
            // ok
            if (GridColorChanged != null) GridColorChanged(this, EventArgs.Empty);
        }
        /// <summary>
        /// Gets or sets the color of the grid value.
        /// </summary>
        /// <value>The color of the grid value.</value>
        public int GridColorValue {
            get { return gridColor.ToArgb(); }
            set { GridColor = Color.FromArgb(value); }
        }
        #endregion

        #region GridLineWidth
        private int gridLineWidth = 1;
        /// <summary>
        /// Gets or sets the width of the grid line.
        /// </summary>
        /// <value>The width of the grid line.</value>
        public int GridLineWidth {
            get { return gridLineWidth; }
            set {
                // A grid width below 1 is raised to 1; only the main grid receives this width, the
                // sub-grid keeps its own.
                if (value < 1) value = 1;
                if (gridLineWidth != value) {
                    gridLineWidth = value;
                    OnGridLineWidthChanged();
                }
            }
        }
        /// <summary>
        /// Occurs when [grid line width changed].
        /// </summary>
        public event EventHandler GridLineWidthChanged;

        /// <summary>
        /// Called when [grid line width changed].
        /// </summary>
        protected internal virtual void OnGridLineWidthChanged() {
            if (parentAxis != null) {
                parentAxis.ChartAxis.Grid.LineWidth = gridLineWidth;
                parentAxis.UnsavedChanges = true;
            }
            // ok
            if (GridLineWidthChanged != null) GridLineWidthChanged(this, EventArgs.Empty);
        }
        #endregion

        #region UseSubGrid
        private bool useSubGrid;
        /// <summary>
        /// Determines whether [uses sub grid].
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if [uses sub grid]; otherwise, <c>false</c>.
        /// </returns>
        public bool UseSubGrid {
            get { return useSubGrid; }
            set {
                if (useSubGrid != value) {
                    useSubGrid = value;
                    OnUseSubGridChanged();
                }
            }
        }
        /// <summary>
        /// Occurs when [use sub grid changed].
        /// </summary>
        public event EventHandler UseSubGridChanged;

        /// <summary>
        /// Called when [use sub grid changed].
        /// </summary>
        protected internal virtual void OnUseSubGridChanged() {
            if (parentAxis != null) {
                parentAxis.ChartAxis.SubGrid.Visible = useSubGrid;
                parentAxis.UnsavedChanges = true;
            }
            // ok
            if (UseSubGridChanged != null) UseSubGridChanged(this, EventArgs.Empty);
        }
        #endregion

        #region SubDivisions
        private int subDivisions = 5;
        /// <summary>
        /// Gets or sets the sub divisions.
        /// </summary>
        /// <value>The sub divisions.</value>
        public int SubDivisions {
            get { return subDivisions; }
            set {
                // At least one subdivision is kept; 0 becomes 1.
                if (value < 1) value = 1;
                if (subDivisions != value) {
                    subDivisions = value;
                    OnSubDivisionsChanged();
                }
            }
        }
        /// <summary>
        /// Occurs when [sub divisions changed].
        /// </summary>
        public event EventHandler SubDivisionsChanged;

        /// <summary>
        /// Called when [sub divisions changed].
        /// </summary>
        protected internal virtual void OnSubDivisionsChanged() {
            if (parentAxis != null) {
                parentAxis.ChartAxis.SubGrid.SubDivisions = subDivisions;
                parentAxis.UnsavedChanges = true;
            }
            // ok
            if (SubDivisionsChanged != null) SubDivisionsChanged(this, EventArgs.Empty);
        }
        #endregion

        #region Logarithmic
        private bool logarithmic = false;
        /// <summary>
        /// Determines whether [is logarithmic].
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if [is logarithmic]; otherwise, <c>false</c>.
        /// </returns>
        public bool Logarithmic {
            get { return logarithmic; }
            set {
                if (logarithmic != value) {
                    logarithmic = value;
                    OnLogarithmicChanged();
                }
            }
        }

        /// <summary>
        /// Occurs when [logarithmic changed].
        /// </summary>
        public event EventHandler LogarithmicChanged;

        /// <summary>
        /// Called when [logarithmic changed].
        /// </summary>
        protected internal virtual void OnLogarithmicChanged() {
            if (parentAxis != null) {
                parentAxis.ChartAxis.Logarithmic = logarithmic;
                parentAxis.ParentChart.ChartControl.ForceDetermin();
                parentAxis.UnsavedChanges = true;
            }
            // ok
            if (LogarithmicChanged != null) LogarithmicChanged(this, EventArgs.Empty);
        }
        #endregion

        #region Comment
        private string comment;
        /// <summary>
        /// Gets or sets the comment.
        /// </summary>
        /// <value>The comment.</value>
        public string Comment {
            get { return comment; }
            set {
                if (comment != value) {
                    comment = value;
                    OnCommentChanged();
                }
            }
        }
        /// <summary>
        /// Occurs when [comment changed].
        /// </summary>
        public event EventHandler CommentChanged;

        /// <summary>
        /// Called when [comment changed].
        /// </summary>
        protected internal virtual void OnCommentChanged() {
            if (parentAxis != null) {
                parentAxis.UnsavedChanges = true;
            }
            // ok
            if (CommentChanged != null) CommentChanged(this, EventArgs.Empty);
        }
        #endregion

        #region ShowName
        private bool showName;
        /// <summary>
        /// Gets or sets a value indicating whether [show name].
        /// </summary>
        /// <value><c>true</c> if [show name]; otherwise, <c>false</c>.</value>
        public bool ShowName {
            get { return showName; }
            set {
                if (showName != value) {
                    showName = value;
                    OnShowNameChanged();
                }
            }
        }

        /// <summary>
        /// Occurs when [show name changed].
        /// </summary>
        public event EventHandler ShowNameChanged;

        /// <summary>
        /// Called when [show name changed].
        /// </summary>
        protected internal virtual void OnShowNameChanged() {
            if (parentAxis != null) {
                // Unlike the other settings, toggling the title does not mark the layout as
                // unsaved.
                parentAxis.ChartAxis.TitleLabel.Enabled = showName;
            }
            // ok
            if (ShowNameChanged != null) ShowNameChanged(this, EventArgs.Empty);
        }
        #endregion
        
        /// <summary>
        /// Pushes every stored setting to the drawn axis at once. It requires a parent axis with a
        /// chart axis and is used after attaching and after the chart axis changes chart.
        /// </summary>
        private void InitChartAxis() { 
            // init chart axis
            Axis chartAxis = parentAxis.ChartAxis;
            chartAxis.Enabled = enabled;
            chartAxis.Color = color;
            chartAxis.LineWidth = lineWidth;
            chartAxis.Grid.LineWidth = gridLineWidth;
            chartAxis.Grid.Color = chartAxis.SubGrid.Color = gridColor;
            chartAxis.BaseTicks = ticks;
            chartAxis.Grid.Visible = useGrid;
            chartAxis.SubGrid.Visible = useSubGrid;
            chartAxis.SubGrid.SubDivisions = subDivisions;
            chartAxis.Logarithmic = logarithmic;
            chartAxis.Autoscale = autoscale;
            chartAxis.ScaleMode = autoscale ? ScaleModes.AutoGrowOnly : ScaleModes.MinMax;
            // The manual range is only pushed in manual mode; in autoscale mode the axis keeps its
            // computed range.
            if (!autoscale) {
                chartAxis.ManualRange = new ValueRange(axisMin, axisMax);
            }
            chartAxis.TitleLabel.Text = parentAxis.Title;
            // The title font keeps its family and size but is always made bold.
            chartAxis.TitleLabel.Font = new Font( chartAxis.TitleLabel.Font.FontFamily, chartAxis.TitleLabel.Font.Size, FontStyle.Bold);
            chartAxis.TitleLabel.DrawStringFormat.Alignment = StringAlignment.Center;
            chartAxis.TitleLabel.Color = color;
            chartAxis.TitleLabel.Enabled = showName;
        }

        /// <summary>
        /// Returns a <see cref="T:System.String"></see> that represents the current <see cref="T:System.Object"></see>.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"></see> that represents the current <see cref="T:System.Object"></see>.
        /// </returns>
        public override string ToString() {
            if (parentAxis !=  null)
                return parentAxis.Name + ".Style";
            else 
                return "YAxisStyle";
        }

        /// <summary>
        /// Rescales this instance.
        /// </summary>
        public void Rescale() {
            // Channels are rescaled before the axis itself, so the axis rescale sees the channels'
            // fresh ranges before the chart is laid out again.
            if (parentAxis != null) {
                parentAxis.ChartAxis.Autoscale = autoscale;
                parentAxis.ChartAxis.ManualRange = new ValueRange(axisMin, axisMax);
                foreach (ScopeViewControlChannel channel in parentAxis.Channels) {
                    channel.ChartChannel.Rescale();
                }
                parentAxis.ChartAxis.ReScale();
                parentAxis.ParentChart.ChartControl.ForceDetermin();
            }
        }

        /// <summary>
        /// Restores the scaling flag and manual range on the axis without rescaling channels or
        /// forcing a new layout.
        /// </summary>
        internal void ResetScale() { 
            if (parentAxis != null) { 
                parentAxis.ChartAxis.Autoscale = autoscale;
                parentAxis.ChartAxis.ManualRange = new ValueRange(axisMin, axisMax);
            }
        }


        #endregion

        #region ICloneable Members

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public object Clone() {
            // The clone goes through the interface constructor, so it has no parent axis and
            // copies only the interface values.
            YAxisStyle clone = new YAxisStyle(this);
            return clone;
        }

        #endregion

        #region ILayoutEvents Members

        /// <summary>
        /// Gets the styled parent element.
        /// </summary>
        public IScopeStyled ParentScopeStyled {
            get { return parentAxis; }
        }

        /// <summary>
        /// Apply other yaxis styles to this one
        /// </summary>
        /// <param name="yAxisStyle">The y axis style.</param>
        public void ApplyStyles(YAxisStyle yAxisStyle) {

            // Only visual settings are taken over; scaling, range, logarithmic mode, enabled
            // state, cursor value and comment stay unchanged. Each setter marks the layout unsaved
            // only when its value really changes.
            Color = yAxisStyle.Color;
            GridColor = yAxisStyle.GridColor;
            GridLineWidth = yAxisStyle.GridLineWidth;
            LineWidth = yAxisStyle.LineWidth;
            ShowName = yAxisStyle.ShowName;
            Ticks = yAxisStyle.Ticks;
            UseGrid = yAxisStyle.UseGrid;
            UseSubGrid = yAxisStyle.UseSubGrid;
            SubDivisions = yAxisStyle.SubDivisions;
        }


        #endregion
    }
    #endregion
}
