using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using TwinCAT.Scope2.Tools;

namespace TwinCAT.Scope2.Charting.ChartingBase
{
    public class Chart : ChartElement
    {
        private ChartCanvasBase canvas;
        private ChartElementCollection<Axis> xAxes;
        private ChartElementCollection<Axis> yAxes;
        private GraphCollection graphs;
        private bool autoZoom;
        private bool autoPanning;
        private CursorCollection cursors;
        private bool scaleAfterZoom;
        private TextLabel titleLabel;
        private ValueRange[] resetXScaleRanges;
        private ValueRange[] resetYScaleRanges;

        //-----  PUBLIC  -------------------------------

        public Chart(ChartElement parent, ChartFactoryBase factory)
            : base(parent)
        {
            InitCanvas(factory);
            InitAxes();
            InitLocals();
            InitCursor();
        }

        public Chart(ChartControl parentControl, ChartFactoryBase factory)
            : base(parentControl)
        {
            InitCanvas(factory);
            InitAxes();
            InitLocals();
            InitCursor();
        }

        private void InitLocals()
        {
            titleLabel = new TextLabel(this);
            titleLabel.Enabled = false;
            titleLabel.EnabledChanged += new EventHandler(titleLabel_EnabledChanged);
            SubElements.Add(titleLabel);

            Margin = new Padding(20, 10, 20, 5);
            graphs = new GraphCollection();
        }

        private void InitCanvas(ChartFactoryBase factory)
        {
            canvas = factory.CreateChart(this);
            canvas.ZoomEnds += new EventHandler<MouseCancelEventArgs>(canvas_ZoomEnds);
            canvas.PanningEnds += new EventHandler<MouseCancelEventArgs>(canvas_PanningEnds);
            canvas.ScaleWheelStarts += new EventHandler<ScaleEventArgs>(canvas_ScaleWheelStarts);
            canvas.ScaleWheelScaling += new EventHandler<ScaleEventArgs>(canvas_ScaleWheelScaling);
            canvas.ScaleWheelEnds += new EventHandler<ScaleEventArgs>(canvas_ScaleWheelEnds);

            canvas.Parent = ParentControl;
            ParentControl.Controls.Add(canvas);

            canvas.BackColor = SystemColors.Control;
            canvas.MinimumSize = new System.Drawing.Size(100, 60);
        }

        private void InitCursor()
        {
            cursors = new CursorCollection();
            cursors.CursorCollectionCleared += new EventHandler<CursorCollectoinMultiEventArgs>(cursors_CursorCollectionCleared);
            cursors.CursorRemoved += new EventHandler<CursorCollectoinEventArgs>(cursors_CursorRemoved);
            cursors.CursorAdded += new EventHandler<CursorCollectoinEventArgs>(cursors_CursorAdded);
        }

        public ChartCanvasBase Canvas
        {
            get { return canvas; }
        }

        public ChartElementCollection<Axis> XAxes
        {
            get { return xAxes; }
        }

        public ChartElementCollection<Axis> YAxes
        {
            get { return yAxes; }
        }

        public GraphCollection Graphs
        {
            get { return graphs; }
            internal set { graphs = value; }
        }

        [System.ComponentModel.Category("Charting")]
        public bool AutoZoom
        {
            get { return autoZoom; }
            set
            {
                if (autoZoom != value)
                {
                    autoZoom = value;
                    OnAutoZoomChanged();
                }
            }
        }
        public event EventHandler AutoZoomChanged;

        protected virtual void OnAutoZoomChanged()
        {
            if (AutoZoomChanged != null)
            {
                AutoZoomChanged(this, new EventArgs());
            }
        }

        [System.ComponentModel.Category("Charting")]
        public bool AutoPanning
        {
            get { return autoPanning; }
            set
            {
                if (autoPanning != value)
                {
                    autoPanning = value;
                    OnAutoPanningChanged();
                }
            }
        }
        public event EventHandler AutoPanningChanged;

        protected virtual void OnAutoPanningChanged()
        {
            if (AutoPanningChanged != null)
            {
                AutoPanningChanged(this, new EventArgs());
            }
        }

        public CursorCollection Cursors
        {
            get { return cursors; }
        }

        [System.ComponentModel.Category("Charting")]
        public bool ScaleAfterZoom
        {
            get
            {
                return scaleAfterZoom;
            }
            set
            {
                if (scaleAfterZoom != value)
                {
                    scaleAfterZoom = value;
                    OnScaleAfterZoomChanged();
                }
            }
        }
        public event EventHandler ScaleAfterZoomChanged;

        protected virtual void OnScaleAfterZoomChanged()
        {
            if (ScaleAfterZoomChanged != null)
            {
                ScaleAfterZoomChanged(this, new EventArgs());
            }
        }

