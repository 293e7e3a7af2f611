using System;
using System.Collections.Generic;
using System.Drawing;

namespace TwinCAT.Scope2.Charting.ChartingBase
{
    /// <summary>
    /// This class contains module functions of the graph (not from IGraph).
    /// </summary>
    public partial class Graph<X, Y> 
    {
        /// <summary>
        /// Reattaches the graph to other axes and another canvas. Release is skipped when disposed,
        /// because Dispose already ran it. The appearance is copied to the newly created series,
        /// and a full reset is flagged.
        /// </summary>
        public void Move(ChartControl parent, Axis xAxis, Axis yAxis, ChartCanvasBase canvas)
        {
            if (!disposed)
                Release();
            SetEnviroment(parent, xAxis, yAxis, canvas);
            series.Antialias = antialias;
            series.Color = Color;
            series.LineWidth = lineWidth;
            series.MarkColor = markColor;
            series.Marks = marks;
            series.MarkSize = markSize;
            series.Pen = pen;
            series.Visible = visible;
            YDisplayRange = new ValueRange(yAxis.DisplayRange);
            XDisplayRange = new ValueRange(xAxis.DisplayRange);
            NeedResetValues = true;
        } //Move

        /// <summary>
        /// This method add a new pair of values to the value lists
        /// of the graph. Also the extreme values of the graph 
        /// will be checked, corrected (if necessary) and saved.
        /// </summary>
        /// <param name="xItem">This is the new x value of the pair.</param>
        /// <param name="yItem">This is the new y value of the pair.</param>
        public void Add(X xItem, Y yItem)
        {
            //test if the new values are valid
            if (!xCalculator.CheckValidity(xItem))
                return;
            // An invalid pair is dropped without a trace. It is neither stored nor counted in the
            // extremes.
            if (!yCalculator.CheckValidity(yItem))
                return;

            //calculate extreme values
            AddExtreme(xItem, yItem);
            xValues.Add(xItem);
            yValues.Add(yItem);
            // When the pending adds would cover the whole list, an incremental transfer gains
            // nothing. Example: the first point gives 0+1>=1, so a reset is flagged.
            if (needResetValues ||
                addNewYVals.Count + 1 >= xValues.Count)
            {
                addNewYVals.Clear();
                addNewXVals.Clear();
                NeedResetValues = true;
            } //if
            else
            {
                addNewXVals.Add(xItem);
                addNewYVals.Add(yItem);
            } //else
            Update();
        } //Add
        public void Add(Object xItem, Object yItem)
        {
            // A value of the wrong type throws InvalidCastException.
            Add((X)xItem, (Y)yItem);
        } //Add

        /// <summary>
        /// This method add a new pair of values in the top of the value lists
        /// of the graph. Also the extreme values of the graph 
        /// will be checked, corrected (if necessary) and saved.
        /// </summary>
        /// <param name="xItem">This is the new x value of the pair.</param>
        /// <param name="yItem">This is the new y value of the pair.</param>
        public void Insert(X xItem, Y yItem)
        {
            //test if the new values are valid
            if (!xCalculator.CheckValidity(xItem))
                return;
            if (!yCalculator.CheckValidity(yItem))
                return;

            //calculate extreme values
            AddExtreme(xItem, yItem);
            // Pending inserts are kept front first, in the same order as the list.
            xValues.Insert(0, xItem);
            yValues.Insert(0, yItem);
            if (needResetValues ||
                insertNewXVals.Count + 1 >= xValues.Count)
            {
                insertNewXVals.Clear();
                insertNewYVals.Clear();
                NeedResetValues = true;
            } //if
            else
            {
                insertNewXVals.Insert(0, xItem);
                insertNewYVals.Insert(0, yItem);
            } //else
            Update();
        } //Insert

        public void Insert(Object xItem, Object yItem)
        {
            Insert((X)xItem, (Y)yItem);
        } //Insert

        ////////////////
        ///** Change **//
        ////////////////
        public void Change(int idx, Object xItem, Object yItem)
        {
            Change(idx, (X)xItem, (Y)yItem);
        } //Change

