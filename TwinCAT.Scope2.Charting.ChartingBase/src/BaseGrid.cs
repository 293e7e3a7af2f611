namespace TwinCAT.Scope2.Charting.ChartingBase
{
	using System;
	using System.Drawing;
	using System.Drawing.Drawing2D;

	/// <summary>
	/// The Grid describes how the chart Axis displays Grid in the chart area.
	/// </summary>
	public class BaseGrid : IGrid, IDisposable
	{
		Axis parentAxis;
		bool visible;
		bool enabled;
		Color color;
		int lineWidth;
		/// <summary>
		/// Neither this nor dashStyle is set in the constructor, so they start at 0 and
		/// DashStyle.Solid.
		/// </summary>
		int visibleBaseTicks;
		DashStyle dashStyle;
		Pen pen;

		protected bool disposed = false;
		/// <summary>
		/// Initializes an instance of the <see cref="BaseGrid"/> class associating it with the parent Axis.
		/// </summary>
		/// <param name="parentAxis">Parent Axis</param>
		public BaseGrid(Axis parentAxis)
		{
			this.parentAxis = parentAxis;
			this.visible        = true;
			this.lineWidth      = 1;
			this.enabled        = true;
			this.color          = Color.DarkGray;
			// Built from the initial colour and width. The Color and LineWidth setters only raise
			// events and leave this pen unchanged.
			this.pen            = new Pen(this.color, lineWidth);
			// This sets the pen's own dash style; the DashStyle property is a separate value and
			// stays Solid.
			pen.DashStyle       = DashStyle.Dot;
		}

		public bool Disposed
		{
			get { return disposed; }
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					if (pen != null)
						pen.Dispose();
				}
			}
			// Set on every call, including the finalizer path, so later calls skip the release.
			disposed = true;
		}

		/// <summary>
		/// Passes false, so the pen is not touched from the finalizer thread.
		/// </summary>
		~BaseGrid()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose (true);
			// After an explicit Dispose, the finalizer has nothing left to do.
			GC.SuppressFinalize (this);
		}

		/// <summary>
		/// Gets the parent axis.
		/// </summary>
		public Axis ParentAxis
		{ 
			get { return parentAxis; }
		}

		#region VisibleBaseTicks

		/// <summary>
		/// Gets or sets the number of visible base ticks.
		/// </summary>
		public int VisibleBaseTicks
		{
			get { return visibleBaseTicks; }
			// Stored without range checks; negative values are accepted.
			set { visibleBaseTicks=value; }
		}

		#endregion

		#region DashStyle

		/// <summary>
		/// Gets or sets the dash style.
		/// </summary>
		public DashStyle DashStyle
		{
			get { return dashStyle; }
			set { dashStyle=value; }
		}

		#endregion

		#region Visible

		/// <summary>
		/// Gets or sets a value indicating whether the grid will be displayed or not.
		/// </summary>
		public bool Visible
		{
			get { return visible; }
			set
			{
				// Events fire only on an actual change, and the same applies to Enabled, Color and
				// LineWidth.
				if (visible != value)
				{
					visible = value;
					OnVisibleChanged();
				}
			}
		}

		/// <summary>
		/// Occurs when VisibleChanged is raised.
		/// </summary>
		public event System.EventHandler VisibleChanged;

		/// <summary>
		/// Raises the <see cref="VisibleChanged"/> event.
		/// </summary>
		/// <remarks>
		/// Do not raise VisibleChanged directly,
		/// or call OnVisibleChanged to simulate the event.
		/// Instead, call <see cref="Visible"/> to do both.
		/// </remarks>
		/// <seealso cref="Visible"/>
		/// <seealso cref="VisibleChanged"/>
		internal protected virtual void OnVisibleChanged()
		{
			VisibleChanged?.Invoke(this, EventArgs.Empty);
		}

		#endregion

		#region Enabled

		/// <summary>
		/// Gets or sets a value indicating if grid is enabled or not.
		/// </summary>
		/// <value><c>True</c> if enabled; otherwise <c>false</c>.</value>
		public bool Enabled
		{
			get { return enabled; }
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
		/// Occurs when EnabledChanged is raised.
		/// </summary>
		public event System.EventHandler EnabledChanged;

		/// <summary>
		/// Raises the <see cref="EnabledChanged"/> event.
		/// </summary>
		/// <remarks>
		/// Do not raise EnabledChanged directly,
		/// or call OnEnabledChanged to simulate the event.
		/// Instead, call <see cref="Enabled"/> to do both.
		/// </remarks>
		/// <seealso cref="Enabled"/>
		/// <seealso cref="EnabledChanged"/>
		internal protected virtual void OnEnabledChanged()
		{
			EnabledChanged?.Invoke(this, EventArgs.Empty);
		}

		#endregion

		#region Color

		/// <summary>
		/// Gets or sets the color.
		/// </summary>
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

		/// <summary>
		/// Occurs when ColorChanged is raised.
		/// </summary>
		public event System.EventHandler ColorChanged;

		/// <summary>
		/// Raises the <see cref="ColorChanged"/> event.
		/// </summary>
		/// <remarks>
		/// Do not raise ColorChanged directly,
		/// or call OnColorChanged to simulate the event.
		/// Instead, call <see cref="Color"/> to do both.
		/// </remarks>
		/// <seealso cref="Color"/>
		/// <seealso cref="ColorChanged"/>
		internal protected virtual void OnColorChanged()
		{
			ColorChanged?.Invoke(this, EventArgs.Empty);
		}

		#endregion

		#region LineWidth

		/// <summary>
		/// Gets or sets line width.
		/// </summary>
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

		/// <summary>
		/// Occurs when LineWidthChanged is raised.
		/// </summary>
		public event System.EventHandler LineWidthChanged;

		/// <summary>
		/// Raises the <see cref="LineWidthChanged"/> event.
		/// </summary>
		/// <remarks>
		/// Do not raise LineWidthChanged directly,
		/// or call OnLineWidthChanged to simulate the event.
		/// Instead, call <see cref="LineWidth"/> to do both.
		/// </remarks>
		/// <seealso cref="LineWidth"/>
		/// <seealso cref="LineWidthChanged"/>
		internal protected virtual void OnLineWidthChanged()
		{
			LineWidthChanged?.Invoke(this, EventArgs.Empty);
		}

		#endregion

		#region Pen

		/// <summary>
		/// Gets or sets the pen.
		/// </summary>
		public Pen Pen
		{
			get { return pen; }
			// Replaces the reference without raising an event. Dispose releases whichever pen is
			// stored at that time.
			set { pen = value; }
		}

		#endregion
	}
}
