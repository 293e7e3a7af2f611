using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace TwinCAT.Scope2.Charting.ChartingBase
{
	/// <summary>
	/// Representation of a Cursor.
	/// </summary>
	public class Cursor : IDisposable
	{
		#region Variables

		private Chart parentChart;
        /// <summary>
        /// The Pen instance of the curso
        /// </summary>
		private Pen pen;
		/// <summary>
		/// Specifies if the <see cref="ChartingBase.Cursor"/> instance is disposed or not
		/// </summary>
		protected bool disposed = false;

		#endregion

		#region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ChartingBase.Cursor"/> class.
        /// </summary>
        /// <param name="direction">The <see cref="ChartingBase.CursorDirection"/> of this Cursor.</param>
		public Cursor(CursorDirection direction)
		{
            this.direction = direction;
            // Starts empty and stays empty until a chart is assigned and values are computed.
            cursorValues = new double[0];
            visible = true;            
            color = Color.Red;
            pen = new Pen(color);
            // Width and dash style are taken from the Pen so the fields start in line with the
            // Pen's defaults.
            lineWidth = pen.Width;            
            dashStyle = pen.DashStyle;
            enabled = true;
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="ChartingBase.Cursor"/> class.
        /// </summary>
        /// <param name="direction">The <see cref="ChartingBase.CursorDirection"/> of this Cursor.</param>
        /// <param name="color">The color of this Cursor.</param>
        /// <param name="lineWidth">The lineWidth of this Cursor.</param>
        /// <param name="dash">The <see cref="System.Drawing.Drawing2D.DashStyle"/> of this Cursor.</param>
        public Cursor(CursorDirection direction, Color color, float lineWidth, DashStyle dash)
            : this(direction)
        {
            this.color = color;
            this.lineWidth = lineWidth;
            dashStyle = dash;
            // The Pen is rebuilt so its color, width and dash style match the arguments.
            pen = new Pen(color, lineWidth);
            pen.DashStyle = dash;            
        }

		#endregion

		#region Properties

        /// <summary>
        /// Gets whether the object is disposed or not.
        /// </summary>
		public bool Disposed
		{
			get { return disposed; }
		}

		#endregion

		#region Destructor
        /// <summary>
        /// Actual implementation of the disposing method.
        /// </summary>
        /// <param name="disposing"><c>true</c>if object was explicitly disposed; otherwise <c>false</c>.</param>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
                    // The Pen is released only on an explicit Dispose. The finalizer path must not
                    // touch other managed objects.
                    pen.Dispose();                      
				}
			}
			// This is set on both the explicit and the finalizer path, so a second Dispose call
			// does nothing.
			disposed = true;
		}

        /// <summary>
        /// Destructor of this object.
        /// </summary>
		~Cursor()
		{
			// release resources that do not reference managed objects
			Dispose(false);
		}

        /// <summary>
        /// Disposes the <see cref="ChartingBase.Cursor"/> object.
        /// Use this method if you want to dispose explicitly.
        /// </summary>
		public void Dispose()
		{
			// release managed objects and call the  dispose destructor
			Dispose(true);

			// prevent the garbage collector from calling the destructor after the object has been explicitly 
			// disposed of.
			GC.SuppressFinalize(this);
		}

		#endregion

		#region Interface

        internal Chart ParentChart
        {
            get
            {
                return parentChart;
            }
            set
            {
                // Assigning the chart does not recompute CursorValues. They follow on the next
                // Position or Direction change or on a call to CheckValues.
                parentChart = value;
            }
        }        

        /// <summary>
        /// Gets the <see cref="System.Drawing.Pen"/> of this Cursor.
        /// </summary>
        public Pen Pen
        {
            get
            {
                // This is the instance owned by this Cursor and disposed with it. It is replaced
                // whenever Color changes.
                return pen;
            }
        }
                
        float position;
        /// <summary>
        /// Gets or sets the position of the Cursor ([0..1]). A value of 0 would mean that the Cursor is at the Minium value of the Range. A value of 1, means that the Cursor is at the Maximum value of the Range. If the value is outside the bounds [0..1] it is "cut" to fit the bounds.
        /// </summary>
        [System.ComponentModel.Category("Charting")]
        public float Position
        {
            get
            {
                return position;
            }
            set
            {
                // The value is clamped to [0..1] before the comparison. Setting 1.5 while Position
                // is already 1 raises no event.
                if (value < 0)
                    value = 0;
                if (value > 1)
                    value = 1;
                if (position != value)
                {
                    position = value;
                    OnPositionChanged();
                }
            }
        }
        /// <summary>
        /// Event that is raised when the Position of this Cursor has changed (<see cref="ChartingBase.Cursor.Position"/>).
        /// </summary>
        public event EventHandler PositionChanged;
		/// <summary>
		/// Invokes the <see cref="ChartingBase.Cursor.PositionChanged"/> event.
		/// </summary>
		protected virtual void OnPositionChanged()
		{
			if ( parentChart != null)
			{
				// Values are recomputed before PositionChanged is raised. PositionChanged handlers
				// therefore already see the new CursorValues, and CursorValuesChanged fires first.
				CheckValues();	
			}
			if (PositionChanged != null)
				PositionChanged(this, EventArgs.Empty);
		}

        CursorDirection direction;
        /// <summary>
        /// Gets or sets the <see cref="ChartingBase.CursorDirection"/> of this Cursor.
        /// </summary>
        [System.ComponentModel.Category("Charting")]
        public CursorDirection Direction
        {
            get
            {
                return direction;
            }
            set
            {
                if (direction != value)
                {
                    direction = value;
                    OnDirectionChanged();
                }
            }
        }
        /// <summary>
        /// Event that is raised when the <see cref="ChartingBase.Cursor.Direction"/> has changed.
        /// </summary>
        public event EventHandler DirectionChanged;
		/// <summary>
		/// Invokes the <see cref="ChartingBase.Cursor.DirectionChanged"/> event.
		/// </summary>
		protected virtual void OnDirectionChanged()
		{			
			// DirectionChanged is raised before CheckValues runs. Its handlers still see
			// CursorValues computed for the previous direction.
			if (DirectionChanged != null)
				DirectionChanged(this, EventArgs.Empty);

			CheckValues();
		}

        bool visible;
        /// <summary>
        /// Gets or sets whether the Cursor is visible or invisible.
        /// </summary>
        [System.ComponentModel.Category("Charting")]
        public bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                if(visible != value)
                {
                    visible = value;
                    OnVisibleChanged();
                }
            }
        }
        /// <summary>
        /// Event that is raised when the Visibility of this Cursor has changed.
        /// </summary>
        public event EventHandler VisibleChanged;
		/// <summary>
		/// Raises teh <see cref="ChartingBase.Cursor.VisibleChanged"/> event.
		/// </summary>
		protected virtual void OnVisibleChanged()
		{
			if (VisibleChanged != null)
				VisibleChanged(this, EventArgs.Empty);
		}

        double[] cursorValues;
        /// <summary>
        /// Gets the cursor values.
        /// </summary>
        /// <remarks>
        /// This property refers either to the currently assigned Cursor values or is will the Chart RenderProcess calculate the values if no Cursor values are currently assigned depending on the current Cursor position.
        /// </remarks>
        [System.ComponentModel.Category("Charting")]
        public double[] CursorValues
        {
            get
            {
                return cursorValues;
            }
            private set
            {
                bool changed = false;
                // This compares array references; the length and element checks below run only
                // when the same instance is passed in.
                if (cursorValues != value)
                {
                    changed = true;
                }
                else
                {
                    if (cursorValues.Length != value.Length)
                    {
                        changed = true;
                    }
                    else
                    {
                        for (int i = 0; i < value.Length;i++ )
                        {
                            if (cursorValues[i] != value[i])
                            {
                                changed = true;
                                break;
                            }
                        }
                    }
                }

                if (changed)
                {
                    cursorValues = value;
                    OnCursorValuesChanged();
                }
            }
        }
        /// <summary>
        /// Event that is raised when the <see cref="ChartingBase.Cursor.CursorValues"/> property was changed.
        /// </summary>
        public event EventHandler<CursorChangedEventArgs> CursorValuesChanged;
        /// <summary>
        /// If the <see cref="ChartingBase.Cursor.CursorValues"/> property changes, this method is called.
        /// </summary>
        /// <remarks>
        /// If you derive the <see cref="ChartingBase.Cursor"/> class, you can override this method to update your class properties if the current Cursor represent a a value that is only calculated on the fly (i.e. the Cursor position has changed).
        /// </remarks>
		protected virtual void OnCursorValuesChanged()
		{
            if (CursorValuesChanged != null)
                CursorValuesChanged(this, new CursorChangedEventArgs(cursorValues,direction));
		}

        Color color;
        /// <summary>
        /// Gets or sets the color of of the Cursor.
        /// </summary>
        [System.ComponentModel.Category("Charting")]
        public Color Color
        {
            get
            {
                return color;
            }
            set
            {
                if (color != value)
                {
                    color = value;
                    OnColorChanged();
                }
            }
        }
        /// <summary>
        /// Event that is raised when the <see cref="ChartingBase.Cursor.Color"/> property has changed.
        /// </summary>
        public event EventHandler ColorChanged;
		/// <summary>
		/// Invokes the <see cref="ChartingBase.Cursor.ColorChanged"/> event.
		/// </summary>
		protected virtual void OnColorChanged()
		{
			// Color cannot be changed on an existing Pen here, so a new Pen is built that carries
			// over the current width and dash style. Code that cached the Pen instance keeps the
			// old one.
			pen = new Pen(color,lineWidth);
			pen.DashStyle = dashStyle;

			if (ColorChanged != null)
				ColorChanged(this, EventArgs.Empty);
		}

        float lineWidth;
        /// <summary>
        /// Gets or sets the line width of the Cursor.
        /// </summary>
        [System.ComponentModel.Category("Charting")]
        public float LineWidth
        {
            get
            {
                return lineWidth;
            }
            set
            {
                if (lineWidth != value)
                {
                    lineWidth = value;
                    OnLineWidthChanged();
                }
            }
        }
        /// <summary>
        /// Event that is raised when the <see cref="ChartingBase.Cursor.LineWidth"/> property was changed.
        /// </summary>
        public event EventHandler LineWidthChanged;
		/// <summary>
		/// Invokes the <see cref="ChartingBase.Cursor.LineWidthChanged"/> event.
		/// </summary>
		protected virtual void OnLineWidthChanged()
		{
			// Width is updated on the existing Pen instance, so the Pen reference stays the same.
			pen.Width = lineWidth;

			if (LineWidthChanged != null)
				LineWidthChanged(this, EventArgs.Empty);
		}

        DashStyle dashStyle;       
        /// <summary>
        /// Gets or sets the Dashstyle of the Cursor.
        /// </summary>
		[System.ComponentModel.Category("Charting")]
        public DashStyle DashStyle
        {
            get
            {
                return dashStyle;
            }
            set
            {
                if (dashStyle != value)
                {
                    dashStyle = value;    
                    OnDashStyleChanged();
                }
            }
        }
        /// <summary>
        /// Event that is raised when the <see cref="ChartingBase.Cursor.DashStyle"/> property was changed.
        /// </summary>
        public event EventHandler DashStyleChanged;
		/// <summary>
		/// Invokes the <see cref="ChartingBase.Cursor.DashStyleChanged"/> event.
		/// </summary>
		protected virtual void OnDashStyleChanged()
		{
			pen.DashStyle = dashStyle;

			if (DashStyleChanged != null)
				DashStyleChanged(this, EventArgs.Empty);
		}

        bool enabled;
        /// <summary>
        /// Gets or sets the enabled state of this Cursor.
        /// </summary>
        /// <remarks>
        /// A disabled Cursor is like it has not been assigned to the Chart completely. Additionally a disabled Cursor will not fire any CursorValue related Events.
        /// </remarks>
		[System.ComponentModel.Category("Charting")]
        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                if (enabled != value)
                {
                    enabled = value;
                    OnEnabledChanged();
                }
            }
        }
        /// <summary>
        /// Event that is raised when the <see cref="ChartingBase.Cursor.Enabled"/> property was changed.
        /// </summary>
        public event EventHandler EnabledChanged;
		/// <summary>
		/// Invokes the <see cref="ChartingBase.Cursor.EnabledChanged"/> event.
		/// </summary>
		protected internal virtual void OnEnabledChanged()
		{
			if (EnabledChanged != null)
				EnabledChanged(this,EventArgs.Empty);
		}




		/// <summary>
		/// Recomputes CursorValues from Position, one entry per axis, in the chart's axis order. A
		/// horizontal cursor reads the Y axes and a vertical one reads the X axes. An axis count of
		/// zero gives an empty array.
		/// </summary>
		internal void CheckValues()
		{
			if (parentChart != null)
			{
                
				if (direction == CursorDirection.Horizontal)
				{
					double[] dy = new double[parentChart.YAxes.Count];

					for (int i=0;i<dy.Length;i++)
					{
						if (!parentChart.YAxes[i].Logarithmic)
						{
							// Linear axis: Min + position * Difference. With Min 0, Difference 200
							// and position 0.25 this gives 50.
							dy[i] = parentChart.YAxes[i].LabelRange.Min + position * parentChart.YAxes[i].LabelRange.Difference;	
						}
						else
						{
							// On a logarithmic axis the range is held in exponents, so the
							// interpolated exponent is raised to base 10. With Min 1, Difference 2
							// and position 0.5 this gives 10^2 = 100.
							dy[i] = Math.Pow(10,parentChart.YAxes[i].LabelRange.Min + position * parentChart.YAxes[i].LabelRange.Difference);
						}
					}

					// Every call builds a new array, and the setter counts any different array
					// instance as a change. So each recompute raises CursorValuesChanged.
					CursorValues = dy;
				}
				else
				{
					double[] dx = new double[parentChart.XAxes.Count];

					for (int i=0;i<dx.Length; i++)
					{
						if (!parentChart.XAxes[i].Logarithmic)
						{
                                                       
							dx[i] = parentChart.XAxes[i].LabelRange.Min + position * parentChart.XAxes[i].LabelRange.Difference;
						}
						else
						{
							dx[i] = Math.Pow(10, parentChart.XAxes[i].LabelRange.Min + position * parentChart.XAxes[i].LabelRange.Difference);
						}
					}					

					CursorValues = dx;
				}
			}
            else
            {
                // Without a chart the field is reset directly, so no CursorValuesChanged is
                // raised. CursorValues stays an empty array rather than null.
                cursorValues = new double[0];
            }
		}

        /// <summary>
        /// Moves the Cursor by a certain number of pixel.
        /// </summary>
        public void Move(int pixel)
        {
            float difference;
            // A vertical cursor moves along the width and a horizontal one along the height. On a
            // 500 pixel wide canvas, 50 pixels add 0.1 to Position. The Position setter clamps the
            // result to [0..1].
            if (direction == CursorDirection.Vertical)
            {

                difference = (float)pixel / (float)parentChart.Canvas.Width;
                this.Position += difference;
            }
            else
            {
                difference = (float)pixel / (float)parentChart.Canvas .Height;
                this.Position += difference;
            }
        }

        #endregion
    }

    /// <summary>
    /// Event arguments used in the <see cref="ChartingBase.Cursor.CursorValuesChanged"/> eventhandler.
    /// </summary>
    public class CursorChangedEventArgs : EventArgs
    {
        private double[] cursorValues;
        private CursorDirection direction;

        /// <summary>
        /// Initializes a new instance of the <see cref="ChartingBase.CursorChangedEventArgs"/> class.
        /// </summary>
        /// <param name="values">An <see cref="System.Double"/> array with the new values</param>
        /// <param name="direction">The direction</param>
        public CursorChangedEventArgs (double[] values,CursorDirection direction)
        {
            // The array reference is kept as passed, the same instance the Cursor holds in
            // CursorValues.
            cursorValues = values;
            this.direction = direction;            
        }

        /// <summary>
        /// Gets the new <see cref="ChartingBase.Cursor.CursorValues"/>
        /// </summary>
        public double[] CursorValues
        {
            get
            {
                return cursorValues;
            }
        }
        /// <summary>
        /// Gets the <see cref="ChartingBase.CursorDirection"/> of this <see cref="ChartingBase.Cursor"/>.
        /// </summary>
        public CursorDirection Direction
        {
            get
            {
                return direction;
            }
        }
    }
}
