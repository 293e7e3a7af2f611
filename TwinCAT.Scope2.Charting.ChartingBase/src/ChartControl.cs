/*
 * A Windows Forms user control that holds a set of charts and an optional title, places them side
 * by side or stacked, and paints them through one off-screen buffer. Changes to the chart
 * collection, to a chart's enabled state or preferred size, to the layout or to the title lead to
 * SetPreferredSize. That method sums the enabled charts' preferred sizes with the padding. The
 * result becomes MinimumSize and drives SetChartsSize, which assigns positions and shares out
 * spare room. Chart revalidation is deferred: InvokeDetermin marks it as pending, and the next
 * paint runs it when AutoRefresh is on.
 */
namespace TwinCAT.Scope2.Charting.ChartingBase
{
	using System;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Drawing;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// Owns the charts in Charts: it subscribes to each added chart's EnabledChanged and
    /// PreferredSizeChanged events, and it disposes charts when they are removed or cleared, or
    /// when the control itself is disposed.
    /// </summary>
    public class ChartControl : UserControl
	{
		#region members

        /// <summary>
        /// Shared application context from BufferedGraphicsManager, plus the buffer allocated from
        /// it; all painting goes into grafx, which is rebuilt on every resize so it matches the
        /// client area.
        /// </summary>
        BufferedGraphicsContext context;
        BufferedGraphics grafx;

        ChartElementCollection<Chart> charts = null;

        /// <summary>
        /// Created with initiallyOwned false, so no thread holds it until one waits on it; it is
        /// handed out through DrawMutex.
        /// </summary>
        Mutex drawMutex = null;

        bool autoRefresh = true;

        ChartLayout layoutCharts = ChartLayout.Horizontal;
        bool gradientBackground = false;

        /// <summary>
        /// True only while Dispose(true) runs, so that SetPreferredSize does nothing while the
        /// title and charts are being torn down.
        /// </summary>
        bool isDisposing = false;

        /// <summary>
        /// Pending revalidation flag: InvokeDetermin sets it and OnDetermin clears it. OnPaint acts
        /// on it only when AutoRefresh is also true.
        /// </summary>
        bool needDetermin = false;

        #endregion

        #region constructor and destructor

        /// <summary>
        /// The collection handlers are wired before anything can be added, so every chart that
        /// enters the collection gets the enabled and preferred-size subscriptions. The title
        /// starts disabled, and the 10-pixel top padding is the space that SetChartsSize partly
        /// gives to the title.
        /// </summary>
        public ChartControl()
		{
            charts = new ChartElementCollection<Chart>();
            charts.CollectionCleared += new EventHandler<ChartCollectionEventArgs>(Charts_CollectionCleared);
            charts.ElementAdded += new EventHandler<ChartCollectionEventArgs>(Charts_ElementAdded);
            charts.ElementRemoved += new EventHandler<ChartCollectionEventArgs>(Charts_ElemnentRemoved);

            titleLabel = new TextLabel(this);
            titleLabel.Enabled = false;
            titleLabel.EnabledChanged += new EventHandler(titleLabel_EnabledChanged);

            // A plain solid brush of the initial BackColor; SetBrush replaces it whenever the
            // colour, the size or the gradient setting changes.
            this.brush = new SolidBrush(this.BackColor);

            drawMutex = new Mutex(false);

            this.Padding = new Padding(0, 10, 0, 0);

            InitGfx();
        }

		#region Dispose

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
        protected override void Dispose(bool disposing)
        {
            // Releases the buffer first, then invalidates the shared context, which disposes any
            // buffer it still holds. The title, charts and brush follow.
            if (disposing)
            {
                isDisposing = true;
                
                if (grafx != null)
                        grafx.Dispose();

                if (context != null)
                    context.Invalidate();

                if (titleLabel != null)
                    titleLabel.Dispose();

                if (charts != null)
                {
                    foreach (Chart chart in charts)
                        chart.Dispose();

                    charts.Clear();
                    charts = null;
                }

                if (this.brush != null)
                    this.brush.Dispose();
            }  

            base.Dispose(disposing);
            // Reset after the base class finishes, so that layout calls behave normally again
            // afterwards.
            isDisposing = false;
        }