        public void Change(int idx, X xItem, Y yItem)
        {
            //test if the new values are valid
            if (!xCalculator.CheckValidity(xItem))
                return;
            if (!yCalculator.CheckValidity(yItem))
                return;

            // An index outside the list is ignored. Any change forces a full rebuild, since a
            // point in the middle of the series cannot be patched.
            if (idx >= 0 && idx < xValues.Count)
            {
                // The old pair is checked against the extremes before it is overwritten.
                RemoveExtreme(xValues[idx], yValues[idx]);

                xValues[idx] = xItem;
                yValues[idx] = yItem;

                AddExtreme(xItem, yItem);
                NeedResetValues = true;
                Update();
            } //if  
        } //Change


        #region RemoveValues
        ///////////////////
        ///** Remove... **//
        ///////////////////

        /// <summary>
        /// This method removes the last pair of values in the list
        /// of the graph. Also the extreme values of the graph 
        /// will be checked, corrected (if necessary) and saved.
        /// </summary>
        public void RemoveLast()
        {
            if (xValues.Count > 0)
            {
                X x = xValues[xValues.Count - 1];
                xValues.RemoveAt(xValues.Count - 1);
                Y y = yValues[yValues.Count - 1];
                yValues.RemoveAt(yValues.Count - 1);
                // Counting the removal lets SetValues trim the same end of the series instead of
                // rebuilding.
                removeEndValues++;
                RemoveExtreme(x, y);
            } //if
            Update();
        } //RemoveLast

        /// <summary>
        /// This method removes the first pair of values in the list
        /// of the graph. Also the extreme values of the graph 
        /// will be checked, corrected (if necessary) and saved.
        /// </summary>
        public void RemoveFirst()
        {
            if (xValues.Count > 0)
            {
                X x = xValues[0];
                xValues.RemoveAt(0);
                Y y = yValues[0];
                yValues.RemoveAt(0);
                removeBeginValues++;
                RemoveExtreme(x, y);
            } //if
            Update();
        } //RemoveFirst

        ///////////////////
        ///** AddRange **//
        ///////////////////
        public void AddRange(X[] xRange, Y[] yRange)
        {
            if (xRange.Length != yRange.Length)
                throw new ApplicationException("The input arrays must be of the same size!");
            AddExtremeRange(xRange, yRange);
            xValues.AddRange(xRange);
            yValues.AddRange(yRange);
            // The same threshold as in Add. Example: 3 points, then a range of 5 gives 0+5>=8, so
            // a reset is flagged.
            if (needResetValues ||
                addNewYVals.Count + xRange.Length >= xValues.Count)
            {
                addNewXVals.Clear();
                addNewYVals.Clear();
                NeedResetValues = true;
            } //if
            else
            {
                addNewXVals.AddRange(xRange);
                addNewYVals.AddRange(yRange);
            } //else
            Update();
        } //AddRange


        public void AddRange(IEnumerable<X> xRange, IEnumerable<Y> yRange)
        {
            AddExtremeRange(xRange, yRange);
            // The count is taken before and after, since the sequence length is unknown. Each
            // sequence is enumerated up to three times, so it must yield the same items every
            // time.
            int addSize = xValues.Count;
            xValues.AddRange(xRange);
            yValues.AddRange(yRange);
            addSize = xValues.Count - addSize;
            if (needResetValues ||
                addNewXVals.Count + addSize >= xValues.Count)
            {
                addNewXVals.Clear();
                addNewYVals.Clear();
                NeedResetValues = true;
            } //if
            else
            {
                addNewXVals.AddRange(xRange);
                addNewYVals.AddRange(yRange);
            } //else
            Update();
        } //AddRange

        public void AddRange(List<X> xRange, List<Y> yRange)
        {
            AddExtremeRange(xRange, yRange);
            xValues.AddRange(xRange);
            yValues.AddRange(yRange);
            if (needResetValues ||
                addNewXVals.Count + xRange.Count >= xValues.Count)
            {
                addNewXVals.Clear();
                addNewYVals.Clear();
                NeedResetValues = true;
            } //if
            else
            {
                addNewXVals.AddRange(xRange);
                addNewYVals.AddRange(yRange);
            } //else
            Update();
        } //AddRange

        public void AddRange(Object xRange, Object yRange)
        {
            // Lists are checked first and arrays second. Any other pair of sequences falls to the
            // IEnumerable overload, and anything else throws.
            if (xRange is List<X> && yRange is List<Y>)
                AddRange((List<X>)xRange, (List<Y>)yRange);
            else if (xRange is X[] && yRange is Y[])
                AddRange((X[])xRange, (Y[])yRange);
            else if (xRange is IEnumerable<X> && yRange is IEnumerable<Y>)
                AddRange((IEnumerable<X>)xRange, (IEnumerable<Y>)yRange);
            else
                throw new ApplicationException("Invalid type of range!");
        } //AddRange

