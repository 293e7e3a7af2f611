/*
 * XAxisStyle holds the look of a scope's horizontal time axis: axis colour, line width, tick
 * count, grid and sub-grid visibility, grid colour and width, sub-division count, and a free
 * comment. Each property setter acts only when the value differs from the stored one, and then
 * calls its On...Changed method. Once a parent axis is attached, that method marks the parent as
 * having unsaved changes, pushes the value onto every X axis of every chart in the parent's chart
 * control (where it has a chart counterpart), and then raises the matching public event.
 * GetNewXAxis and InitNewAxis copy the stored settings onto a new or existing chart axis with
 * fixed, non-autoscaled, time-span labels. Both colours start as Plum, which OnParentAxisChanged
 * swaps for the first colour table entry once a parent is set.
 */
using System;

using System.Drawing;
using System.Windows.Forms;
using TwinCAT.Scope2.Communications;
using System.Xml.Serialization;


using TwinCAT.Scope2.Charting.ChartingBase;
using TwinCAT.Scope2.Charting.ChartControlLib_GDI;

namespace TwinCAT.Scope2.View.ScopeViewControlLib
{
	#region public class XAxisStyle
	/// <summary>
	/// Marked serializable, with Color, GridColor, ParentAxis and ColorTable excluded from XML. The
	/// two colours therefore persist through the int properties ColorValue and GridColorValue, and
	/// the parent link must be restored after loading by assigning ParentAxis.
	/// </summary>
	[Serializable]
    public class XAxisStyle : System.ICloneable, IScopeXAxisStyle, ILayoutEvents
	{
        
    #region constructors and inner logic

        /// <summary>
        /// Fills all 16 colour table slots with grey, so ColorTable returns usable values before
        /// any parent exists. The other fields keep their declared defaults: Plum colours, grid on,
        /// 10 ticks, widths of 1, sub-grid off and 5 sub-divisions.
        /// </summary>
        public XAxisStyle()
        {
            this.colorTable = new int[16];

            for(int col=0; col < this.colorTable.Length; col++)
            { 
                this.colorTable[col] = Color.Gray.ToArgb();
            }
           
        }

        /// <summary>
        /// The chained this() call leaves parentAxis null, so each setter below only stores its
        /// value and fires an event that nothing can have subscribed to yet. The clamping still
        /// applies, so a source with LineWidth 0 yields 1. Clone relies on this constructor.
        /// </summary>
        public XAxisStyle(TwinCAT.Scope2.Communications.IScopeXAxisStyle iaxis) : this()
        {
            this.ColorValue = iaxis.ColorValue;
            this.LineWidth = iaxis.LineWidth;
            this.Ticks = iaxis.Ticks;
            
            this.UseGrid = iaxis.UseGrid;
            this.GridLineWidth = iaxis.GridLineWidth;
            this.GridColorValue = iaxis.GridColorValue;
            this.UseSubGrid = iaxis.UseSubGrid;
            this.SubDivisions = iaxis.SubDivisions;

            this.Comment = iaxis.Comment;
        }

       
        /// <summary>
        /// Sets the field directly rather than through ParentAxis, so OnParentAxisChanged does not
        /// run here. The Plum placeholder colours stay in place until ParentAxis is assigned.
        /// </summary>
        internal XAxisStyle(ScopeViewControlXAxis parent) : this()
        {
            this.parentAxis = parent;
        }
      

        /// <summary>
        /// Builds a fresh horizontal axis from the stored axis colour, width and ticks only. Unlike
        /// InitNewAxis, it leaves the grid and sub-grid at whatever the Axis constructor gives
        /// them. Labels are pinned to the given range, scaling only grows, and values are shown as
        /// time spans.
        /// </summary>
        internal TwinCAT.Scope2.Charting.ChartingBase.Axis GetNewXAxis(ValueRange range)
        {
            return new TwinCAT.Scope2.Charting.ChartingBase.Axis(Orientation.Horizontal)
            {                 
                Color = this.color,
			    LineWidth = this.lineWidth,
                BaseTicks = this.ticks,

                 // fix label...
			    LabelRange = range,
                FixLabels = true,

                // fix scale...
                Autoscale = false,                  
			    ScaleMode = ScaleModes.AutoGrowOnly,
                LabelFormatType = TwinCAT.Scope2.Charting.ChartingBase.LabelFormatType.TimeSpan
            };
        }