		#endregion

		/// <summary>
		/// Opaque and AllPaintingInWmPaint stop WinForms from erasing the background itself. With
		/// OptimizedDoubleBuffer off, grafx is the only buffer that keeps drawing flicker-free.
		/// </summary>
		private void InitGfx()
		{
			try
			{
				// prevent the OnPaint messages in the base form from erasing the invalidated dirty area
				SetStyle(ControlStyles.AllPaintingInWmPaint, true);

				// no double buffering in the base form, the own buffer is used instead
				SetStyle(ControlStyles.OptimizedDoubleBuffer, false);

				// don't do the base OnPaint default clipping operations
				SetStyle(ControlStyles.Opaque, true);

				// allow the text cache to be used
				SetStyle(ControlStyles.CacheText, true);

				// get the default BufferedGraphicsContext for this AppDomain
				context = BufferedGraphicsManager.Current;
				// A maximum one pixel larger than the control in each direction keeps the request
				// within the context's limit, so Allocate uses the context's own buffer instead of
				// a temporary one.
				context.MaximumBuffer = new Size(Width+1, Height+1);

				// Build a graphics buffer the size of the client rectangle
				grafx = context.Allocate(CreateGraphics(),
					new Rectangle(0, 0, Width, Height));

			}
            catch (Exception err)
            {
                // Failures are only traced, so the control is still constructed; grafx then stays
                // null.
                ErrorhandlerTrace("InitGfx", err);
            }
		}

		/// <summary>
		/// Replaces the buffer with one that matches the current size. The old buffer is disposed
		/// before the new one is allocated, and the temporary Graphics is needed only so that
		/// Allocate can create a compatible buffer.
		/// </summary>
		private void ResetGrafix()
		{
			try
			{
				context.MaximumBuffer = new Size(Width+1, Height+1);
				if (grafx != null)
				{
					grafx.Dispose();
					grafx = null;
				}

				// Build a graphics buffer the size of the client rectangle
				using (Graphics targetGraphics = CreateGraphics())
					grafx = context.Allocate(targetGraphics,
						new Rectangle(0, 0, Width, Height));
			}
            catch (Exception err)
            {
                ErrorhandlerTrace("ResetGrafix", err);
            }

		}

		#endregion

		#region properties

		public ChartElementCollection<Chart> Charts
		{
			get { return charts; }
		}

        public Mutex DrawMutex
        {
            get { return drawMutex; }
        }

        [Category("Charting")]
        public ChartLayout LayoutCharts
        {
            get { return layoutCharts; }
            set 
            {
                // Switching orientation recomputes the preferred size before the charts are
                // placed, because SetChartsSize shares out spare room based on preferredSize.
                if (layoutCharts != value)
                {
                    layoutCharts = value;
                
                    OnLayoutChartsChanged();
                }
            }
        }

        #region Gradient Background

        [Category("Charting")]
        public bool GradientBackground
        {
            get { return gradientBackground; }
            set 
            {
                if (gradientBackground != value)
                {
                    gradientBackground = value;

                    OnGradientBackgroundChanged();
                }
            }
        }

        public event EventHandler GradientBackgroundChanged;

        virtual protected void OnGradientBackgroundChanged()
        {
            SetBrush();

            if (GradientBackgroundChanged != null)
            {
                GradientBackgroundChanged(this, EventArgs.Empty);
            }

        }

        #endregion

        #region Brush

        /// <summary>
        /// The gradient runs at 90 degrees from BackColor at the top to a colour darkened to 85%
        /// per RGB channel at the bottom, with alpha kept. Because it spans the current
        /// ClientRectangle, OnResize rebuilds it. Example: (200, 100, 40) becomes (170, 85, 34)
        /// after the int casts truncate.
        /// </summary>
        private void SetBrush() 
        {
            Brush oldBrush = brush;

            if (gradientBackground)
            {
                float brightnessDelta = 0.850f;

                Color backColor = Color.FromArgb(BackColor.A
                                                 , (int)(BackColor.R * brightnessDelta)
                                                 , (int)(BackColor.G * brightnessDelta)
                                                 , (int)(BackColor.B * brightnessDelta)
                                                 );

                brush = new System.Drawing.Drawing2D.LinearGradientBrush(this.ClientRectangle, BackColor, backColor, 90.0F);            
            }
            else
                brush = new SolidBrush(this.BackColor);

            // The previous brush is disposed only after its replacement is assigned, since OnPaint
            // and OnPaintBackground read brush.
            if (oldBrush != null && oldBrush != brush)
                oldBrush.Dispose();

            this.Invalidate();
        }