        /////////////////////
        ///** InsertRange **//
        /////////////////////

        public void InsertRange(IEnumerable<X> xRange, IEnumerable<Y> yRange)
        {
            AddExtremeRange(xRange, yRange);
            int addSize = xValues.Count;
            xValues.InsertRange(0, xRange);
            yValues.InsertRange(0, yRange);
            addSize = xValues.Count - addSize;
            if (needResetValues ||
                insertNewXVals.Count + addSize >= xValues.Count)
            {
                insertNewXVals.Clear();
                insertNewYVals.Clear();
                NeedResetValues = true;
            } //if
            else
            {
                insertNewXVals.InsertRange(0, xRange);
                insertNewYVals.InsertRange(0, yRange);
            } //else
            Update();
        } //InsertRange

        public void InsertRange(Object xRange, Object yRange)
        {
            // A value that is not a matching sequence throws InvalidCastException.
            InsertRange((IEnumerable<X>)xRange, (IEnumerable<Y>)yRange);
        } //InsertRange

        public void RemoveEndRange(int size)
        {
            // A size above Count clears everything. A size equal to Count goes through
            // RemoveRange. A negative size makes RemoveRange throw.
            if (size > xValues.Count)
            {
                ClearValues();
            }//if
            else
            {
                // Pending adds lie at the end being removed, so they are dropped and a full
                // rebuild is forced.
                if (addNewXVals.Count > 0)
                {
                    addNewXVals.Clear();
                    addNewYVals.Clear();
                    NeedResetValues = true;
                } //if
                // Pending inserts survive unless the whole list is removed.
                if (insertNewXVals.Count > 0 && xValues.Count <= size)
                {
                    insertNewXVals.Clear();
                    insertNewYVals.Clear();
                    NeedResetValues = true;
                } //if
                xValues.RemoveRange(xValues.Count - size, size);
                YValues.RemoveRange(YValues.Count - size, size);
                removeEndValues += size;
                // The extremes are rescanned unless they are grow-only.
                RemoveExtremeRange();
                Update();
            } //else
        } //RemoveEndRange

        public void RemoveBeginRange(int size)
        {
            if (size > xValues.Count)
            {
                ClearValues();
            }//if
            else
            {
                // Pending inserts lie at the start being removed, so they are dropped and a full
                // rebuild is forced.
                if (insertNewXVals.Count > 0)
                {
                    insertNewXVals.Clear();
                    insertNewYVals.Clear();
                    NeedResetValues = true;
                } //if
                if (addNewXVals.Count > 0 && xValues.Count <= size)
                {
                    addNewXVals.Clear();
                    addNewYVals.Clear();
                    NeedResetValues = true;
                } //if
                xValues.RemoveRange(0, size);
                YValues.RemoveRange(0, size);
                removeBeginValues += size;
                RemoveExtremeRange();
                Update();
            } //else
        } //RemoveBeginRange

        public void RemoveBeginSmallerX(Object xValue)
        {
            X _xValue = (X)xValue;
            // This relies on ascending X values under the mask. It returns when the threshold is
            // below the first value. At or above the last value, every pair is removed.
            if (xValues.Count == 0 || CompareXSmaler(_xValue, xValues[0]))
                return;
            int ri = 0;
            if (!CompareXSmaler(_xValue, xValues[xValues.Count - 1]))
            {
                ri = xValues.Count;
            }//if
            else
                for (int i = 0; i < xValues.Count; i++)
                {
                    if (CompareXSmaler(_xValue, xValues[i]))
                    {
                        // One point below the threshold is kept. Example: values 1,2,3,4 with 2.5
                        // give a first greater value at index 2, so ri is 1 and only the 1 is
                        // removed.
                        ri = i - 1;
                        break;
                    } //if
                } //for
            if (ri > 0)
            {
                RemoveBeginRange(ri);
            } //if
        } //RemoveBeginSmallerX

