using System;
using System.Collections.Generic;
using System.Drawing;
using TwinCAT.Scope2.Charting.ChartingBase;

namespace TwinCAT.Scope2.Charting.ChartingBase
{
    /// <summary>
    /// This class contains module functions with only internal use of the graph
    /// (relating to IGraph).
    /// </summary>
    public partial class Graph<X,Y>
    {
        #region Extreme
        /// <summary>
        /// This method checks if the minimum or maximum value of the passed
        /// pair is smaller or greater then the minimum or maximum value of the graph.
        /// In this case a new value has to be saved.
        /// </summary>
        /// <param name="xItem">This is the x value of the new pair.</param>
        /// <param name="yItem">This is the y value of the new pair.</param>
        private void AddExtreme(X xItem, Y yItem)
        {
            // AddExtreme runs before the pair is stored, so an empty list means this is the first
            // pair. The pair is masked, and the first pair seeds both ends.
            if (xBitMask != 0xFFFFFFFFFFFFFFFF)
            {
                xItem = xCalculator.MaskValue(xItem, xBitMask);
            } //if
            if (xValues.Count == 0)
            {
                XConnectedExtreme = new Range<X>(xItem,xItem);
            } //if
            else
            {
                // Once the range is seeded, a value cannot lie both below the minimum and above
                // the maximum, so else-if suffices.
                if (CompareXSmaler(xItem, xConnectedExtreme.Min))
                {
                    XConnectedExtreme = new Range<X>(xItem, xConnectedExtreme.Max);
                } //if
                else if (CompareXGreater(xItem, xConnectedExtreme.Max))
                {
                    XConnectedExtreme = new Range<X>(xConnectedExtreme.Min, xItem);
                } //else if
            } //else
            if (yBitMask != 0xFFFFFFFFFFFFFFFF)
            {
                yItem = yCalculator.MaskValue(yItem, yBitMask);
            } //if
            if (yValues.Count == 0)
            {
                YConnectedExtreme = new Range<Y>(yItem, yItem);
            } //if
            else
            {
                if (CompareYSmaler(yItem, yConnectedExtreme.Min))
                {
                    YConnectedExtreme = new Range<Y>(yItem, yConnectedExtreme.Max);
                } //if
                else if (CompareYGreater (yItem, yConnectedExtreme.Max))
                {
                    YConnectedExtreme = new Range<Y>(yConnectedExtreme.Min, yItem);
                } //else if
            } //else
        } //AddExtreme

        /// <summary>
        /// This method makes an adding extreme checking for a list of elements
        /// to rise the effectiveness of the AddRange method. It calls the more
        /// detaild methods AddExtremeRangeX and AddExtremeRangeY
        /// </summary>
        /// <param name="xRange"></param>
        /// <param name="yRange"></param>
        private void AddExtremeRange(IEnumerable<X> xRange, IEnumerable<Y> yRange)
        {
            AddExtremeRangeX(xRange);
            AddExtremeRangeY(yRange);
        }//AddExtremeRange


        private void AddExtremeRangeY(IEnumerable<Y> yRange)
        {
            // The scan starts from the current extremes. If those are empty, the first valid item
            // seeds both ends. Invalid items are skipped, and if none is valid the extremes stay
            // untouched.
            Y minYItem = yConnectedExtreme.Min;
            Y maxYItem = yConnectedExtreme.Max;
            bool isnew = true;
            Y value;
            foreach (Y yItem in yRange)
            {
                if (yCalculator.CheckValidity(yItem))
                {
                    value = yItem;
                    if (yBitMask != 0xFFFFFFFFFFFFFFFF)
                    {
                        value = yCalculator.MaskValue(value, yBitMask);
                    } //if
                    if (isnew && yConnectedExtreme.Empty)
                    {
                        minYItem = value;
                        maxYItem = value;
                    } //if
                    isnew = false;
                    if (CompareYSmaler(value, minYItem))
                        minYItem = value;
                    else if (CompareYGreater(value, maxYItem))
                        maxYItem = value;
                } //if
            } //foreach
            if (!isnew)
            {
                YConnectedExtreme = new Range<Y>(minYItem, maxYItem);
            } //if
        } //AddExtremeRangeY