        private Brush brush;

        public Brush Brush
        {
            get { return brush; }
        }

        #endregion

        #region PreferredSize

        /// <summary>
        /// Minimum room for the enabled charts and title plus padding, computed by
        /// SetPreferredSize; it also becomes the control's MinimumSize.
        /// </summary>
        private Size preferredSize;

        [Category("Charting")]
        internal Size PreferredSize
        {
            get { return preferredSize; }
            set 
            { 
                if(preferredSize != value)
                {
                    preferredSize = value; 
                
                    OnPreferredSizeChanged();
                }
            }
        }

        internal event EventHandler PreferredSizeChanged;
        
        /// <summary>
        /// Raising MinimumSize above the current size grows the control and triggers OnResize. The
        /// explicit SetChartsSize covers the case where the size stays the same.
        /// </summary>
        virtual protected internal void OnPreferredSizeChanged()
        {
            MinimumSize = PreferredSize;

            SetChartsSize();

            if (PreferredSizeChanged != null)
            {
                PreferredSizeChanged(this, EventArgs.Empty);
            }

        }

        #endregion

        #region Title

        private TextLabel titleLabel;

        [Category("Charting")]
        [Browsable(false)]
        public TextLabel TitleLabel
        {
            get { return titleLabel; }
            internal set 
            {
                if (titleLabel != value)
                {
                    titleLabel = value;

                    OnTitleLabelChanged();
                }
            }
        }

        public event EventHandler TitleLabelChanged;

        virtual protected internal void OnTitleLabelChanged()
        {
            SetChartsSize();

            if (TitleLabelChanged != null)
            {
                TitleLabelChanged(this, EventArgs.Empty);
            }
        }

        #endregion

        #region AutoRefresh

        [Category("Charting")]
        public bool AutoRefresh
        {
            get { return autoRefresh; }
            set 
            {
                if (autoRefresh != value)
                {
                    autoRefresh = value;
                    OnAutoRefreshChanged();
                }
            }
        }

        public event EventHandler AutoRefreshChanged;

        /// <summary>
        /// Only raises the event; InvokeDetermin and OnPaint read the flag directly.
        /// </summary>
        virtual protected internal void OnAutoRefreshChanged()
        {
            if (AutoRefreshChanged != null)
                AutoRefreshChanged(this, EventArgs.Empty);
        }


        #endregion

        #endregion

        #region common methodes

        #region Exception catcher and 