        /// <summary>
        /// Applies the complete style to an existing chart axis, grid and sub-grid included, and
        /// then the same fixed-label, grow-only, time-span settings used by GetNewXAxis.
        /// </summary>
        internal void InitNewAxis(TwinCAT.Scope2.Charting.ChartingBase.Axis chartAxis, ValueRange range)
        {
            chartAxis.Grid.Visible = this.useGrid;
            // The grid and the sub-grid share one colour. The sub-grid's Color and Visible are
            // reached through the IGrid interface.
            chartAxis.Grid.Color = ((IGrid)chartAxis.SubGrid).Color = this.gridColor;
            chartAxis.Grid.LineWidth = this.gridLineWidth;
            ((IGrid)chartAxis.SubGrid).Visible = this.useSubGrid;
            chartAxis.SubGrid.SubDivisions = this.subDivisions;

            chartAxis.Color = color;
            chartAxis.LineWidth = lineWidth;
            chartAxis.BaseTicks = ticks;

            // fix label...
            chartAxis.LabelRange = range;
            chartAxis.FixLabels = true;

            // fix scale...
            chartAxis.Autoscale = false;  
            chartAxis.ScaleMode = ScaleModes.AutoGrowOnly;
            chartAxis.LabelFormatType = TwinCAT.Scope2.Charting.ChartingBase.LabelFormatType.TimeSpan;
        }
    #endregion

        
        
    #region member : parentAxis

        /// <summary>
        /// While this is null, every property change stays local to this object: no chart axis is
        /// touched and no unsaved flag is set.
        /// </summary>
        private ScopeViewControlXAxis	parentAxis;

        /// <summary>
        /// The setter is internal, so only this assembly can attach or detach the style. It fires
        /// OnParentAxisChanged only on a real change of reference.
        /// </summary>
        [XmlIgnore()]
        public ScopeViewControlXAxis ParentAxis {
            get { return this.parentAxis; }
            internal set {
                if(this.parentAxis != value)
                {
                    this.parentAxis = value;
                    this.OnParentAxisChanged();
                }
            }
        }
    
        #region event ParentAxisChanged
        public event EventHandler ParentAxisChanged;

        /// <summary>
        /// The Plum check runs before the loop so that chart axes receive the resolved colour, not
        /// the placeholder. The loop re-applies colour, grid visibility, line width, grid colour
        /// and grid width. Ticks, sub-grid and sub-divisions are left as they are. The event is
        /// raised even when the parent was set to null.
        /// </summary>
        protected virtual void OnParentAxisChanged()
        {
            // because this implies setting a new ScopeViewControlXAxis or 
            // (BUT!!!) loading a Dataformat.Scope2 !!! i.e. we summon it !!!
            if(this.parentAxis != null)
            {
                // Plum stands for "not chosen yet". Assigning through the Color property also runs
                // OnColorChanged, which marks the parent unsaved and recolours the title label.
                // ColorTable[0] is the scope's first axis colour if that table is non-empty,
                // otherwise grey.
                if(this.color == Color.Plum)
                    this.Color = Color.FromArgb(this.ColorTable[0]);

                if(this.gridColor == Color.Plum)
                    this.GridColor = Color.FromArgb(this.ColorTable[0]);

                // Requires the parent's ParentChart and its ChartControl to be set; a null link
                // here throws.
                foreach(Chart chart in this.parentAxis.ParentChart.ChartControl.Charts)
                {
                    foreach(Axis chartaxis in chart.XAxes)
                    {
                        chartaxis.Autoscale			= false;                  
                        chartaxis.ScaleMode			= ScaleModes.AutoGrowOnly;

                        chartaxis.Color				= color;
                        chartaxis.Grid.Visible		= useGrid;
                        chartaxis.LineWidth			= lineWidth;

                        chartaxis.Grid.Color		= gridColor;
                        chartaxis.Grid.LineWidth	= gridLineWidth;
                    }
                }
            }

            if(this.ParentAxisChanged != null)
            {
                this.ParentAxisChanged(this, System.EventArgs.Empty);
            }
        
        }
        #endregion

    #endregion

    #region member : color

        /// <summary>
        /// Plum is the placeholder that OnParentAxisChanged replaces once a parent is attached.
        /// </summary>
        private Color color = Color.Plum;
        [XmlIgnore()]
        public Color Color {
            get { return this.color; }
            set { 
                if(this.color != value)
                { 
                    this.color = value;
                    this.OnColorChanged();
                }
            }
        }
    
        #region event ColorChanged
        public event EventHandler ColorChanged;