        private void AddExtremeRangeX(IEnumerable<X> xRange)
        {
            // Same scan as for Y, over the X values.
            X minXItem = xConnectedExtreme.Min;
            X maxXItem = xConnectedExtreme.Max;
            bool isnew = true;
            X value;
            foreach (X xItem in xRange)
            {
                value = xItem;
                if (xCalculator.CheckValidity(xItem))
                {
                    if (xBitMask != 0xFFFFFFFFFFFFFFFF)
                    {
                        value = xCalculator.MaskValue(value, xBitMask);
                    } //if
                    if (isnew && xConnectedExtreme.Empty)
                    {
                        minXItem = value;
                        maxXItem = value;
                    } //if
                    isnew = false;
                    if (CompareXSmaler(value, minXItem))
                        minXItem = value;
                    else if (CompareXGreater(value, maxXItem))
                        maxXItem = value;
                } //if
            } //foreach
            if (!isnew)
            {
                XConnectedExtreme = new Range<X>(minXItem, maxXItem);
            } //if
        } //AddExtremeRangeX

        /// <summary>
        /// This method checks whether the chosen and to be removed value pair 
        /// is an affecting pair for the extreme values. If so it will call the
        /// rescaling methods RescaleX and RescaleY.
        /// </summary>
        /// <param name="xItem">The x value of the value pair.</param>
        /// <param name="yItem">The y value of the value pair.</param>
        private void RemoveExtreme(X xItem, Y yItem)
        {
            // Grow-only extremes never shrink on removal. Otherwise a rescan runs only when the
            // removed value lies on or beyond an end, since an interior value cannot change either
            // end. Example: extremes 0..10, removing 5 changes nothing, removing 10 rescans.
            if (!xGrowOnly)
            {
                if (xBitMask != 0xFFFFFFFFFFFFFFFF)
                {
                    xItem = xCalculator.MaskValue(xItem, xBitMask);
                } //if
                if (xItem.CompareTo(XConnectedExtreme.Min) <= 0 || xItem.CompareTo(XConnectedExtreme.Max) >= 0)
                {
                    RescaleX();
                } //if
            } //if
            if (!yGrowOnly)
            {
                if (yBitMask != 0xFFFFFFFFFFFFFFFF)
                {
                    yItem = yCalculator.MaskValue(yItem, yBitMask);
                } //if
                if (yItem.CompareTo(yConnectedExtreme.Min) <= 0 || yItem.CompareTo(yConnectedExtreme.Max) >= 0)
                {
                    RescaleY();
                } //if
            } //if
        } //RemoveExtreme

        /// <summary>
        /// This method rescales the extreme values after a range of values 
        /// has been removed, unless they are growing only.
        /// </summary>
        private void RemoveExtremeRange()
        {
            // A range removal always rescans, because the removed values are no longer known here.
            if (!xGrowOnly)
                RescaleX();
            if (!yGrowOnly)
                RescaleY();
        } //RemoveExtremeRange

        private void RemoveExtremeXRange()
        {
            if (xGrowOnly)
                return;
            RescaleX();
        } //RemoveExtremeXRange

        private void RemoveExtremeYRange()
        {
            if (yGrowOnly)
                return;
            RescaleY();
        } //RemoveExtremeYRange

        /// <summary>
        /// A full rescan of both axes, regardless of grow-only.
        /// </summary>
        public void Rescale()
        {
            RescaleX();
            RescaleY();
        } //Rescale

        /// <summary>
        /// It loops all values and determines the smallest and the 
        /// greatest one as the new extreme values.
        /// </summary>
        private void RescaleX()
        {
            // An empty list gives an empty range. Otherwise the scan covers every value and runs
            // in linear time.
            if (xValues.Count == 0)
            {
                XConnectedExtreme = new Range<X>();
            } //if
            else
            {
                X newXMin = xValues[0];
                X newXMax = xValues[0];
                if (xBitMask != 0xFFFFFFFFFFFFFFFF)
                {
                    newXMin = xCalculator.MaskValue(newXMin, xBitMask);
                    newXMax = xCalculator.MaskValue(newXMax, xBitMask);
                } //if
                foreach (X value in xValues)
                {
                    if (xCalculator.CheckValidity(value))
                    {
                        if (xBitMask != 0xFFFFFFFFFFFFFFFF)
                        {
                            newXMin = xCalculator.MaskValue(newXMin, xBitMask);
                            newXMax = xCalculator.MaskValue(newXMax, xBitMask);
                        } //if
                        if (CompareXSmaler(value, newXMin))
                            newXMin = value;
                        else if (CompareXGreater (value, newXMax))
                            newXMax = value;
                    } //if
                } //foreach
                XConnectedExtreme = new Range<X>(xCalculator.MaskValue(newXMin, xBitMask), xCalculator.MaskValue(newXMax, xBitMask));
            } //else
        } //RescaleX