        [System.ComponentModel.Category("Charting")]
        public TextLabel TitelLabel
        {
            get
            {
                return titleLabel;
            }
            set
            {
                if (titleLabel != value)
                {
                    titleLabel = value;
                    OnTitelLabelChanged();
                }
            }
        }
        public event EventHandler TitelLabelChanged;

        protected internal virtual void OnTitelLabelChanged()
        {
            if (TitelLabelChanged != null)
            {
                TitelLabelChanged(this, new EventArgs());
            }
        }

        //-----  PRIVATE  -------------------------------

        private void xAxes_ElementRemoved(object sender, ChartCollectionEventArgs e)
        {
            OnXaxisRemoved(e);
        }

        private void xAxes_ElementAdded(object sender, ChartCollectionEventArgs e)
        {
            OnXAxisAdded(e);
        }

        private void xAxes_CollectionCleared(object sender, ChartCollectionEventArgs e)
        {
            OnXAxesCleared();
        }

        private void yAxes_ElementRemoved(object sender, ChartCollectionEventArgs e)
        {
            OnYaxisRemoved(e);
        }

        private void yAxes_ElementAdded(object sender, ChartCollectionEventArgs e)
        {
            OnYAxisAdded(e);
        }

        private void yAxes_CollectionCleared(object sender, ChartCollectionEventArgs e)
        {
            OnYAxesCleared();
        }

        //------------------------------------------------------------------