        /// <summary>
        /// Besides the chart X axes, the chart control's title label takes the axis colour, so
        /// title and axis always change colour together.
        /// </summary>
        protected virtual void OnColorChanged()
        {
            // because this implies setting a Dataformat.Scope2
            if(parentAxis!= null)
            {
                this.parentAxis.UnsavedChanges = true;
                this.parentAxis.ParentChart.ChartControl.TitleLabel.Color = this.color;           

                foreach(Chart chart in this.parentAxis.ParentChart.ChartControl.Charts)
                {
                    foreach(Axis chartaxis in chart.XAxes)
                    {
                        chartaxis.Color = color;
                     }
                }
            }

            if(this.ColorChanged != null)
            {
                this.ColorChanged(this, System.EventArgs.Empty);
            }
        
        }
        #endregion

        /// <summary>
        /// Serialized ARGB form of Color. Color.FromArgb yields an unnamed colour, and
        /// System.Drawing Color equality also compares the named state. So a value loaded with
        /// Plum's ARGB does not equal Color.Plum and is not treated as the placeholder.
        /// </summary>
        public int ColorValue {
            get { return this.Color.ToArgb(); }
            set { this.Color = Color.FromArgb(value);}
        }
    #endregion
    
    #region member : useGrid

        private bool useGrid = true;

        public bool UseGrid {
            get { return this.useGrid; }
            set { 
                if(this.useGrid != value)
                { 
                    this.useGrid = value;
                    this.OnUseGridChanged();
                }
            }
        }
    
        #region event UseGridChanged
        public event EventHandler UseGridChanged;

        protected virtual void OnUseGridChanged()
        {
            // because this implies setting a Dataformat.Scope2
            if(parentAxis != null)
            {
                this.parentAxis.UnsavedChanges = true;

                foreach(Chart chart in this.parentAxis.ParentChart.ChartControl.Charts)
                {
                    foreach(Axis chartaxis in chart.XAxes)
                    {
                        chartaxis.Grid.Visible		= useGrid;
                    }
                }
            }

            if(this.UseGridChanged != null)
            {
                this.UseGridChanged(this, System.EventArgs.Empty);
            }
        
        }
        #endregion
    #endregion
    
    #region member : ticks

        /// <summary>
        /// Default of 10 base ticks. The setter clamps values below 1, so setting -3 stores 1.
        /// </summary>
        private int ticks = 10;
        public int Ticks {
            get { return this.ticks; }
            set { 
                if(value < 1) value = 1;
                if(this.ticks != value)
                { 
                    this.ticks = value;
                    this.OnTicksChanged();
                }
            }
        }
    
        #region event TicksChanged
        public event EventHandler TicksChanged;

        /// <summary>
        /// Pushes the tick count to BaseTicks of every chart X axis.
        /// </summary>
        protected virtual void OnTicksChanged()
        {
            // because this implies setting a Dataformat.Scope2
            if(parentAxis != null)
            {
                this.parentAxis.UnsavedChanges = true;

                foreach(Chart chart in this.parentAxis.ParentChart.ChartControl.Charts)
                {
                    foreach(Axis chartaxis in chart.XAxes)
                    {
                        chartaxis.BaseTicks = ticks;
                    }
                }
            }

            if(this.TicksChanged != null)
            {
                this.TicksChanged(this, System.EventArgs.Empty);
            }
        }
        #endregion
    #endregion
    
    #region member : lineWidth

        /// <summary>
        /// Axis line width in the chart's units, never below 1, since the setter clamps smaller
        /// values.
        /// </summary>
        private int lineWidth = 1;
        public int LineWidth {
            get { return this.lineWidth; }
            set { 
                if(value < 1) value = 1;
                if(this.lineWidth != value)
                { 
                    this.lineWidth = value;
                    this.OnLineWidthChanged();
                }
            }
        }
    
        #region event LineWidthChanged
        public event EventHandler LineWidthChanged;

        /// <summary>
        /// Updates LineWidth on every chart X axis of every chart in the parent's chart control.
        /// </summary>
        protected virtual void OnLineWidthChanged()
        {
            // because this implies setting a Dataformat.Scope2
            if(parentAxis != null)
            {
                this.parentAxis.UnsavedChanges = true;

                foreach(Chart chart in this.parentAxis.ParentChart.ChartControl.Charts)
                {
                    foreach(Axis chartaxis in chart.XAxes)
                    {
                        chartaxis.LineWidth = lineWidth;
                    }
                }
            }

            if(this.LineWidthChanged != null)
            {
                this.LineWidthChanged(this, System.EventArgs.Empty);
            }
        }
    #endregion

    #endregion

    #region member : colorTable

        /// <summary>
        /// Created with 16 entries by the default constructor, which every other constructor chains
        /// to. The ColorTable getter rewrites it in place.
        /// </summary>
        private int[] colorTable;