        /// <summary>
        /// It loops all values and determines the smallest and the 
        /// greatest one as the new extreme values.
        /// </summary>
        private void RescaleY()
        {
            if (yValues.Count == 0)
            {
                YConnectedExtreme = new Range<Y>();
            } //if
            else
            {
                Y newYMin = yValues[0];
                Y newYMax = yValues[0];
                if (yBitMask != 0xFFFFFFFFFFFFFFFF)
                {
                    newYMin = yCalculator.MaskValue(newYMin, yBitMask);
                    newYMax = yCalculator.MaskValue(newYMax, yBitMask);
                } //if
                foreach (Y value in yValues)
                {
                    if (yCalculator.CheckValidity(value))
                    {
                        if (yBitMask != 0xFFFFFFFFFFFFFFFF)
                        {
                            newYMin = yCalculator.MaskValue(newYMin, yBitMask);
                            newYMax = yCalculator.MaskValue(newYMax, yBitMask);
                        } //if
                        if (CompareYSmaler(value, newYMin))
                            newYMin = value;
                        else if (CompareYGreater (value, newYMax))
                            newYMax = value;
                    } //if
                } //foreach
                // Unlike RescaleX, this writes the field and raises OnYConnectedExtremeChanged
                // even when the range is unchanged.
                yConnectedExtreme = new Range<Y>(yCalculator.MaskValue(newYMin, yBitMask), yCalculator.MaskValue(newYMax, yBitMask));
                OnYConnectedExtremeChanged();
            } //else
        } //RescaleY
        #endregion

        #region SetValues
        /// <summary>
        /// It clears the series and transforms all values to new points
        /// of the series. All pending changes and shifts are reset.
        /// </summary>
        private void SetValuesResetAll()
        {
            // A full rebuild clears the series and all shift state, since every point is mapped
            // from scratch.
            series.ClearValues();
            series.YShift = 0;
            series.XShift = 0;
            xShiftValue = 0;
            yShiftValue = 0;
            // The mapping range is the display range if set, else the extremes, else width 0.5
            // from 0. A zero width is taken as 1. The range maps onto 10000 canvas units. Example:
            // display 20..70 gives factor 200 and XZero -4000.
            double xDif = 0.5;
            double xMin = 0;
            if (!xDisplayRange.Empty)
            {
                xDif = xDisplayRange.Difference;
                xMin = xDisplayRange.Min;
            } //if
            else if (!xExtreme.Empty)
            {
                xDif = xExtreme.Difference;
                xMin = xExtreme.Min;
            } //if
            if (xDif == 0)
                xDif = 1;
            double xFactor = 10000.0 / xDif;
            // On a logarithmic axis the zero line is fixed at 0.
            series.XZero =
                xAxis.Logarithmic ? 0 : (float)(-xMin * xFactor);

            double yDif = 0.5;
            double yMin = 0;
            if (!yDisplayRange.Empty)
            {
                yDif = yDisplayRange.Difference;
                yMin = yDisplayRange.Min;
            } //if
            else if (!yExtreme.Empty)
            {
                yDif = yExtreme.Difference;
                yMin = yExtreme.Min;
            } //if
            if (yDif == 0)
                yDif = 1;
            double yFactor = 10000.0 / yDif;
            series.YZero =
                yAxis.Logarithmic ? 0 : (float)(-yMin * yFactor);
            // distribute values
            if (XValues.Count != 0)
            {
                PointF[] points =
                    TransformPoints(xFactor, yFactor,
                    xValues, yValues, xMin, yMin);
                series.AddValues(points);
            } //if
            // The rebuild already includes every pending pair, so the pending lists and counters
            // are cleared.
            addNewXVals.Clear();
            addNewYVals.Clear();
            insertNewXVals.Clear();
            insertNewYVals.Clear();
            removeBeginValues = 0;
            removeEndValues = 0;
        } //SetValuesResetAll

