/*
 * Holds the graph's observable settings and derived ranges. Nearly every setter compares the new
 * value with the field, assigns it, and calls a protected On…Changed method that raises the
 * matching event; several appearance setters also push the value into the current series even when
 * it did not change. The raw value extremes kept in XConnectedExtreme and YConnectedExtreme are
 * mapped through scale factor and offset into XExtreme and YExtreme, and offset, scale factor and
 * visibility changes recompute that mapping. Changes that alter where points land set
 * NeedResetValues, so the next SetValues rebuilds every point of the series.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Drawing2D;

namespace TwinCAT.Scope2.Charting.ChartingBase
{
    public partial class Graph<X, Y>
    {
        /// <summary>
        /// This property determines the values for the x axis. If the connected
        /// canvas has been rendered this method does not make an effect until
        /// the canvas is rendered  again.
        /// </summary>
        [Category("Charting")]
        public List<X> XValues
        {
            get
            {
                return xValues;
            } //get
            // Only a new list reference raises XValuesChanged; Add, Insert, Change and the Remove
            // methods edit the list held in the field in place and raise nothing here.
            private set
            {
                if (xValues != value)
                {
                    xValues = value;
                    OnXValuesChanged();
                } //if
            } //set
        } //XValues

        public event EventHandler XValuesChanged;
        protected virtual void OnXValuesChanged()
        {
            if (XValuesChanged != null)
            {
                XValuesChanged(this, EventArgs.Empty);
            } //if
        } //OnXValuesChanged

        /// <summary>
        /// This property determines the values for the y axis. If the connected
        /// canvas has been rendered this method does not make an effect until
        /// the canvas is rendered  again.
        /// </summary>
        [Category("Charting")]
        public List<Y> YValues
        {
            get
            {
                return yValues;
            }
            // As with XValues, in-place edits of the list never reach this setter, so
            // YValuesChanged fires only when the reference itself is replaced.
            private set
            {
                if (yValues != value)
                {
                    yValues = value;
                    OnYValuesChanged();
                } //if
            } //set
        } //YValues

        /// <summary>
        /// This event will be raised if the YValues property changed.
        /// </summary>
        public event EventHandler YValuesChanged;
        protected virtual void OnYValuesChanged()
        {
            if (YValuesChanged != null)
            {
                YValuesChanged(this, EventArgs.Empty);
            }
        } //OnYValuesChanged


        /// <summary>
        /// This property returns the smallest and the biggest value 
        /// of the x coordinate of the graph.
        /// </summary>
        [Category("Charting")]
        public Range<X> XConnectedExtreme
        {
            get
            {
                return xConnectedExtreme;
            } //get
            // The assignment is skipped only when both ends match the stored range and the new
            // range spans more than one value. Example: stored (2, 9) and new (2, 9) is skipped;
            // stored (5, 5) and new (5, 5) is assigned again because Max equals Min, so a
            // single-value range always re-raises the change.
            private set
            {
                if (!(xConnectedExtreme.Min.CompareTo(value.Min) == 0 &&
                    xConnectedExtreme.Max.CompareTo(value.Max) == 0 &&
                    value.Max.CompareTo(value.Min) != 0))
                {
                    xConnectedExtreme = value;
                    OnConnectedXExtremeChanged();
                } //if
            } //set
        } //XConnectedExtreme

        public event EventHandler XConnectedExtremeChanged; //event
        /// <summary>
        /// Maps the raw extremes to displayed units as raw × scale factor + offset. Example: raw
        /// (10, 20), scale factor 0.5 and offset 3 give XExtreme (8, 13). A hidden graph or an
        /// empty raw range yields an empty XExtreme, and XConnectedExtremeChanged is raised in
        /// every case after XExtreme is set.
        /// </summary>
        protected virtual void OnConnectedXExtremeChanged()
        {
            if (!visible || xConnectedExtreme.Empty)
            {
                XExtreme = new ValueRange();
            } //if
            else
            {
                // The field is written directly and OnXExtremeChanged is called unconditionally,
                // so XExtremeChanged fires here even when the mapped range is unchanged; the
                // hidden branch goes through the property and fires only on a difference.
                xExtreme = new ValueRange(Convert.ToDouble(xConnectedExtreme.Min) * xScaleFactor + xOffset, Convert.ToDouble(xConnectedExtreme.Max) * xScaleFactor + xOffset);
                OnXExtremeChanged();
            }
            if (XConnectedExtremeChanged != null)
            {
                XConnectedExtremeChanged(this, EventArgs.Empty);
            } //if
        } //OnConnectedXExtremeChanged

        [Category("Charting")]
        public ValueRange XExtreme
        {
            get
            {
                return xExtreme;
            } //get
            // SetValuesAdd, SetValuesInsert and SetValuesResetAll use this range as their mapping
            // base only when XDisplayRange is empty; ClearValues replaces it with an empty range
            // when RescaleOnClear is off.
            set
            {
                if (xExtreme != value)
                {
                    xExtreme = value;
                    OnXExtremeChanged();
                }
            } //set
        }//XExtreme

        public event EventHandler XExtremeChanged; //event
        protected virtual void OnXExtremeChanged()
        {
            if (XExtremeChanged != null)
            {
                XExtremeChanged(this, EventArgs.Empty);
            } //if
        } //OnXExtremeChanged

        /// <summary>
        /// This property returns the smallest and the biggest value 
        /// of the y coordinate of the graph.
        /// </summary>
        [Category("Charting")]
        public Range<Y> YConnectedExtreme
        {
            get
            {
                return yConnectedExtreme;
            } //get
            // Unlike XConnectedExtreme, this relies on the inequality of Range<Y> alone. RescaleY
            // bypasses this setter: it writes the field and calls OnYConnectedExtremeChanged
            // itself, so a y rescale always raises the change.
            private set
            {
                if (yConnectedExtreme != value)
                {
                    yConnectedExtreme = value;
                    OnYConnectedExtremeChanged();
                } //if
            } //set
        } //YConnectedExtreme

        public event EventHandler YConnectedExtremeChanged; //event
        /// <summary>
        /// Same mapping as the x side, raw × YScaleFactor + yOffset; for example raw (−4, 4) with
        /// scale factor 2 and offset 1 gives YExtreme (−7, 9).
        /// </summary>
        protected virtual void OnYConnectedExtremeChanged()
        {
            if (!visible || yConnectedExtreme.Empty)
            {
                YExtreme = new ValueRange();
            } //if
            else
            {
                yExtreme = new ValueRange(Convert.ToDouble(yConnectedExtreme.Min) * YScaleFactor + yOffset, Convert.ToDouble(yConnectedExtreme.Max) * YScaleFactor + yOffset);
                OnYExtremeChanged();
            }
            if (YConnectedExtremeChanged != null)
            {
                YConnectedExtremeChanged(this, EventArgs.Empty);
            } //if
        } //OnYConnectedExtremeChanged

        [Category("Charting")]
        public ValueRange YExtreme
        {
            get
            {
                return yExtreme;
            } //get
            set
            {
                if (yExtreme != value)
                {
                    yExtreme = value;
                    OnYExtremeChanged();
                }
            } //set
        }//YExtreme

        public event EventHandler YExtremeChanged; //event
        protected virtual void OnYExtremeChanged()
        {
            if (YExtremeChanged != null)
            {
                YExtremeChanged(this, EventArgs.Empty);
            } //if
        } //OnYExtremeChanged

        /// <summary>
        /// Copied from the x axis by the constructor, Move and xAxis_DisplayRangeChanged. That
        /// handler compares the axis range with the value stored here to detect a pure shift, so it
        /// assigns the new range only after that comparison; the SetValues helpers use its Min and
        /// Difference as the mapping base.
        /// </summary>
        internal ValueRange XDisplayRange
        {
            get
            {
                return xDisplayRange;
            }
            set
            {
                if (xDisplayRange != value)
                {
                    xDisplayRange = value;
                    OnXDisplayRangeChanged();
                } //if
            } //set
        }//XDisplayRange

        public event EventHandler XDisplayRangeChanged; //event
        protected virtual void OnXDisplayRangeChanged()
        {
            if (XDisplayRangeChanged != null)
            {
                XDisplayRangeChanged(this, EventArgs.Empty);
            } //if
        } //OnXDisplayRangeChanged

        /// <summary>
        /// True means the series must be rebuilt from all values: SetValues then calls
        /// SetValuesResetAll and clears the flag, otherwise it only forwards pending removals,
        /// additions and insertions. Axis, scale, offset, mask, visibility, series-type changes and
        /// ResetRolling set it.
        /// </summary>
        internal bool NeedResetValues
        {
            get
            {
                return needResetValues;
            }
            set
            {
                if (needResetValues != value)
                {
                    needResetValues = value;
                    OnNeedResetValuesChanged();
                } //if
            } //set
        } //NeedResetValues

        public event EventHandler NeedResetValuesChanged; //event
        protected virtual void OnNeedResetValuesChanged()
        {
            if (NeedResetValuesChanged != null)
            {
                NeedResetValuesChanged(this, EventArgs.Empty);
            } //if
        } //OnNeedResetValuesChanged

        /// <summary>
        /// Counterpart of XDisplayRange, copied from the y axis by the constructor, Move and
        /// yAxis_DisplayRangeChanged.
        /// </summary>
        internal ValueRange YDisplayRange
        {
            get
            {
                return yDisplayRange;
            } //get
            set
            {
                if (yDisplayRange != value)
                {
                    yDisplayRange = value;
                    OnYDisplayRangeChanged();
                } //if
            }//set
        }//YDisplayRange

        public event EventHandler YDisplayRangeChanged; //event
        protected virtual void OnYDisplayRangeChanged()
        {
            if (YDisplayRangeChanged != null)
            {
                YDisplayRangeChanged(this, EventArgs.Empty);
            } //if
        } //OnYDisplayRangeChanged

        /// <summary>
        /// This property determines if it is allowed to use the rolling method while scaling.
        /// </summary>
        [Category("Charting")]
        public bool AllowXRolling
        {
            get
            {
                return allowXRolling;
            } //get
            // Read by xAxis_DisplayRangeChanged: when false every x display-range change forces a
            // full rebuild; when true a change that keeps the range width is accumulated in the
            // shift value instead, until the total would exceed five widths.
            set
            {
                if (allowXRolling != value)
                {
                    allowXRolling = value;
                    OnAllowXRollingChanged();
                } //if
            } //set
        } //AllowXRolling

        public event EventHandler AllowXRollingChanged;
        protected virtual void OnAllowXRollingChanged()
        {
            if (AllowXRollingChanged != null)
            {
                AllowXRollingChanged(this, EventArgs.Empty);
            } //if
        } //OnAllowXRollingChanged

        /// <summary>
        /// This property determines if it is allowed to use the rolling method while scaling.
        /// </summary>
        [Category("Charting")]
        public bool AllowYRolling
        {
            get
            {
                return allowYRolling;
            } //get
            // Same rule for yAxis_DisplayRangeChanged. Example: width 10 and shifts of 20 each:
            // the first two accumulate to 40, the third would reach 60, which exceeds 50, so it
            // forces a reset and zeroes the shift.
            set
            {
                if (allowYRolling != value)
                {
                    allowYRolling = value;
                    OnAllowYRollingChanged();
                } //if
            } //set
        } //AllowYRolling

        public event EventHandler AllowYRollingChanged;
        protected virtual void OnAllowYRollingChanged()
        {
            if (AllowYRollingChanged != null)
            {
                AllowYRollingChanged(this, EventArgs.Empty);
            } //if
        } //OnAllowYRollingChanged

        /// <summary>
        /// This property determines the extreme values are growing only or
        /// they can become smaller if the affecting values will be
        /// removed. If it is changes the connected canvas must become a 
        /// "Rescale" method call.
        /// </summary>
        [Category("Charting")]
        public bool XGrowOnly
        {
            get
            {
                return xGrowOnly;
            } //get
            // When true, RemoveExtreme and RemoveExtremeRange skip RescaleX, so removing values
            // never shrinks the x extremes. The constructor sets it true. The event raised is
            // GrowOnlyChanged, whereas the y side raises YGrowOnlyChanged.
            set
            {
                if (xGrowOnly != value)
                {
                    xGrowOnly = value;
                    OnGrowOnlyChanged();
                } //if
            }//set
        } //XGrowOnly

        public event EventHandler GrowOnlyChanged;
        protected virtual void OnGrowOnlyChanged()
        {
            if (GrowOnlyChanged != null)
            {
                GrowOnlyChanged(this, EventArgs.Empty);
            } //if
        } //OnGrowOnlyChanged

        /// <summary>
        /// This property determines the extreme values are growing only or
        /// they can become smaller if the affecting values will be
        /// removed. If it is changes the connected canvas must become a 
        /// "Rescale" method call.
        /// </summary>
        [Category("Charting")]
        public bool YGrowOnly
        {
            get
            {
                return yGrowOnly;
            } //get
            // Same rule for RescaleY. Changing it does not rescale by itself, so Rescale has to be
            // called to shrink extremes that grew while it was true.
            set
            {
                if (yGrowOnly != value)
                {
                    yGrowOnly = value;
                    OnYGrowOnlyChanged();
                } //if
            }//set
        } //YGrowOnly

        public event EventHandler YGrowOnlyChanged;
        protected virtual void OnYGrowOnlyChanged()
        {
            if (YGrowOnlyChanged != null)
            {
                YGrowOnlyChanged(this, EventArgs.Empty);
            } //if
        } //OnYGrowOnlyChanged

        /// <summary>
        /// This property determines the pen to draw the graph.
        /// </summary>
        [Category("Charting")]
        public Pen Pen
        {
            get
            {
                return pen;
            } //get
            // A Pen is compared by reference, so any newly built pen counts as a change. The
            // series receives the pen even when it was already the current one.
            set
            {
                if (pen != value)
                {
                    pen = value;
                    OnPenChanged();
                } //if
                if (series != null)
                    series.Pen = pen;
            } //set
        } //Pen

        public event EventHandler PenChanged;
        /// <summary>
        /// After the event, the pen's width is copied into the lineWidth field without going
        /// through the LineWidth setter, and a pen whose brush is a SolidBrush also sets Color. The
        /// constructor calls this after assigning its pen, so width and color start from that pen.
        /// </summary>
        protected virtual void OnPenChanged()
        {
            if (PenChanged != null)
            {
                PenChanged(this, EventArgs.Empty);
            } //if
            lineWidth = pen.Width;
            if (pen.Brush is SolidBrush)
                Color = pen.Color;
        } //OnPenChanged

        /// <summary>
        /// This property determines if antialiasing is used while drawing the graph lines.
        /// If the connected canvas has been rendered this method does not makes an effect until
        /// the canvas is rendered again.
        /// </summary>
        [Category("Charting")]
        public bool Antialias
        {
            get
            {
                return antialias;
            } //get
            set
            {
                if (antialias != value)
                {
                    antialias = value;
                    OnAntialiasChanged();
                } //if
                if (series != null)
                    series.Antialias = antialias;
            } //set
        } //Antialias

        public event EventHandler AntialiasChanged;
        protected virtual void OnAntialiasChanged()
        {
            if (AntialiasChanged != null)
            {
                AntialiasChanged(this, EventArgs.Empty);
            } //if
        } //OnAntialiasChanged

        [Category("Charting")]
        public Color Color
        {
            get
            {
                return color;
            } //get
            set
            {
                if (color != value)
                {
                    color = value;
                    OnColorChanged();
                } //if
                if (series != null)
                    series.Color = color;
            } //set
        } //Color

        public event EventHandler ColorChanged;
        /// <summary>
        /// Builds a new pen from the color and current width and assigns it through Pen. Example:
        /// Color = Blue with width 2 creates Pen(Blue, 2); OnPenChanged copies width 2 back and,
        /// for a SolidBrush brush, sets Color to the pen's color, which equals the stored color, so
        /// the setter finds no change and the chain stops.
        /// </summary>
        protected virtual void OnColorChanged()
        {
            Pen = new Pen(color, lineWidth);
            if (ColorChanged != null)
            {
                ColorChanged(this, EventArgs.Empty);
            } //if
        } //OnColorChanged

        [Category("Charting")]
        public float LineWidth
        {
            get
            {
                return lineWidth;
            } //get
            set
            {
                if (lineWidth != value)
                {
                    lineWidth = value;
                    OnLineWidthChanged();
                } //if
                if (series != null)
                    series.LineWidth = lineWidth;

            } //set
        } //LineWidth

        public event EventHandler LineWidthChanged;
        /// <summary>
        /// Like OnColorChanged, this replaces the pen with one of the new width; OnPenChanged then
        /// writes the same width back into the field.
        /// </summary>
        protected virtual void OnLineWidthChanged()
        {
            Pen = new Pen(color, lineWidth);
            if (LineWidthChanged != null)
            {
                LineWidthChanged(this, EventArgs.Empty);
            } //if
        } //OnLineWidthChanged

        [Category("Charting")]
        public SeriesTypes SeriesType
        {
            get
            {
                return seriesType;
            } //get
            set
            {
                if (seriesType != value)
                {
                    seriesType = value;
                    OnSeriesTypeChanged();
                } //if
            } //set
        } //SeriesType
     
        public event EventHandler SeriesTypeChanged;
        /// <summary>
        /// Swaps the series on the canvas: the old one is removed, and a new one of the chosen type
        /// is added and given the stored pen, width, color, antialias and mark settings.
        /// NeedResetValues makes the next SetValues clear the new series and transform all values
        /// into it.
        /// </summary>
        protected virtual void OnSeriesTypeChanged()
        {
            canvas.RemoveSeries(series);
            series = canvas.AddSeries(seriesType);
            series.Pen = pen;
            series.LineWidth = lineWidth;
            series.Color = color;
            series.Antialias = antialias;
            series.MarkColor = markColor;
            series.MarkSize = markSize;
            series.Marks = marks;
            if (SeriesTypeChanged != null)
            {
                SeriesTypeChanged(this, EventArgs.Empty);
            } //if
            NeedResetValues = true;
            Update();
        } //OnSeriesTypeChanged

        [Category("Charting")]
        public double XOffset
        {
            get { return xOffset; }
            set
            {
                if (xOffset != value)
                {
                    xOffset = value;
                    OnXOffsetChanged();
                }
            }
        } //XOffset
        public event EventHandler XOffsetChanged;
        /// <summary>
        /// Recomputes XExtreme with the new offset through the property, so XExtremeChanged fires
        /// only on a difference, then forces a rebuild because TransformPoints subtracts xOffset
        /// from the mapping base.
        /// </summary>
        protected virtual void OnXOffsetChanged()
        {
            if (!visible || xConnectedExtreme.Empty)
            {
                XExtreme = new ValueRange();
            } //if
            else
                XExtreme = new ValueRange(Convert.ToDouble(xConnectedExtreme.Min) * xScaleFactor + xOffset, Convert.ToDouble(xConnectedExtreme.Max) * xScaleFactor + xOffset);

            if (XOffsetChanged != null)
            {
                XOffsetChanged(this, EventArgs.Empty);
            } //if
            NeedResetValues = true;
            // Unlike Update, this calls InvokeDetermin on parentControl without a null check, so a
            // parent control must be set.
            parentControl.InvokeDetermin();
        } //OnXOffsetChanged

        [Category("Charting")]
        public double YOffset
        {
            get { return yOffset; }
            set
            {
                if (yOffset != value)
                {
                    yOffset = value;
                    OnYOffsetChanged();
                }
            }
        } //YOffset
        public event EventHandler YOffsetChanged;
        /// <summary>
        /// Same steps as OnXOffsetChanged, for the y range.
        /// </summary>
        protected virtual void OnYOffsetChanged()
        {
            if (!visible || yConnectedExtreme.Empty)
            {
                YExtreme = new ValueRange();
            } //if
            else
                YExtreme = new ValueRange(Convert.ToDouble(yConnectedExtreme.Min) * YScaleFactor + yOffset, Convert.ToDouble(yConnectedExtreme.Max) * YScaleFactor + yOffset);
            if (YOffsetChanged != null)
            {
                YOffsetChanged(this, EventArgs.Empty);
            } //if
            NeedResetValues = true;
            parentControl.InvokeDetermin();
        } //OnYOffsetChanged

        [Category("Charting")]
        public ulong XBitMask
        {
            get { return xBitMask; }
            // All ones, the constructor's value, means no masking; any other mask is applied to
            // values before comparisons, extreme tracking and the point transform.
            set
            {
                if (xBitMask != value)
                {
                    xBitMask = value;
                    OnXBitMaskChanged();
                }
            }
        } //XBitMask
        public event EventHandler XBitMaskChanged;
        /// <summary>
        /// Only forces a rebuild; the stored connected extremes keep their current values until
        /// RescaleX or Rescale runs.
        /// </summary>
        protected virtual void OnXBitMaskChanged()
        {
            if (XBitMaskChanged != null)
            {
                XBitMaskChanged(this, EventArgs.Empty);
            } //if
            NeedResetValues = true;
            parentControl.InvokeDetermin();
        } //OnXBitMaskChanged

        [Category("Charting")]
        public ulong YBitMask
        {
            get { return yBitMask; }
            set
            {
                if (yBitMask != value)
                {
                    yBitMask = value;
                    OnYBitMaskChanged();
                }
            }
        } //YBitMask
        public event EventHandler YBitMaskChanged;
        /// <summary>
        /// Same as OnXBitMaskChanged, for the y values.
        /// </summary>
        protected virtual void OnYBitMaskChanged()
        {
            if (YBitMaskChanged != null)
            {
                YBitMaskChanged(this, EventArgs.Empty);
            } //if
            NeedResetValues = true;
            parentControl.InvokeDetermin();
        } //OnYBitMaskChanged

        /// <summary>
        /// This property determines whether the measuring points are marked in the graph or not.
        /// </summary>
        [Category("Charting")]
        public bool Marks
        {
            get
            {
                return marks;
            } //get
            set
            {
                if (marks != value)
                {
                    marks = value;
                    OnMarksChanged();
                } //if
                if (series != null)
                    series.Marks = marks;
            } //set
        } //Marks

        public event EventHandler MarksChanged;
        protected virtual void OnMarksChanged()
        {
            if (MarksChanged != null)
            {
                MarksChanged(this, EventArgs.Empty);
            } //if
        } //OnMarksChanged

        /// <summary>
        /// This property determines the size of markers in factor 
        /// of line width.
        /// </summary>
        [Category("Charting")]
        public float MarkSize
        {
            get { return markSize; }
            // Values below 1 return at once, so neither the field nor the series changes. The
            // event raised is markSizeChanged.
            set
            {
                if (value < 1)
                    return;
                if (markSize != value)
                {
                    markSize = value;
                    OnmarkSizeChanged();
                }
                if (series != null)
                    series.MarkSize = markSize;
            }
        } //MarkSize

        public event EventHandler markSizeChanged;
        protected virtual void OnmarkSizeChanged()
        {
            if (markSizeChanged != null)
            {
                markSizeChanged(this, EventArgs.Empty);
            }
        } //OnmarkSizeChanged

        [Category("Charting")]
        public Color MarkColor
        {
            get
            {
                return markColor;
            } //get
            set
            {
                if (markColor != value)
                {
                    markColor = value;
                    OnMarkColorChanged();
                } //if
                if (series != null)
                    series.MarkColor = markColor;
            }//set
        }//MarkColor

        public event EventHandler MarkColorChanged;
        protected virtual void OnMarkColorChanged()
        {
            if (MarkColorChanged != null)
            {
                MarkColorChanged(this, EventArgs.Empty);
            } //if
        } //OnMarkColorChanged

        [Category("Charting")]
        public double YScaleFactor
        {
            get { return yScaleFactor; }
            // Zero is ignored, since the mapping raw × factor + offset would put every value on
            // the offset.
            set
            {
                if (value == 0)
                    return;
                if (yScaleFactor != value)
                {
                    yScaleFactor = value;
                    OnYScaleFactorChanged();
                }
            }
        } //YScaleFactor
        public event EventHandler YScaleFactorChanged;
        /// <summary>
        /// Recomputes YExtreme with the new factor, e.g. raw (0, 100) with factor 0.1 and offset 0
        /// becomes (0, 10), then forces a rebuild because the point transform also uses the factor.
        /// </summary>
        protected virtual void OnYScaleFactorChanged()
        {
            if (!visible || yConnectedExtreme.Empty)
            {
                YExtreme = new ValueRange();
            } //if
            else
                YExtreme = new ValueRange(Convert.ToDouble(yConnectedExtreme.Min) * YScaleFactor + yOffset, Convert.ToDouble(yConnectedExtreme.Max) * YScaleFactor + yOffset);

            if (YScaleFactorChanged != null)
            {
                YScaleFactorChanged(this, EventArgs.Empty);
            } //if
            NeedResetValues = true;
            parentControl.InvokeDetermin();
        } //OnYScaleFactorChanged

        [Category("Charting")]
        public double XScaleFactor
        {
            get { return xScaleFactor; }
            // Zero is ignored, as for YScaleFactor.
            set
            {
                if (value == 0)
                    return;
                if (xScaleFactor != value)
                {
                    xScaleFactor = value;
                    OnXScaleFactorChanged();
                }
            }
        } //XScaleFactor
        public event EventHandler XScaleFactorChanged;
        /// <summary>
        /// Same recomputation and rebuild as OnYScaleFactorChanged, for the x range.
        /// </summary>
        protected virtual void OnXScaleFactorChanged()
        {
            if (!visible || xConnectedExtreme.Empty)
            {
                XExtreme = new ValueRange();
            } //if
            else
                XExtreme = new ValueRange(Convert.ToDouble(xConnectedExtreme.Min) * xScaleFactor + xOffset, Convert.ToDouble(xConnectedExtreme.Max) * xScaleFactor + xOffset);

            if (XScaleFactorChanged != null)
            {
                XScaleFactorChanged(this, EventArgs.Empty);
            } //if
            NeedResetValues = true;
            parentControl.InvokeDetermin();
        } //OnXScaleFactorChanged

        [Category("Charting")]
        public bool Visible
        {
            get
            {
                return visible;
            } //get
            // The series is told the value even when unchanged. SetValues returns early while the
            // graph is hidden, so a pending rebuild waits until it is shown again.
            set
            {
                if (visible != value)
                {
                    visible = value;
                    OnVisibleChanged();
                }
                if (series != null)
                    series.Visible = visible;
            } //set
        } //Visible

        public event EventHandler VisibleChanged;
        /// <summary>
        /// A hidden graph reports empty extremes, and each axis's ReScale is called right after
        /// this graph's extreme for that axis has been updated.
        /// </summary>
        protected internal virtual void OnVisibleChanged()
        {
            // yAxis is null once Release has run, as after Dispose, so nothing is touched then.
            if (yAxis == null)
                return;
            series.Visible = visible;

            if (!visible || yConnectedExtreme.Empty)
            {
                YExtreme = new ValueRange();
            } //if
            else
                YExtreme = new ValueRange(Convert.ToDouble(yConnectedExtreme.Min) * YScaleFactor + yOffset, Convert.ToDouble(yConnectedExtreme.Max) * YScaleFactor + yOffset);
            yAxis.ReScale();

            if (!visible || xConnectedExtreme.Empty)
            {
                XExtreme = new ValueRange();
            } //if
            else
                XExtreme = new ValueRange(Convert.ToDouble(xConnectedExtreme.Min) * xScaleFactor + xOffset, Convert.ToDouble(xConnectedExtreme.Max) * xScaleFactor + xOffset);
            xAxis.ReScale();

            if (VisibleChanged != null)
            {
                VisibleChanged(this, EventArgs.Empty);
            } //if
            NeedResetValues = true;
            Update();
        }

        [Category("Charting")]
        public bool RescaleOnClear
        {
            get
            {
                return rescaleOnClear;
            } //get
            // Read by ClearValues: true recomputes the extremes from the emptied lists with
            // RescaleX and RescaleY; false assigns empty ranges to XExtreme and YExtreme and
            // writes empty connected extremes straight into their fields.
            set
            {
                if (rescaleOnClear != value)
                {
                    rescaleOnClear = value;
                    OnRescaleOnClearChanged();
                } //if
            } //set
        } //RescaleOnClear

        public event EventHandler RescaleOnClearChanged;
        protected internal virtual void OnRescaleOnClearChanged()
        {
            if (RescaleOnClearChanged != null)
            {
                RescaleOnClearChanged(this, EventArgs.Empty);
            } //if
        }

        public int Count
        {
            // Count of the x list; Add, Insert, Change, RemoveFirst and RemoveLast keep the y list
            // in step with it.
            get { return xValues.Count; }
        }

        [Category("Charting")]
        public Range<int> SelectedRange
        {
            get { return selectedRange; }
            // Written by SelectRange, ClearValues and OnSelectableChanged.
            private set
            {
                if (selectedRange != value)
                {
                    selectedRange = value;
                    OnSelectedRangeChanged();
                }
            }
        } //SelectedRange
        public event EventHandler SelectedRangeChanged;
        /// <summary>
        /// Forwards the range to the series when one exists, before raising the event.
        /// </summary>
        protected internal virtual void OnSelectedRangeChanged()
        {
            if (series != null)
                series.SelectedRange = selectedRange;
            if (SelectedRangeChanged != null)
            {
                SelectedRangeChanged(this, EventArgs.Empty);
            } //if
        } //OnSelectedRangeChanged

        public bool Selectable
        {
            get { return selectable; }
            set
            {
                if (selectable != value)
                {
                    selectable = value;
                    OnSelectableChanged();
                }
            } //set
        } //Selectable

        public event EventHandler SelectableChanged;
        /// <summary>
        /// Turning selection off replaces the selected range with an empty one; SelectRange itself
        /// returns without change while this is false.
        /// </summary>
        protected internal virtual void OnSelectableChanged()
        {
            if (!selectable)
            {
                SelectedRange = new Range<int>();
            } //if
            if (SelectableChanged != null)
            {
                SelectableChanged(this, EventArgs.Empty);
            } //if
        } //OnSelectableChanged
    } //class Graph
}