        [XmlIgnore()]
        public int[] ColorTable {
            get { 
                // Without a parent the table keeps the constructor's 16 grey entries. With one,
                // the scope's axis colours fill slots from 0 and the chart's axis colours fill
                // slots from 8, so the scope table must hold at most 8 entries or the writes
                // overlap; chart axes beyond the eighth are not written. Example: 3
                // chart axes write slots 8, 9 and 10.
                if(parentAxis != null)
                {
                    int i=0;

                    for(i=0; i<this.parentAxis.ParentChart.ParentScope.AxisColorTable.Length;i++)
                        this.colorTable[i] = this.parentAxis.ParentChart.ParentScope.AxisColorTable[i].ToArgb();

                    for(i=0; i<this.parentAxis.ParentChart.Axes.Count && i + 8 < this.colorTable.Length; i++)
                        this.colorTable[i + 8] = this.parentAxis.ParentChart.Axes[i].Style.Color.ToArgb();
                }

                // Returns the same array instance each time, so a caller writing into it changes
                // this style's table. With a parent, each read overwrites the slots again.
                return this.colorTable; 
            }
        }
    #endregion
    
    #region member : gridColor
        /// <summary>
        /// Same Plum placeholder as the axis colour, resolved in OnParentAxisChanged.
        /// </summary>
        private Color gridColor = Color.Plum;

        [XmlIgnore()]
        public Color GridColor {
            get { return this.gridColor; }
            set { 
                if(this.gridColor != value)
                { 
                    this.gridColor = value;
                    this.OnGridColorChanged();
                }
            }
        }
    
        #region event GridColorChanged
        public event EventHandler GridColorChanged;

        /// <summary>
        /// Sets the grid and sub-grid colour together, matching InitNewAxis, so the two grids never
        /// drift apart in colour.
        /// </summary>
        protected internal virtual void OnGridColorChanged()
        {
            // because this implies setting a Dataformat.Scope2
            if(parentAxis != null)
            {
                this.parentAxis.UnsavedChanges = true;

                foreach(Chart chart in this.parentAxis.ParentChart.ChartControl.Charts)
                {
                    foreach(Axis chartaxis in chart.XAxes)
                    {
                        chartaxis.Grid.Color    = gridColor;
                        ((IGrid)chartaxis.SubGrid).Color = gridColor;
                    }
                }
            }

            if(this.GridColorChanged != null)
            {
                this.GridColorChanged(this, System.EventArgs.Empty);
            }
        
        }
        #endregion

        /// <summary>
        /// Serialized ARGB form of GridColor, with the same named-colour rule as ColorValue.
        /// </summary>
        public int GridColorValue {
            get { return this.GridColor.ToArgb(); }
            set { this.GridColor = Color.FromArgb(value);}
        }
    #endregion
    
    #region member : gridLineWidth

        /// <summary>
        /// Grid line width, clamped to at least 1 by the setter.
        /// </summary>
        private int gridLineWidth = 1;
        public int GridLineWidth {
            get { return this.gridLineWidth; }
            set { 
                if(value < 1) value = 1;
                if(this.gridLineWidth != value)
                { 
                    this.gridLineWidth = value;
                    this.OnGridLineWidthChanged();
                }
            }
        }
    
        #region event GridLineWidthChanged
        public event EventHandler GridLineWidthChanged;

        /// <summary>
        /// Only the main grid's width is pushed; the sub-grid width is not set anywhere in this
        /// class.
        /// </summary>
        protected internal virtual void OnGridLineWidthChanged()
        {
            // because this implies setting a Dataformat.Scope2
            if(parentAxis != null)
            {
                this.parentAxis.UnsavedChanges = true;

                foreach(Chart chart in this.parentAxis.ParentChart.ChartControl.Charts)
                {
                    foreach(Axis chartaxis in chart.XAxes)
                    {
                        chartaxis.Grid.LineWidth = gridLineWidth;
                    }
                }
            }

            if(this.GridLineWidthChanged != null)
            {
                this.GridLineWidthChanged(this, System.EventArgs.Empty);
            }
        }
    #endregion
    #endregion

    #region member : useSubGrid
        /// <summary>
        /// Sub-grid starts hidden, since bool fields default to false.
        /// </summary>
        private bool useSubGrid;

        public bool UseSubGrid {
            get { return this.useSubGrid; }
            set { 
                if(this.useSubGrid != value)
                { 
                    this.useSubGrid = value;
                    this.OnUseSubGridChanged();
                }
            }
        }
    
        #region event UseSubGridChanged
        public event EventHandler UseSubGridChanged;