        private void SetValuesInsert()
        {
            double xDif = 0.5;
            double xMin = 0;
            if (!xDisplayRange.Empty)
            {
                xDif = xDisplayRange.Difference;
                xMin = xDisplayRange.Min;
            } //if
            else if (!xExtreme.Empty)
            {
                xDif = xExtreme.Difference;
                xMin = xExtreme.Min;
            } //if
            // The same mapping as in SetValuesResetAll. A positive shift moves the zero line by
            // the shift in canvas units. Example: display min 20, shift 5, factor 200 gives XZero
            // -3000.
            if (xDif == 0)
                xDif = 1;
            double xFactor = 10000.0 / xDif;
            if (xAxis.Logarithmic)
                series.XZero = 0;
            else
            {
                if (xShiftValue > 0)
                    series.XZero = (float)((-xMin + xShiftValue) * xFactor);
                else
                    series.XZero = (float)(-xMin * xFactor);
            } //else

            double yDif = 0.5;
            double yMin = 0;
            if (!yDisplayRange.Empty)
            {
                yDif = yDisplayRange.Difference;
                yMin = yDisplayRange.Min;
            } //if
            else if (!yExtreme.Empty)
            {
                yDif = yExtreme.Difference;
                yMin = yExtreme.Min;
            } //if
            if (yDif == 0)
                yDif = 1;
            double yFactor = 10000.0 / yDif;
            if (yAxis.Logarithmic)
                series.YZero = 0;
            else
            {
                if (yShiftValue > 0)
                    series.YZero = (float)((-yMin + yShiftValue) * yFactor);
                else
                    series.YZero = (float)(-yMin * yFactor);
            } //else

            // Inserted points are placed in front of the existing ones in the series.
            PointF[] newPoints;
            newPoints = TransformPoints(xFactor, yFactor,
                insertNewXVals, insertNewYVals, xMin, yMin);
            series.InsertValues(newPoints);
            insertNewXVals.Clear();
            insertNewYVals.Clear();
        } //SetValuesInsert

        private void SetValuesAdd()
        {
            double xDif = 0.5;
            double xMin = 0;
            if (!xDisplayRange.Empty)
            {
                xDif = xDisplayRange.Difference;
                xMin = xDisplayRange.Min;
            } //if
            else if (!xExtreme.Empty)
            {
                xDif = xExtreme.Difference;
                xMin = xExtreme.Min;
            } //if
            // The same mapping as in SetValuesResetAll, without the shift correction.
            if (xDif == 0)
                xDif = 1;
            double xFactor = 10000.0 / xDif;
            series.XZero =
                xAxis.Logarithmic ? 0 : (float)(-xMin * xFactor);

            double yDif = 0.5;
            double yMin = 0;
            if (!yDisplayRange.Empty)
            {
                yDif = yDisplayRange.Difference;
                yMin = yDisplayRange.Min;
            } //if
            else if (!yExtreme.Empty)
            {
                yDif = yExtreme.Difference;
                yMin = yExtreme.Min;
            } //if
            if (yDif == 0)
                yDif = 1;
            double yFactor = 10000.0 / yDif;
            series.YZero =
                yAxis.Logarithmic ? 0 : (float)(-yMin * yFactor);

            PointF[] newPoints;
            newPoints = TransformPoints(xFactor, yFactor,
                addNewXVals, addNewYVals, xMin, yMin);
            // New points are appended after the existing ones.
            series.AddValues(newPoints);

            addNewXVals.Clear();
            addNewYVals.Clear();
        } //SetValuesAdd