        public void RemoveBeginSmallerY(Object yValue)
        {
            Y _yValue = (Y)yValue;
            if (yValues.Count == 0 || CompareYSmaler(_yValue, yValues[0]))
                return;
            int ri = 0;
            if (!CompareYSmaler(_yValue, yValues[yValues.Count - 1]))
            {
                ri = yValues.Count;
            }//if
            else
                for (int i = 0; i < yValues.Count; i++)
                {
                    if (CompareYSmaler(_yValue, yValues[i]))
                    {
                        ri = i - 1;
                        break;
                    } //if
                } //for
            if (ri > 0)
            {
                RemoveBeginRange(ri);
            } //if
        } //RemoveBeginSmallerY

        public void RemoveEndGreaterX(Object xValue)
        {
            X _xValue = (X)xValue;
            // This relies on ascending values and returns when the threshold lies beyond the last
            // value. Example: values 1,2,3,4 with 2.5 give ri 2, so only the 4 is removed and the
            // 3 stays.
            if (xValues.Count == 0 || CompareXGreater(_xValue, xValues[xValues.Count - 1]))
                return;
            int ri = xValues.Count - 1;
            if (CompareXGreater(xValues[0], _xValue))
            {
                // When every value lies above the threshold, only the first pair is kept.
                ri = 0;
            }//if
            else
                for (int i = xValues.Count - 1; i >= 0; --i)
                {
                    if (CompareXSmaler(xValues[i], _xValue))
                    {
                        ri = i + 1;
                        break;
                    } //if
                } //for
            if (ri < xValues.Count - 1)
            {
                RemoveEndRange(xValues.Count - 1 - ri);
            } //if
        } //RemoveEndGreaterX

        public void RemoveEndGreaterY(Object yValue)
        {
            Y _yValue = (Y)yValue;
            if (yValues.Count == 0 || CompareYGreater(_yValue, yValues[yValues.Count - 1]))
                return;
            int ri = yValues.Count - 1;
            if (CompareYGreater(yValues[0], _yValue))
            {
                ri = 0;
            }//if
            else
                for (int i = yValues.Count - 1; i >= 0; --i)
                {
                    if (CompareYSmaler(yValues[i], _yValue))
                    {
                        ri = i + 1;
                        break;
                    } //if
                } //for
            if (ri < yValues.Count - 1)
            {
                RemoveEndRange(yValues.Count - 1 - ri);
            } //if
        } //RemoveEndGreaterY
        #endregion

        /// <summary>
        /// This method transforms the value lists to points of the connected series.
        /// If the values have to be reset all points are transformed again,
        /// otherwise only the removed, added and inserted values are passed
        /// to the series.
        /// </summary>
        public void SetValues()
        {
            // Nothing is transferred while hidden or without a series. Pending lists and counters
            // stay until the next call.
            if (series == null || !this.Visible)
                return;
            //here we have to distinguish three cases:
            // 1.) The graph is not allowed to shift (needResetValues is true)
            // 2.) The graph is allowed to shift, i.e. the display range of 
            //     the connected axes will be dragged and not changed, but
            //     the minimal and maximal extreme values of the graph
            //     are bigger, than them of the display range. In this case the points are checked
            //     and added or removed (depends on the sense) and shifted (what is the point of the
            //     rolling method for the memory consuming reason).
            // 3.) The graph is allowed to shift. A new point have to be added.
            if (!needResetValues)
            {
                // Removals run first, because their counts refer to points already in the series;
                // adds and inserts follow.
                if (removeEndValues > 0 || removeBeginValues > 0)
                {
                    series.RemoveValues(removeBeginValues, removeEndValues);
                    removeEndValues = 0;
                    removeBeginValues = 0;
                } //if
                if (addNewYVals.Count > 0)
                {
                    SetValuesAdd();
                } //if
                if (insertNewXVals.Count > 0)
                {
                    SetValuesInsert();
                } //if
            } //if
            else
            {
                SetValuesResetAll();
                // The flag is cleared only after a completed rebuild.
                NeedResetValues = false;
            } //else
        } //SetValues