        /// <summary>
        /// Switches only sub-grid visibility on the chart axes. The division count is handled
        /// separately in OnSubDivisionsChanged.
        /// </summary>
        protected internal virtual void OnUseSubGridChanged()
        {
            // because this implies setting a Dataformat.Scope2
            if(parentAxis != null)
            {
                this.parentAxis.UnsavedChanges = true;

                foreach(Chart chart in this.parentAxis.ParentChart.ChartControl.Charts)
                {
                    foreach(Axis chartaxis in chart.XAxes)
                    {
                        ((IGrid)chartaxis.SubGrid).Visible = useSubGrid;
                    }
                }
            }

            if(this.UseSubGridChanged != null)
            {
                this.UseSubGridChanged(this, System.EventArgs.Empty);
            }
        }
    #endregion
    #endregion
    
    #region member : subDivisions

        /// <summary>
        /// Number of sub-grid divisions between base ticks, default 5, never below 1.
        /// </summary>
        private int subDivisions = 5;
        public int SubDivisions {
            get { return this.subDivisions; }
            set { 
                if(value < 1) value = 1;
                if(this.subDivisions != value)
                { 
                    this.subDivisions = value;
                    this.OnSubDivisionsChanged();
                }
            }
        }
    
        #region event SubDivisionsChanged
        public event EventHandler SubDivisionsChanged;

        /// <summary>
        /// Pushes the division count to every chart X axis's sub-grid, whether or not the sub-grid
        /// is visible.
        /// </summary>
        protected internal virtual void OnSubDivisionsChanged()
        {
            // because this implies setting a Dataformat.Scope2
            if(parentAxis != null)
            {
                this.parentAxis.UnsavedChanges = true;

                foreach(Chart chart in this.parentAxis.ParentChart.ChartControl.Charts)
                {
                    foreach(Axis chartaxis in chart.XAxes)
                    {
                        chartaxis.SubGrid.SubDivisions = subDivisions;
                    }
                }
            }

            if(this.SubDivisionsChanged != null)
            {
                this.SubDivisionsChanged(this, System.EventArgs.Empty);
            }
        }
    #endregion
    #endregion
    
    #region member : comment

        /// <summary>
        /// Starts as null. It is copied by the interface constructor and so by Clone, but not by
        /// ApplyStyle.
        /// </summary>
        private string comment;
        public string Comment {
            get { return this.comment; }
            set { 
                if(this.comment != value)
                { 
                    this.comment = value;
                    this.OnCommentChanged();
                }
            }
        }
    
        #region event CommentChanged
        public event EventHandler CommentChanged;

        /// <summary>
        /// The comment has no chart counterpart, so this only flags unsaved changes and raises the
        /// event.
        /// </summary>
        protected internal virtual void OnCommentChanged()
        {
            // because this implies setting a Dataformat.Scope2
            if(parentAxis != null)
            {
                this.parentAxis.UnsavedChanges = true;
            }

            if(this.CommentChanged != null)
            {
                this.CommentChanged(this, System.EventArgs.Empty);
            }
        
        }
    #endregion
    #endregion
    
    #region baseimplementation

        /// <summary>
        /// With a parent named X the result is "X.Style"; without one it is the plain class name.
        /// </summary>
        public override string ToString()
        {
            if(this.parentAxis != null)
                return this.parentAxis.Name + ".Style";
            else return "XAxisStyle";
        }

        /// <summary>
        /// Copies through the IScopeXAxisStyle constructor. The clone therefore has no parent, a
        /// grey colour table, and fires no chart updates until it is attached.
        /// </summary>
        public Object Clone()
        {
            XAxisStyle tmp = new XAxisStyle(this);

            return tmp;
        }
    
    #endregion

    #region IScopeStyle implementation

        /// <summary>
        /// Exposes the parent as the styled owner; it is null while the style is detached.
        /// </summary>
        public IScopeStyled ParentScopeStyled {
            get { return this.parentAxis; }
        }

    #endregion


        #region ILayoutEvents Members
        /// <summary>
        /// Copies eight visual settings but not Comment. Each goes through its setter, so every
        /// value that differs marks the parent unsaved and updates the charts on its own, starting
        /// with the axis colour.
        /// </summary>
        public void ApplyStyle(XAxisStyle xAxisStyle)
        {
            this.Color = xAxisStyle.Color;
            this.GridColor = xAxisStyle.GridColor;
            this.GridLineWidth = xAxisStyle.GridLineWidth;
            this.LineWidth = xAxisStyle.LineWidth;
            this.Ticks = xAxisStyle.Ticks;
            this.UseGrid = xAxisStyle.UseGrid;
            this.UseSubGrid = xAxisStyle.UseSubGrid;
            this.SubDivisions = xAxisStyle.SubDivisions;
        }
        #endregion
    }

    #endregion

}