        private void canvas_ZoomEnds(object sender, MouseCancelEventArgs e)
        {
            if (Math.Abs(e.MoveX) < 10 || Math.Abs(e.MoveY) < 10)
                return;

            Rectangle zoomrect = new Rectangle(e.StartLocation.X - canvas.Margin.Left + Math.Min(e.MoveX, 0), e.StartLocation.Y - canvas.Margin.Top + Math.Min(e.MoveY, 0), Math.Abs(e.MoveX), Math.Abs(e.MoveY));

            if (autoZoom)
            {
                foreach (Axis baum in yAxes)
                {
                    Axis y = baum;
                    if (!y.Logarithmic)
                    {
                        double dist = y.DisplayRange.Difference;
                        double newmin = y.DisplayRange.Min + (canvas.CanvasRect.Height - zoomrect.Bottom) * dist / canvas.CanvasRect.Height;
                        double newmax = y.DisplayRange.Min + (canvas.CanvasRect.Height - zoomrect.Top) * dist / canvas.CanvasRect.Height;
                        if (newmax - newmin > y.ConnectedRange.Difference / 10000)
                        {
                            y.Autoscale = false;
                            y.FixLabels = false;
                            if (scaleAfterZoom)
                                y.ManualRange = ScaleAutomat.Scale(new ValueRange(newmin, newmax), y.VisibleBaseTicks, y.AutoScalePrecission, 1);
                            else
                                y.ManualRange = new ValueRange(newmin, newmax);
                        }
                    }
                    else
                    {
                        double move = (double)(zoomrect.Bottom - canvas.CanvasRect.Top) / (double)canvas.CanvasRect.Height;
                        double val = y.DisplayRange.Max - move * y.DisplayRange.Difference;
                        double newmin = Math.Pow(10, val);

                        move = (double)(zoomrect.Top - canvas.CanvasRect.Top) / (double)canvas.CanvasRect.Height;
                        val = y.DisplayRange.Max - move * y.DisplayRange.Difference;
                        double newmax = Math.Pow(10, val);
                        if (newmax - newmin > y.ConnectedRange.Difference / 10000)
                        {
                            y.Autoscale = false;
                            y.FixLabels = false;
                            if (scaleAfterZoom)
                            {
                                y.ManualRange = new ValueRange(newmin, newmax);
                                y.Scale();
                            }
                            else
                                y.ManualRange = new ValueRange(newmin, newmax);
                        }
                    }
                }
                foreach (Axis baum in xAxes)
                {
                    Axis x = baum;
                    if (!x.Logarithmic)
                    {
                        double xdist = x.DisplayRange.Difference;
                        double newmin = x.DisplayRange.Min + zoomrect.Left * xdist / canvas.CanvasRect.Width;
                        double newmax = x.DisplayRange.Min + zoomrect.Right * xdist / canvas.CanvasRect.Width;
                        if (newmax - newmin > x.ConnectedRange.Difference / 10000)
                        {
                            x.Autoscale = false;
                            x.FixLabels = false;
                            if (scaleAfterZoom)
                                x.ManualRange = ScaleAutomat.Scale(new ValueRange(newmin, newmax), x.VisibleBaseTicks, x.AutoScalePrecission, 1);
                            else
                                x.ManualRange = new ValueRange(newmin, newmax);
                        }
                    }
                    else
                    {
                        double newmin = Math.Pow(10, x.DisplayRange.Min + (zoomrect.Left - canvas.CanvasRect.Left) * x.DisplayRange.Difference / canvas.CanvasRect.Width);
                        double newmax = Math.Pow(10, x.DisplayRange.Min + (zoomrect.Right - canvas.CanvasRect.Left) * x.DisplayRange.Difference / canvas.CanvasRect.Width);
                        if (newmax - newmin > x.ConnectedRange.Difference / 10000)
                        {
                            x.Autoscale = false;
                            x.FixLabels = false;
                            if (scaleAfterZoom)
                            {
                                x.ManualRange = new ValueRange(newmin, newmax);
                                x.Scale();
                            }
                            else
                                x.ManualRange = new ValueRange(newmin, newmax);
                        }
                    }
                }
            }
            else
            {   //---------- Zoom mit Event ermitteln
                ZoomEventArgs re = new ZoomEventArgs();

                foreach (Axis baum in xAxes)
                {
                    Axis x = baum;
                    if (!x.Logarithmic)
                    {
                        double xdist = x.DisplayRange.Difference;
                        double newmin = x.DisplayRange.Min + zoomrect.Left * xdist / canvas.CanvasRect.Width;
                        double newmax = x.DisplayRange.Min + zoomrect.Right * xdist / canvas.CanvasRect.Width;
                        if (newmax < newmin)
                        { double h = newmin; newmin = newmax; newmax = h; }

                        if (newmax - newmin > x.ConnectedRange.Difference / 10000)
                        {
                            if (scaleAfterZoom)
                            {
                                ValueRange vr = ScaleAutomat.Scale(new ValueRange(0, newmax - newmin), x.VisibleBaseTicks, x.AutoScalePrecission, 1);
                                vr = new ValueRange(newmin + vr.Min, newmin + vr.Max);
                                re.AxisRanges.Add(x, vr);
                            }
                            else
                            {
                                ValueRange vr = new ValueRange(newmin, newmax);
                                re.AxisRanges.Add(x, vr);
                            }
                        }
                        else
                        {
                            ValueRange vr = x.DisplayRange;
                            re.AxisRanges.Add(x, vr);
                        }
                    }
                    else
                    {
                        double newmin = Math.Pow(10, x.DisplayRange.Min + (zoomrect.Left - canvas.CanvasRect.Left) * x.DisplayRange.Difference / canvas.CanvasRect.Width);
                        double newmax = Math.Pow(10, x.DisplayRange.Min + (zoomrect.Right - canvas.CanvasRect.Left) * x.DisplayRange.Difference / canvas.CanvasRect.Width);
                        if (newmax - newmin > x.ConnectedRange.Difference / 10000)
                        {
                            re.AxisRanges.Add(x, new ValueRange(newmin, newmax));
                        }
                    }
                }
                foreach (Axis baum in yAxes)
                {
                    Axis y = baum;
                    if (!y.Logarithmic)
                    {
                        double dist = y.DisplayRange.Difference;
                        double newmin = y.DisplayRange.Min + (canvas.CanvasRect.Height - zoomrect.Bottom) * dist / canvas.CanvasRect.Height;
                        double newmax = y.DisplayRange.Min + (canvas.CanvasRect.Height - zoomrect.Top) * dist / canvas.CanvasRect.Height;
                        if (newmax < newmin)
                        { double h = newmin; newmin = newmax; newmax = h; }
                        if (newmax - newmin > y.ConnectedRange.Difference / 10000)
                        {
                            if (scaleAfterZoom)
                            {
                                ValueRange vr = ScaleAutomat.Scale(new ValueRange(newmin, newmax), y.VisibleBaseTicks, y.AutoScalePrecission, 1);
                                re.AxisRanges.Add(y, vr);
                            }
                            else
                            {
                                ValueRange vr = new ValueRange(newmin, newmax);
                                re.AxisRanges.Add(y, vr);
                            }
                        }
                        else
                        {
                            ValueRange vr = y.DisplayRange;
                            re.AxisRanges.Add(y, vr);
                        }
                    }
                    else
                    {
                        double move = (double)(zoomrect.Bottom - canvas.CanvasRect.Top) / (double)canvas.CanvasRect.Height;
                        double val = y.DisplayRange.Max - move * y.DisplayRange.Difference;
                        double newmin = Math.Pow(10, val);

                        move = (double)(zoomrect.Top - canvas.CanvasRect.Top) / (double)canvas.CanvasRect.Height;
                        val = y.DisplayRange.Max - move * y.DisplayRange.Difference;
                        double newmax = Math.Pow(10, val);
                        if (newmax - newmin > y.ConnectedRange.Difference / 10000)
                        {
                            re.AxisRanges.Add(y, new ValueRange(newmin, newmax));
                        }
                    }
                }

                if (ZoomEnds != null)
                {
                    ZoomEnds(this, re);
                }
            }
        }