        /// <summary>
        /// Internal help method distributes the passed value lists to the 
        /// screen picture. It is a direct method to show data points
        /// without the whole expense of drawing. Only the real picture transformation
        /// takes place.
        /// </summary>
        /// <param name="xVals">The x values of the data points in the real system.</param>
        /// <param name="yVals">The y values of the data points in the real system.</param>
        /// <param name="xFactor">The factor we need to correct the data values to the picture size for x coordinate.</param>
        /// <param name="yFactor">The factor we need to correct the data values to the picture size for y coordinate.</param>
        /// <param name="xMin">The smaller x value we need to subtract from the data value
        /// to get the distribution in the picture (relatively).</param>
        /// <param name="yMin">The smaller y value we need to subtract from the data value
        /// to get the distribution in the picture (relatively).</param>
        /// <returns>The transformed PointF array.</returns>
        private PointF[] TransformPoints(double xFactor, double yFactor,
            List<X> xVals, List<Y> yVals, double xMin, double yMin)
        {
            // The array always matches the input length. An invalid pair leaves a default (0,0)
            // entry, so indices still line up with the value lists. The non-short-circuit & always
            // runs both validity checks.
            PointF[] points = new PointF[xVals.Count];
            float x, y;
            if (XAxis.Logarithmic && YAxis.Logarithmic)
            {
                for (int i = 0; i < xVals.Count; i++)
                {
                    if (xCalculator.CheckValidity(xVals[i]) &
                        yCalculator.CheckValidity(yVals[i]))
                    {
                        x = xCalculator.
                            TransformLogValue(xVals[i], xFactor, xMin, xScaleFactor,
                            xOffset, xBitMask);
                        y = yCalculator.
                            TransformLogValue(yVals[i], yFactor, yMin, yScaleFactor,
                            yOffset, yBitMask);
                        points[i] = new PointF(x, y);
                    } //if
                } //for
            } //if
            else if (!XAxis.Logarithmic && yAxis.Logarithmic)
            {
                // While shifting, X is measured from the shift base, and the shift itself goes to
                // the series as an offset in canvas units. Example: factor 200 and shift 5 give
                // XShift 1000.
                if (xShiftValue != 0)
                {
                    for (int i = 0; i < xVals.Count; i++)
                    {
                        if (xCalculator.CheckValidity(xVals[i]) &
                            yCalculator.CheckValidity(yVals[i]))
                        {
                            x = xCalculator.
                                TransformValue(xVals[i], xFactor,
                                xShiftBase - xOffset, xScaleFactor, xBitMask);
                            y = yCalculator.
                                TransformLogValue(yVals[i], yFactor, yMin,
                                yScaleFactor, yOffset, yBitMask);
                            points[i] = new PointF(x, y);
                        } //if
                    } //for
                    series.XShift = (float)(xShiftValue * xFactor);
                } //if
                else
                {
                    for (int i = 0; i < xVals.Count; i++)
                    {
                        if (xCalculator.CheckValidity(xVals[i]) &
                            yCalculator.CheckValidity(yVals[i]))
                        {
                            // For a linear axis the offset is folded into the base argument as min
                            // minus offset. A logarithmic transform receives min and offset
                            // separately.
                            x = xCalculator.
                                TransformValue(xVals[i], xFactor,
                                xMin - xOffset, xScaleFactor, xBitMask);
                            y = yCalculator.
                                TransformLogValue(yVals[i], yFactor, yMin,
                                yScaleFactor, yOffset, yBitMask);
                            points[i] = new PointF(x, y);
                        } //if
                    } //for
                } //else
            } //else if
            else if (XAxis.Logarithmic)
            {
                // Same as the case above with the axes swapped. A Y shift is passed as YShift.
                if (yShiftValue != 0)
                {
                    for (int i = 0; i < xVals.Count; i++)
                    {
                        if (xCalculator.CheckValidity(xVals[i]) &
                            yCalculator.CheckValidity(yVals[i]))
                        {
                            x = xCalculator.
                                TransformLogValue(xVals[i], xFactor, xMin,
                                xScaleFactor, xOffset, xBitMask);
                            y = yCalculator.
                                TransformValue(yVals[i], yFactor,
                                yShiftBase - yOffset, yScaleFactor, yBitMask);
                            points[i] = new PointF(x, y);
                        } //if
                    } //for
                    series.YShift = (float)(yShiftValue * yFactor);
                } //if
                else
                {
                    for (int i = 0; i < xVals.Count; i++)
                    {
                        if (xCalculator.CheckValidity(xVals[i]) &
                            yCalculator.CheckValidity(yVals[i]))
                        {
                            x = xCalculator.
                                TransformLogValue(xVals[i], xFactor, xMin,
                                xScaleFactor, xOffset, xBitMask);
                            y = yCalculator.
                                TransformValue(yVals[i], yFactor,
                                yMin - yOffset, yScaleFactor, yBitMask);
                            points[i] = new PointF(x, y);
                        } //if
                    } //for
                } //else
            } //else if
            else
            {
                // Both axes are shifting, so both bases are shift bases and both shifts go to the
                // series.
                if (xShiftValue != 0 && yShiftValue != 0)
                {
                    //for shifting we have to correct the value 
                    // we want to draw, because the real value should be the old and
                    // and be in the position factor * (value - shiftValue)
                    for (int i = 0; i < xVals.Count; i++)
                    {
                        if (xCalculator.CheckValidity(xVals[i]) &
                            yCalculator.CheckValidity(yVals[i]))
                        {
                            x = xCalculator.
                                TransformValue(xVals[i], xFactor,
                                xShiftBase - xOffset, xScaleFactor, xBitMask);
                            y = yCalculator.
                                TransformValue(yVals[i], yFactor,
                                yShiftBase - yOffset, yScaleFactor, yBitMask);
                            points[i] = new PointF(x, y);
                        } //if
                    } //for
                    series.YShift = (float)(yShiftValue * yFactor);
                    series.XShift = (float)(xShiftValue * xFactor);
                } //if
                else if (xShiftValue != 0)
                {
                    for (int i = 0; i < xVals.Count; i++)
                    {
                        if (xCalculator.CheckValidity(xVals[i]) &
                            yCalculator.CheckValidity(yVals[i]))
                        {
                            x = xCalculator.
                                TransformValue(xVals[i], xFactor,
                                xShiftBase - xOffset, xScaleFactor, xBitMask);
                            y = yCalculator.
                                TransformValue(yVals[i], yFactor,
                                yMin - yOffset, yScaleFactor, yBitMask);
                            points[i] = new PointF(x, y);
                        } //if
                    } //for
                    series.XShift = (float)(xShiftValue * xFactor);
                } //else if
                else if (yShiftValue != 0)
                {
                    for (int i = 0; i < xVals.Count; i++)
                    {
                        if (xCalculator.CheckValidity(xVals[i]) &
                            yCalculator.CheckValidity(yVals[i]))
                        {
                            x = xCalculator.
                                TransformValue(xVals[i], xFactor,
                                xMin - xOffset, xScaleFactor, xBitMask);
                            y = yCalculator.
                                TransformValue(yVals[i], yFactor,
                                yShiftBase - yOffset, yScaleFactor, yBitMask);
                            points[i] = new PointF(x, y);
                        } //if
                    } //for
                    series.YShift = (float)(yShiftValue * yFactor);
                } //else if
                else
                {
                    //no shifting the real value will be drawn
                    for (int i = 0; i < xVals.Count; i++)
                    {
                        if (xCalculator.CheckValidity(xVals[i]) &
                            yCalculator.CheckValidity(yVals[i]))
                        {
                            x = xCalculator.
                                TransformValue(xVals[i], xFactor,
                                xMin - xOffset, xScaleFactor, xBitMask);
                            y = yCalculator.
                                TransformValue(yVals[i], yFactor,
                                yMin - yOffset, yScaleFactor, yBitMask);
                            points[i] = new PointF(x, y);
                        } //if
                    } //for
                } //else
            } //else
            return points;
        } //TransformPoints
        #endregion

        #region Others
        /// <summary>
        /// This method asks the connected parent control to update the chart.
        /// </summary>
        private void Update()
        {
            // This only asks the parent to redraw and does nothing without a parent.
            if (parentControl != null)
                parentControl.InvokeDetermin();
        } //Update

        /// <summary>
        /// Detaches the graph from the events of its axes.
        /// </summary>
        private void Release()
        {
            // A new delegate for the same method and target removes the earlier subscription. Any
            // exception here is swallowed. The axes are left null afterwards.
            try
            {
                if (yAxis != null)
                {
                    yAxis.DisplayRangeChanged -= new EventHandler(yAxis_DisplayRangeChanged);
                    yAxis.LogarithmicChanged -= new EventHandler(yAxis_LogarithmicChanged);
                } //if
                yAxis = null;
                if (xAxis != null)
                {
                    xAxis.DisplayRangeChanged -= new EventHandler(xAxis_DisplayRangeChanged);
                    xAxis.LogarithmicChanged -= new EventHandler(xAxis_LogarithmicChanged);
                } //if
                xAxis = null;
            }
            catch (Exception)
            {
            } //catch
        } //Release
        #endregion
    } //class Graph
}