        /// <summary>
        /// This method deletes all saved values and graph canvas.
        /// </summary>
        public void ClearValues()
        {
            // After Dispose the lists are null, so only the reset flag is set.
            if (!Disposed)
            {
                XValues.Clear();
                yValues.Clear();
                addNewXVals.Clear();
                addNewYVals.Clear();
                insertNewXVals.Clear();
                insertNewYVals.Clear();
                SelectedRange = new Range<int>();
                // With RescaleOnClear set, the empty lists produce empty ranges through the
                // setters and raise events. Otherwise the connected extremes are reset field by
                // field without their events.
                if (RescaleOnClear)
                {
                    RescaleX();
                    RescaleY();
                } //if
                else
                {
                    XExtreme = new ValueRange();
                    xConnectedExtreme = new Range<X>();
                    YExtreme = new ValueRange();
                    yConnectedExtreme = new Range<Y>();
                } //else
            } //if
            NeedResetValues = true;
        } //ClearValues

        /// <summary>
        /// It resets the shifting calculations of the graph and
        /// resets the current canvas. After this call the graph 
        /// is ready for the new shifting. This method can become
        /// an use if the shifting range is not big enogh to transform
        /// all visible elements in the new coordinate system.
        /// </summary>
        public override void ResetRolling()
        {
            // Drops all shift state and rebuilds, so the next rolling starts from the current
            // display range.
            NeedResetValues = true;
            xShiftBase = 0;
            xShiftValue = 0;
            yShiftBase = 0;
            yShiftValue = 0;
            Update();
        } //ResetRolling

        /// <summary>
        /// With this method the graph canvas will be removed from
        /// the Canvas.
        /// </summary>
        public void RemoveFromCanvas()
        {
            canvas.RemoveSeries(series);
        } //RemoveFromCanvas

        /// <summary>
        /// Test whether the given point is a graph point or not.
        /// </summary>
        /// <param name="point"></param>
        /// <returns>-1 if the point is not in the graph,
        /// otherwise the index of graph point.</returns>
        public int HitPoint(Point point)
        {
            return series.HitPoint(point);
        } //HitPoint

        public void SelectRange(int startIdx, int endIdx)
        {
            // Clears any selection, including the canvas's selected graph.
            if (xValues == null)
            {
                selectedRange = new Range<int>(-1, -1);
                if (canvas.SelectedGraph == this)
                    canvas.SelectedGraph = null;
                NeedResetValues = true;
                Update();
            }//if
            else
            {
                // A start beyond the list or a non-selectable graph leaves the selection
                // unchanged. An end at or above Count is clamped to the last index, and the two
                // ends are swapped if given in reverse.
                if (startIdx >= xValues.Count)
                    return;
                if (!selectable)
                    return;
                if (endIdx >= xValues.Count)
                    endIdx = xValues.Count - 1;
                if (startIdx > endIdx)
                {
                    int i = endIdx;
                    endIdx = startIdx;
                    startIdx = i;
                }//if
                NeedResetValues = true;
                Update();
                SelectedRange = new Range<int>(startIdx, endIdx);
            }//else
        } //SelectRange

        #region Compare
        private bool CompareXSmaler(X x1, X x2)
        {
            // Both sides are masked unless the mask is all ones, the constructor's default.
            if (xBitMask != 0xFFFFFFFFFFFFFFFF)
            {
                x1 = xCalculator.MaskValue(x1, xBitMask);
                x2 = xCalculator.MaskValue(x2, xBitMask);
            } //if
            return x1.CompareTo(x2) < 0;
        } //CompareXSmaler

        private bool CompareXGreater(X x1, X x2)
        {
            if (xBitMask != 0xFFFFFFFFFFFFFFFF)
            {
                x1 = xCalculator.MaskValue(x1, xBitMask);
                x2 = xCalculator.MaskValue(x2, xBitMask);
            } //if
            return x1.CompareTo(x2) > 0;
        } //CompareXGreater

        private bool CompareYSmaler(Y y1, Y y2)
        {
            if (yBitMask != 0xFFFFFFFFFFFFFFFF)
            {
                y1 = yCalculator.MaskValue(y1, yBitMask);
                y2 = yCalculator.MaskValue(y2, yBitMask);
            } //if
            return y1.CompareTo(y2) < 0;
        } //CompareYSmaler

        private bool CompareYGreater(Y y1, Y y2)
        {
            if (yBitMask != 0xFFFFFFFFFFFFFFFF)
            {
                y1 = yCalculator.MaskValue(y1, yBitMask);
                y2 = yCalculator.MaskValue(y2, yBitMask);
            } //if
            return y1.CompareTo(y2) > 0;
        } //CompareYGreater
        #endregion //Compare
    } //class Graph
}