        private void canvas_ScaleWheelStarts(object sender, ScaleEventArgs e)
        {
            resetXScaleRanges = new ValueRange[xAxes.Count];
            for (int i = 0; i < xAxes.Count; i++)
            {
                resetXScaleRanges[i] = xAxes[i].DisplayRange;
            }

            resetYScaleRanges = new ValueRange[yAxes.Count];
            for (int i = 0; i < yAxes.Count; i++)
            {
                resetYScaleRanges[i] = yAxes[i].DisplayRange;
            }
        }

        private void canvas_ScaleWheelScaling(object sender, ScaleEventArgs e)
        {
            double factor, size;
            double scaleFactor = 0.9;

            if (canvas.DefaultMouseMode != MouseMode.PanningHorizontalOnly &&
                canvas.DefaultMouseMode != MouseMode.ZoomHorizontalOnly)
            {
                foreach (Axis baum in yAxes)
                {
                    Axis y = baum;
                    if (!y.Logarithmic)
                    {
                        // Faktor und neue Grösse für Linear
                        if (y.LabelFormatType == LabelFormatType.NumericLarge || y.LabelFormatType == LabelFormatType.NumericShort)
                        {
                            factor = Math.Pow(scaleFactor, e.ScaleSteps);
                            size = y.DisplayRange.Difference * factor;
                        }
                        else
                        {
                            int order = (int)Math.Log10(y.DisplayRange.Difference);
                            size = y.DisplayRange.Difference - e.ScaleSteps * (long)Math.Pow(10, order - 1) * 2;
                            factor = size / y.DisplayRange.Difference;
                         }

                        double val = y.DisplayRange.Max - e.ScalePosition_Y * y.DisplayRange.Difference;
                        double val2 = val + e.ScalePosition_Y * size;
                        double val3 = val2 - size;

                        if (val2 - val3 > y.ConnectedRange.Difference / 10000)
                        {
                            y.Autoscale = false;
                            if (val3 < y.ConnectedRange.Min) val3 = y.ConnectedRange.Min;
                            if (val2 > y.ConnectedRange.Max) val2 = y.ConnectedRange.Max;

                            y.ManualRange = new ValueRange(val3, val2);
                        }
                    }
                    else
                    {
                        // Faktor und neue Grösse für Log
                        float factor2 = 1 - ((float)e.ScaleSteps / 10f);
                        double x = 0;
                        double y_ = 0;
                        if (e.ScaleSteps < 0)
                        {
                            x = Math.Pow(10, y.LabelRange.Min) / factor2;
                            y_ = Math.Pow(10, y.LabelRange.Max) * factor2;
                            y.Autoscale = false;
                            y.FixLabels = false;
                            y.ManualRange = new ValueRange(x, y_);
                        }
                        else
                        {
                            if (y.VisibleBaseTicks > 2)
                            {
                                x = Math.Pow(10, y.LabelRange.Min + y.LabelRange.Difference / y.VisibleBaseTicks) / factor2;
                                y_ = Math.Pow(10, y.LabelRange.Min + (y.VisibleBaseTicks - 1) * (y.LabelRange.Difference / y.VisibleBaseTicks)) * factor2;
                                y.Autoscale = false;
                                y.FixLabels = false;
                                y.ManualRange = new ValueRange(x, y_);
                            }
                        }
                    }
                }
            }

            foreach (Axis baum in xAxes)
            {
                Axis x = baum;
                if (!x.Logarithmic)
                {
                    // Faktor und neue Grösse für Linear
                    if (x.LabelFormatType == LabelFormatType.NumericLarge || x.LabelFormatType == LabelFormatType.NumericShort)
                    {
                        factor = Math.Pow(scaleFactor, e.ScaleSteps);
                        size = x.DisplayRange.Difference * factor;
                    }
                    else
                    {
                        int order = (int)Math.Log10(x.DisplayRange.Difference);
                        size = x.DisplayRange.Difference - e.ScaleSteps * (long)Math.Pow(10, order-1) * 2;
                        factor = size / x.DisplayRange.Difference;
                    }

                    double val = x.DisplayRange.Min + e.ScalePosition_X * x.DisplayRange.Difference;
                    double val2 = val - e.ScalePosition_X * size;
                    double val3 = val2 + size;

                    if (val3 - val2 > x.ConnectedRange.Difference / 10000)
                    {
                        x.Autoscale = false;
                        x.ManualRange = new ValueRange(val2, val3);
                    }
                }
                else
                {
                    // Faktor und neue Grösse für Log
                    float factor2 = 1 - ((float)e.ScaleSteps / 10f);
                    double x_ = 0;
                    double y_ = 0;
                    if (e.ScaleSteps < 0)
                    {
                        x_ = Math.Pow(10, x.LabelRange.Min) / factor2;
                        y_ = Math.Pow(10, x.LabelRange.Max) * factor2;
                        x.Autoscale = false;
                        x.FixLabels = false;
                        x.ManualRange = new ValueRange(x_, y_);
                    }
                    else
                    {
                        if (x.VisibleBaseTicks > 1)
                        {
                            x_ = Math.Pow(10, x.LabelRange.Min + x.LabelRange.Difference / x.VisibleBaseTicks) / factor2;
                            y_ = Math.Pow(10, x.LabelRange.Min + (x.VisibleBaseTicks - 1) * (x.LabelRange.Difference / x.VisibleBaseTicks)) * factor2;
                            x.Autoscale = false;
                            x.FixLabels = false;
                            x.ManualRange = new ValueRange(x_, y_);
                        }
                    }
                }
            }
        }