        /// <summary>
        /// Debug.Fail reports only in debug builds; the error is then traced and shown in a message
        /// box owned by the control.
        /// </summary>
        void Errorhandler(Exception err, string location)
        {
            Debug.Fail(err.Message, err.ToString());

            ErrorhandlerTrace(location, err);

            if (this != null)
                MessageBox.Show(this, err.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            else
                MessageBox.Show(err.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Any exception raised while tracing is swallowed, so the catch blocks that call this
        /// method cannot throw again.
        /// </summary>
        void ErrorhandlerTrace(string location, Exception err)
        {
            try
            {
                string ErrSource = "ChartControl";

                ChartingBaseModule.ChartingBaseTrace.TraceError(
                        string.Format("Error in {0}.{1}!", ErrSource, location)
                        , err);
            }
            catch(Exception)
            { 
            }
        }

        #endregion

        #region charts

        /// <summary>
        /// Each collection event is forwarded to a virtual OnChart method; exceptions are traced
        /// and not passed back to the collection.
        /// </summary>
        void Charts_ElemnentRemoved(object sender, ChartCollectionEventArgs e)
        {
            try
            {
                OnChartRemoved(e.Item);
            }
            catch (Exception err)
            {
                ErrorhandlerTrace("Charts_ElementRemoved", err);
            }
        }

        void Charts_ElementAdded(object sender, ChartCollectionEventArgs e)
        {
            try
            {
                OnChartAdded(e.Item);
            }
            catch (Exception err)
            {
                ErrorhandlerTrace("Charts_ElementRemoved", err);
            }
        }

        void Charts_CollectionCleared(object sender, ChartCollectionEventArgs e)
        {
            try
            {
                OnChartsCleared();
            }
            catch (Exception err)
            {
                ErrorhandlerTrace("Charts_ElementRemoved", err);
            }
       }

        /// <summary>
        /// Enabling or disabling a chart changes both the sums in SetPreferredSize and the number
        /// of charts that receive space.
        /// </summary>
        void Chart_EnabledChanged(object sender, EventArgs e)
        {
            try
            {
                SetPreferredSize();
            }
            catch (Exception err)
            {
                ErrorhandlerTrace("Charts_ElementRemoved", err);
            }
        }

        void ChartControl_XAxisAdded(object sender, ChartElementEventArgs e)
        {
            try
            {
                SetPreferredSize();
            }
            catch (Exception err)
            {
                ErrorhandlerTrace("Charts_ElementRemoved", err);
            }
        }

        void Chart_PreferredSizeChanged(object sender, EventArgs e)
        {
            try
            {
                SetPreferredSize();
            }
            catch (Exception err)
            {
                ErrorhandlerTrace("Charts_ElementRemoved", err);
            }
        }

        /// <summary>
        /// Invalidate is needed because showing or hiding the title changes what is painted even
        /// when the preferred size stays the same.
        /// </summary>
        void titleLabel_EnabledChanged(object sender, EventArgs e)
        {
            try
            {
                SetPreferredSize();
                Invalidate();
            }
            catch (Exception err)
            {
                ErrorhandlerTrace("Charts_ElementRemoved", err);
            }
        }

        #region Chart removed, added, cleared and changed

        public event EventHandler<ChartElementEventArgs> ChartRemoved;

        public event EventHandler<ChartElementEventArgs> ChartAdded;

        public event EventHandler ChartsCleared;

        public event EventHandler LayoutChartsChanged;

        /// <summary>
        /// Unsubscribes first, so the chart can no longer trigger layout. ChartRemoved subscribers
        /// receive the chart before it is disposed.
        /// </summary>
        virtual protected void OnChartRemoved(ChartElement chartElement)
        {
            Chart chart = chartElement as Chart;
            chart.EnabledChanged -= Chart_EnabledChanged;
            chart.PreferredSizeChanged -= Chart_PreferredSizeChanged;

            if (ChartRemoved != null)
            {
                ChartRemoved(this, new ChartElementEventArgs(chartElement));
            }

            chart.Dispose();

            SetPreferredSize();
        }

        /// <summary>
        /// The preferred size is recomputed before ChartAdded fires, so handlers see the updated
        /// PreferredSize.
        /// </summary>
        virtual protected void OnChartAdded(ChartElement chartElement)
        {
            (chartElement as Chart).EnabledChanged += Chart_EnabledChanged;
            (chartElement as Chart).PreferredSizeChanged += Chart_PreferredSizeChanged;

            SetPreferredSize();

            if (ChartAdded != null)
            {
                ChartAdded(this, new ChartElementEventArgs(chartElement));
            }
        }

        /// <summary>
        /// Each chart the collection still enumerates is unsubscribed and disposed, then the size
        /// is recomputed.
        /// </summary>
        virtual protected void OnChartsCleared()
        {
            foreach( Chart chart in charts)
            {
                chart.EnabledChanged -= Chart_EnabledChanged;
                chart.PreferredSizeChanged -= Chart_PreferredSizeChanged;

                chart.Dispose();
            }
            
            SetPreferredSize();

            if (ChartsCleared != null)
            {
                ChartsCleared(this, EventArgs.Empty);
            }
        }

        virtual protected void OnLayoutChartsChanged()
        {
            SetPreferredSize();

            SetChartsSize();

            if(LayoutChartsChanged != null)
            {
                LayoutChartsChanged(this, EventArgs.Empty);
            }

        }

        #endregion

        #region window controll

        #region Layout

        /// <summary>
        /// Pending revalidation runs first so that charts paint current data. The whole client area
        /// is filled because Opaque suppresses WinForms' own erase. Everything is drawn into grafx
        /// with the original clip rectangle, then Render copies the buffer to the screen in one
        /// step.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                if (autoRefresh && needDetermin)
                    OnDetermin();

                PaintEventArgs NewArgs = new PaintEventArgs(grafx.Graphics, e.ClipRectangle);

                grafx.Graphics.FillRectangle(brush, this.ClientRectangle);

                base.OnPaint(NewArgs);

                // The title is drawn before the charts, so a chart that overlaps it is painted on
                // top.
                titleLabel.Paint(NewArgs);

                foreach (Chart chart in Charts)
                {
                    chart.Paint(NewArgs);
                }

                grafx.Render(e.Graphics);
            }
            catch (Exception err)
            {
                ErrorhandlerTrace("OnPaint", err);
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            try
            {
                e.Graphics.FillRectangle(brush, this.ClientRectangle);
            }
            catch (Exception err)
            {
                ErrorhandlerTrace("OnPaintBackground", err);
            }
        }

        /// <summary>
        /// The buffer is rebuilt before anything paints at the new size. The brush is rebuilt
        /// because a gradient is tied to the old rectangle, and the charts are resized to share the
        /// new space.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            try
            {
                Size OldSize = this.Size;
                ResetGrafix();
                base.OnResize(e);
                SetBrush();
                SetChartsSize();
            }
            catch (Exception err)
            {
                ErrorhandlerTrace("OnResize", err);
            }
        }

        protected override void OnBackColorChanged(EventArgs e)
        {
            try
            {
                base.OnBackColorChanged(e);

                SetBrush();
            }
            catch (Exception err)
            {
                ErrorhandlerTrace("OnBackColorChanged", err);
            }
        }

        /// <summary>
        /// The whole control is invalidated so that content moved by scrolling is redrawn from the
        /// buffer.
        /// </summary>
        protected override void OnScroll(ScrollEventArgs se)
        {
            try
            {
                base.OnScroll(se);
                Invalidate();
            }
            catch (Exception err)
            {
                ErrorhandlerTrace("OnScoroll", err);
            }
        }

        #endregion


        /// <summary>
        /// Only marks revalidation as needed and requests a paint. With AutoRefresh off, the flag
        /// stays set until ForceDetermin runs, or until AutoRefresh is turned on and a paint
        /// happens.
        /// </summary>
        public void InvokeDetermin()
        {
            needDetermin = true;
            
            if (AutoRefresh)
                Invalidate();
        }

        /// <summary>
        /// Validates the charts at once, regardless of AutoRefresh, without requesting a repaint.
        /// </summary>
        public void ForceDetermin()
        {
            OnDetermin();
        }

        /// <summary>
        /// The flag is cleared even when no window handle exists yet, so a request made before the
        /// handle is created is dropped rather than kept.
        /// </summary>
        private void OnDetermin()
        {
            needDetermin = false;

            if(IsHandleCreated)
            {
                foreach (Chart chart in charts)
                    chart.Validate();
            }
        }
         
        #endregion

        /// <summary>
        /// Example with padding (0,10,0,0) and a 400x300 client area: ySize is 290, xSize is 400
        /// and the start point is (0,10). A title 13 pixels high moves up to y=5, leaving ySize 282
        /// with charts starting at y=18. Horizontal, with chart widths 150 and 100 and
        /// preferredSize width 250, each chart gains 75, giving 225x282 at x=0 and 175x282 at
        /// x=225.
        /// </summary>
        private void SetChartsSize()
        {
            int ySize = ClientRectangle.Height - Padding.Vertical;
            int xSize = ClientRectangle.Width  - Padding.Horizontal;

            Point newLocation = new Point(ClientRectangle.Left + Padding.Left, ClientRectangle.Top + Padding.Top);

            // The title occupies the lower half of the top padding plus one font height, and the
            // charts start directly below it.
            if (titleLabel.Enabled)
            {
                ySize += Padding.Top / 2;
                newLocation.Y -= Padding.Top / 2;

                titleLabel.Location = newLocation;
                titleLabel.Size = new Size(xSize, titleLabel.Font.Height);

                ySize -= titleLabel.Size.Height;

                newLocation.Y += titleLabel.Size.Height;
            }

            int iChartCount = 0;
            Chart chart = null;

            foreach(Chart c in charts)
            {
                chart = c as Chart;

                if(chart.Enabled)
                    iChartCount++;
            }

            // With no enabled charts nothing is moved; disabled charts always keep their previous
            // bounds.
            if (iChartCount == 0) return;

            int horizontalFree = 0;
            int verticalFree   = 0;

            if(layoutCharts == ChartLayout.Horizontal)
            {
                // Spare width is split with integer division, so up to one pixel fewer than the
                // chart count stays unused at the right. When the control is narrower than
                // preferred, each chart gets exactly its preferred width.
                if(xSize > preferredSize.Width)
                    horizontalFree = (xSize - preferredSize.Width) / iChartCount;

                foreach(Chart c in charts)
                {
                    chart = c as Chart;

                    if(chart.Enabled)
                    {
                        chart.Location = newLocation;
                        chart.Size = new Size(chart.PreferredSize.Width + horizontalFree, ySize);      

                        newLocation.X += chart.Size.Width;
                    }
                }
            }
            else
            {
                // Each enabled chart gets its preferred height plus an equal share of the height
                // above PreferredSize. For example, a 300-pixel-high client with a preferred
                // height of 200 and two charts adds 50 to each.
                if (ySize > preferredSize.Height)
                    verticalFree = (ClientRectangle.Height - PreferredSize.Height) / iChartCount;

                foreach (Chart c in charts)
                {
                    chart = c as Chart;

                    if (chart.Enabled)
                    {
                        chart.Location = newLocation;
                        chart.Size = new Size(xSize, chart.PreferredSize.Height + verticalFree);

                        newLocation.Y += chart.Size.Height;
                    }
                }
            }
        }

        /// <summary>
        /// Horizontal: the width is the padding plus the sum of the enabled charts' widths, and the
        /// height is the larger of the padding-plus-title height and the tallest chart. Vertical
        /// swaps the roles. Example: padding (0,10,0,0), a title 13 high, charts 150x200 and
        /// 100x180. ySize goes 10, then 18, then 200, and xSize reaches 250, so the result is
        /// 250x200.
        /// </summary>
        private void SetPreferredSize()
        {
            // Skipped during Dispose, while the title and charts are being disposed.
            if (isDisposing)
                return;

            int xSize = Padding.Horizontal;
            int ySize = Padding.Vertical;

            if (titleLabel.Enabled)
            {
                ySize -= Padding.Vertical / 2;
                ySize += titleLabel.Size.Height;
            }

            Chart chart;

            if(layoutCharts == ChartLayout.Horizontal)
            {
                foreach(Chart c in charts)
                {
                    chart = c as Chart;

                    if(chart.Enabled)
                    {
                        if(chart.PreferredSize.Height > ySize)
                            ySize = chart.PreferredSize.Height;

                        xSize += chart.PreferredSize.Width;
                    }
                }
            }
            else
            {
                foreach (Chart c in charts)
                {
                    chart = c as Chart;

                    if (chart.Enabled)
                    {
                        if (chart.PreferredSize.Width > xSize)
                            xSize = chart.PreferredSize.Width;

                        ySize += chart.PreferredSize.Height;
                    }
                }
            }

            // The property raises OnPreferredSizeChanged only when the value differs; that call
            // sets MinimumSize and lays out the charts.
            PreferredSize = new Size(xSize, ySize);
        }

        /// <summary>
        /// If the preferred size is unchanged, this only repaints and SetChartsSize is not called.
        /// </summary>
        public void ReLayout() 
        {
            SetPreferredSize();
            Invalidate();
        }

        #region Designer generated code
		
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// ChartControl
			// 
			this.Name = "ChartControl";
			this.ResumeLayout(false);
		}
        #endregion

        #endregion  

        #endregion

        /// <summary>
        /// Horizontal places enabled charts side by side sharing the full height; Vertical stacks
        /// them top to bottom sharing the full width.
        /// </summary>
        public enum ChartLayout
        {
            Horizontal, Vertical
        }
    }
}