        private void canvas_ScaleWheelEnds(object sender, ScaleEventArgs e)
        {   
            if (!e.Cancel)
            {
                // Skalieren
                if (autoZoom)
                {
                    if (scaleAfterZoom)
                    {
                        foreach (Axis baum in yAxes)
                        {
                            Axis y = baum;
                            if (!y.Logarithmic)
                                y.ManualRange = ScaleAutomat.Scale(y.ManualRange, y.VisibleBaseTicks, y.AutoScalePrecission, 1);
                        }
                        foreach (Axis baum in xAxes)
                        {
                            Axis x = baum;
                            if (!x.Logarithmic)
                                x.ManualRange = ScaleAutomat.Scale(x.ManualRange, x.VisibleBaseTicks, x.AutoScalePrecission, 1);
                        }
                    }
                }
                else
                {
                    ZoomEventArgs re = new ZoomEventArgs();

                    for (int i = 0; i < xAxes.Count; i++)
                    {
                        Axis x = xAxes[i];
                        if (scaleAfterZoom && x.LabelFormatType != LabelFormatType.TimeSpan)
                        {
                            ValueRange vr = ScaleAutomat.Scale(x.DisplayRange, x.VisibleBaseTicks, x.AutoScalePrecission, 1);
                            re.AxisRanges.Add(x, vr);
                            x.ManualRange = resetXScaleRanges[i];
                        }
                        else
                        {
                            re.AxisRanges.Add(x, x.DisplayRange);
                            x.ManualRange = resetXScaleRanges[i];
                        }
                    }

                    for (int i = 0; i < yAxes.Count; i++)
                    {
                        Axis y = yAxes[i];
                        if (!y.Logarithmic)
                        {
                            if (scaleAfterZoom)
                            {
                                ValueRange vr = ScaleAutomat.Scale(y.DisplayRange, y.VisibleBaseTicks, y.AutoScalePrecission, 1);
                                re.AxisRanges.Add(y, vr);
                                y.ManualRange = resetYScaleRanges[i];
                            }
                            else
                            {
                                re.AxisRanges.Add(y, y.DisplayRange);
                                y.ManualRange = resetYScaleRanges[i];
                            }
                        }
                    }

                    if (ZoomEnds != null)
                    {
                        ZoomEnds(this, re);
                    }
                }
            }
            else
            {
                // Rausholen
                for (int i = 0; i < resetXScaleRanges.Length; i++)
                {
                    xAxes[i].ManualRange = resetXScaleRanges[i];
                }
                for (int i = 0; i < resetYScaleRanges.Length; i++)
                {
                    yAxes[i].ManualRange = resetYScaleRanges[i];
                }
            }
        }

        private void canvas_PanningEnds(object sender, MouseCancelEventArgs e)
        {
            if (autoPanning)
            {
                foreach (Axis baum in yAxes)
                {
                    Axis y = baum;
                    if (!y.Logarithmic)
                    {
                        double dif = y.DisplayRange.Difference;

                        double newmin = y.DisplayRange.Min + e.MoveY * dif / canvas.CanvasRect.Height;
                        double newmax = y.DisplayRange.Max + e.MoveY * dif / canvas.CanvasRect.Height;
                        y.Autoscale = false;
                        ValueRange vr = new ValueRange(newmin, newmax);

                        if (scaleAfterZoom)
                        {
                            ValueRange vr2 = ScaleAutomat.Scale(vr, y.VisibleBaseTicks, y.AutoScalePrecission + 1, 0);
                            y.ManualRange = vr2;
                        }
                        else
                        {
                            y.ManualRange = vr;
                        }
                    }
                }
                foreach (Axis baum in xAxes)
                {
                    Axis x = baum;
                    if (!x.Logarithmic)
                    {
                        double dif = x.DisplayRange.Difference;
                        double newmin = x.DisplayRange.Min - e.MoveX * dif / canvas.CanvasRect.Width;
                        double newmax = x.DisplayRange.Max - e.MoveX * dif / canvas.CanvasRect.Width;
                        x.Autoscale = false;
                        ValueRange vr = new ValueRange(newmin, newmax);

                        if (scaleAfterZoom)
                        {
                            ValueRange vr2 = ScaleAutomat.Scale(vr, x.VisibleBaseTicks, x.AutoScalePrecission + 1, 0);
                            x.ManualRange = vr2;
                        }
                        else
                        {
                            x.ManualRange = vr;
                        }
                    }
                }
                // Full Determin nach Pan
                ParentControl.InvokeDetermin();
            }
            else
            {
                if (scaleAfterZoom)
                {
                    foreach (Axis baum in yAxes)
                    {
                        Axis y = baum;
                        if (!y.Logarithmic)
                        {
                            double dif = y.DisplayRange.Difference;

                            double change = e.MoveY * dif / canvas.CanvasRect.Height;
                            ValueRange vr2 = ScaleAutomat.ScaleMove(change, y.DisplayRange, 2);
                            y.ManualRange = vr2;
                        }
                    }

                    // Full Determin nach Pan
                    ParentControl.InvokeDetermin();
                }
            }
        }


        //------------------------------------------------------------------

        private void InitAxes()
        {
            xAxes = new ChartElementCollection<Axis>();
            xAxes.CollectionCleared += new EventHandler<ChartCollectionEventArgs>(xAxes_CollectionCleared);
            xAxes.ElementAdded += new EventHandler<ChartCollectionEventArgs>(xAxes_ElementAdded);
            xAxes.ElementRemoved += new EventHandler<ChartCollectionEventArgs>(xAxes_ElementRemoved);

            yAxes = new ChartElementCollection<Axis>();
            yAxes.CollectionCleared += new EventHandler<ChartCollectionEventArgs>(yAxes_CollectionCleared);
            yAxes.ElementAdded += new EventHandler<ChartCollectionEventArgs>(yAxes_ElementAdded);
            yAxes.ElementRemoved += new EventHandler<ChartCollectionEventArgs>(yAxes_ElementRemoved);
        }

        #region Events
        //----------------------------------  Events  --------------------------------

        private void titleLabel_EnabledChanged(object sender, EventArgs e)
        {
            SetPreferredSize();
        }

        #region Error handling
        //---------------------------------------------------------------------
        private void Errorhandler(Exception err, string location)
        {
            System.Diagnostics.Debug.Fail(err.Message, err.ToString());
            ErrorhandlerTrace(location, err);

            MessageBox.Show(err.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void ErrorhandlerTrace(string location, Exception err)
        {
#if DEBUG
            try
            {
                string classname = "Chart";
                ChartingBaseModule.ChartingBaseTrace.TraceError(String.Format("Error in {0}.{1}!", classname, location), err);
            }
            catch (Exception) { }
#endif
        }
        #endregion

        #endregion

        //---  Eventing  ------------------------------------------------------------
        #region Events-Eventing
        //---------------------------

        //-------------------------
        #region XAxis
        public event EventHandler<ChartElementEventArgs> XAxisAdded;

        public event EventHandler<ChartElementEventArgs> XAxisRemoved;

        public event EventHandler XAxesCleared;
        #endregion
        //-------------------------
        #region YAxis
        public event EventHandler<ChartElementEventArgs> YAxisAdded;

        public event EventHandler<ChartElementEventArgs> YAxisRemoved;

        public event EventHandler YAxesCleared;
        #endregion
        //-------------------------
        #region Zoom
        //      Zoom destination Changed Event
        public event EventHandler<ZoomEventArgs> ZoomEnds;
        #endregion
        //-------------------------
        #endregion
        //--------------------------------------------------------------
        #region Events-Handling

        protected virtual void OnXaxisRemoved(ChartCollectionEventArgs e)
        {
            Axis x = e.Item as Axis;

            SubElements.Remove(e.Item);

            canvas.RemoveGrid(x.Grid);
            canvas.RemoveSubGrid(x.SubGrid);
            x.Grid = null;
            x.SubGrid = null;

            if (XAxisRemoved != null)
            {
                XAxisRemoved(this, new ChartElementEventArgs(e.Item));
            }
        }

        protected virtual void OnXAxisAdded(ChartCollectionEventArgs e)
        {
            Axis x = e.Item as Axis;
            x.Grid = canvas.AddGrid(x);
            x.SubGrid = canvas.AddSubGrid(x);
            SubElements.Add(e.Item);
            if (XAxisAdded != null)
            {
                XAxisAdded(this, new ChartElementEventArgs(e.Item));
            }
        }

        protected virtual void OnXAxesCleared()
        {
            foreach (object o in SubElements)
            {
                Axis x = o as Axis;
                if (x == null)
                    continue;
                if (x.Direction == Orientation.Horizontal)
                {
                    canvas.RemoveGrid(x.Grid);
                    canvas.RemoveSubGrid(x.SubGrid);
                    x.Grid = null;
                    x.SubGrid = null;
                }
            }
            SubElements.Clear();
            SubElements.Add(titleLabel);
            foreach (Axis x in yAxes)
            {
                SubElements.Add(x);
            }

            if (XAxesCleared != null)
            {
                XAxesCleared(this, new EventArgs());
            }
        }

        protected virtual void OnYaxisRemoved(ChartCollectionEventArgs e)
        {
            Axis x = e.Item as Axis;

            SubElements.Remove(e.Item);

            canvas.RemoveGrid(x.Grid);
            canvas.RemoveSubGrid(x.SubGrid);
            x.Grid = null;
            x.SubGrid = null;

            if (YAxisRemoved != null)
            {
                YAxisRemoved(this, new ChartElementEventArgs(e.Item));
            }
        }

        protected virtual void OnYAxisAdded(ChartCollectionEventArgs e)
        {
            Axis y = e.Item as Axis;
            y.Grid = canvas.AddGrid(y);
            y.SubGrid = canvas.AddSubGrid(y);
            SubElements.Add(e.Item);
            if (YAxisAdded != null)
            {
                YAxisAdded(this, new ChartElementEventArgs(e.Item));
            }
        }

        protected virtual void OnYAxesCleared()
        {
            foreach (object o in SubElements)
            {
                Axis x = o as Axis;
                if (x == null)
                    continue;
                if (x.Direction == Orientation.Vertical)
                {
                    canvas.RemoveGrid(x.Grid);
                    canvas.RemoveSubGrid(x.SubGrid);
                    x.Grid = null;
                    x.SubGrid = null;
                }
            }
            SubElements.Clear();
            SubElements.Add(titleLabel);
            foreach (Axis x in xAxes)
            {
                SubElements.Add(x);
            }

            if (YAxesCleared != null)
            {
                YAxesCleared(this, new EventArgs());
            }
        }

        private void cursors_CursorAdded(object sender, CursorCollectoinEventArgs e)
        {
            e.Item.ParentChart = this;
            canvas.AddCursor(e.Item);
        }

        private void cursors_CursorRemoved(object sender, CursorCollectoinEventArgs e)
        {
            canvas.RemoveCursor(e.Item);
            e.Item.ParentChart = null;
        }

        private void cursors_CursorCollectionCleared(object sender, CursorCollectoinMultiEventArgs e)
        {
            foreach(Cursor cursor in e.Items)
            {
                canvas.RemoveCursor(cursor);
                cursor.ParentChart = null;
            }
        }
        #endregion

        //-------------------------------------------------------
        #region Graph Management

        //-------------------------
        //      ADD
        public IGraph AddGraph<X, Y>(Axis xAxis, Axis yAxis)
            where X : IComparable, IConvertible
            where Y : IComparable, IConvertible
        {
            if (!xAxes.Contains(xAxis)
                || !yAxes.Contains(yAxis))
                throw new Exception("Axis not found in local Chart.");

            IGraph created = new Graph<X, Y>(ParentControl, xAxis, yAxis, canvas);

            xAxis.Graphs.Add(created);
            yAxis.Graphs.Add(created);
            graphs.Add(created);

            return created;
        }

        public void InsertGraph(IGraph graph, Axis xAxis, Axis yAxis)
        {
            if (!xAxes.Contains(xAxis)
                || !yAxes.Contains(yAxis))
                throw new Exception("Axis not found in local Chart.");

            graph.Move(ParentControl, xAxis, yAxis, canvas);

            xAxis.Graphs.Add(graph);
            yAxis.Graphs.Add(graph);
            graphs.Add(graph);
        }

        //----------------------
        //      Remove
        public bool RemoveGraph(IGraph graph)
        {
            if (!graphs.Contains(graph))
                return false;

            graph.RemoveFromCanvas();

            graph.XAxis.Graphs.Remove(graph);
            graph.YAxis.Graphs.Remove(graph);
            graphs.Remove(graph);

            return true;
        }

        #endregion

        #region -----  Methods and Interfaces ---------------------------------------
        //---  Layout  --------------------------------------------------------------

        private void SetLayout()
        {
            int xlabelwidth = 0;
            int xaxesheight = 0;
            int titleheight = 0;

            if (titleLabel.Enabled)
            {
                titleheight = titleLabel.Size.Height;
            }

            foreach (Axis baum in xAxes)
            {
                Axis x = baum;
                if (x.Enabled & x.Visible)
                    xaxesheight += x.PreferredSize.Height;
            }
            foreach (Axis baum in YAxes)
            {
                Axis x = baum;
                if (x.Enabled & x.Visible)
                    xlabelwidth += x.PreferredSize.Width;
            }

            int canvasleft = xlabelwidth + ClientRectangle.Left;
            int canvasheight = ClientRectangle.Height - xaxesheight - titleheight;

            canvas.Location = new Point(canvasleft, ClientRectangle.Top + titleheight);
            canvas.Size = new Size(ClientRectangle.Right - canvasleft, canvasheight);

            int left = canvasleft;
            int top = ClientRectangle.Top + canvasheight + titleheight;
            int width = canvas.Size.Width;
            //Set Axis bounds    
            foreach (Axis baum in XAxes)
            {
                Axis x = baum;
                if (x.Enabled)
                {
                    if (x.Visible)
                    {
                        x.Location = new Point(left, top);
                        top += x.PreferredSize.Height;
                        x.Size = new Size(width, x.PreferredSize.Height);
                    }
                    else
                    {
                        x.Size = new Size(width, 0);
                    }
                }
            }
            left = ClientRectangle.Left;
            top = ClientRectangle.Top + titleheight;
            int height = canvasheight;
            foreach (Axis baum in YAxes)
            {
                Axis x = baum;
                if (x.Enabled)
                {
                    if (x.Visible)
                    {
                        x.Location = new Point(left, top);
                        left += x.PreferredSize.Width;
                        x.Size = new Size(x.PreferredSize.Width, height);
                    }
                    else
                    {
                        x.Size = new Size(0, height);
                    }
                }
            }
            // Titellabel
            if (titleLabel.Enabled)
            {
                titleLabel.Location = new Point(canvasleft, ClientRectangle.Top);
                titleLabel.Size = new Size(canvas.Size.Width, titleLabel.Font.Height);
            }
        }

        //----------------------------------------------------------------------------
        public void Refresh()
        {
            ParentControl.InvokeDetermin();
        }

        public void Validate()
        {
            try
            {
                if (!Enabled)
                    return;
                foreach (Axis baum in xAxes)
                {
                    Axis x = baum;
                    x.Scale();
                }
                foreach (Axis baum in yAxes)
                {
                    Axis y = baum;
                    y.Scale();
                }
                foreach (IGraph baum in graphs)
                {
                    IGraph p = baum;
                    p.SetValues();
                }
                foreach (Cursor baum in cursors)
                {
                    Cursor c = baum;
                    c.CheckValues();
                }
            }
            catch (Exception err)
            {
                ErrorhandlerTrace("Validate", err);
            }
        }

        //---  Eventing  ------------------------------------------------------------
        protected override void OnPainting(PaintEventArgs e)
        {
            base.OnPainting(e);
        }

        protected override void OnResize()
        {
            base.OnResize();
            SetLayout();
        }

        protected override void OnEnabledChanged()
        {
            base.OnEnabledChanged();

            canvas.Enabled = Enabled;
            canvas.Visible = (Enabled & Visible);
        }

        protected override void OnVisibleChanged()
        {
            base.OnVisibleChanged();

            canvas.Visible = (Enabled & Visible);
        }

        protected override void SetPreferredSize()
        {
            int xlabelwidth = 0;
            int xaxesheight = 0;

            if (titleLabel.Enabled)
                xaxesheight += titleLabel.Size.Height;

            bool axisyen = false;
            bool axisxen = false;
            bool axisxvis = false;

            foreach (Axis baum in xAxes)
            {
                Axis x = baum;
                if (x.Visible)
                {
                    xaxesheight += x.PreferredSize.Height;
                    axisxvis = true;
                }
                if (x.Enabled)
                {
                    axisyen = true;
                }
            }

            foreach (Axis baum in yAxes)
            {

                Axis x = baum;
                if (x.Visible & x.Enabled)
                {
                    xlabelwidth += x.PreferredSize.Width;
                    axisxen = true;
                }
            }

            int marginleft = 0;
            int marginright = 25;
            int margintop = 0;
            int marginbottom = 0;
            if (!axisxen && axisyen)
            {
                marginleft = 25;
            }
            if (!axisyen)
            {
                marginright = 5;
            }
            if (!axisxvis)
            {
                marginbottom = 20;
            }

            Margin = new Padding(marginleft, margintop, marginright, marginbottom);

            xlabelwidth += canvas.PreferredSize.Width;
            xaxesheight += canvas.PreferredSize.Height;


            xlabelwidth += Margin.Horizontal;
            xaxesheight += Margin.Vertical;


            if (!MinSize.IsEmpty)
            {
                if (xlabelwidth < MinSize.Width)
                    xlabelwidth = MinSize.Width;
                if (xaxesheight < MinSize.Height)
                    xaxesheight = MinSize.Height;
            }

            if (!MaxSize.IsEmpty)
            {
                if (xlabelwidth > MaxSize.Width)
                    xlabelwidth = MaxSize.Width;
                if (xaxesheight > MaxSize.Height)
                    xaxesheight = MaxSize.Height;
            }


            PreferredSize = new System.Drawing.Size(xlabelwidth, xaxesheight);
        }

        //-------------------------------------------------------------------------
        protected override void Dispose(bool disposing)
        {
            if (disposed)
                return;
            if (disposing)
            {
                if (canvas != null)
                    canvas.Dispose();
                if (cursors != null)
                {
                    if (cursors != null)
                    {
                        cursors.Dispose();
                        cursors = null;
                    }
                }
            }
            
            base.Dispose(disposing);
        }
        #endregion -----------------------------------------------------------
    }
}
