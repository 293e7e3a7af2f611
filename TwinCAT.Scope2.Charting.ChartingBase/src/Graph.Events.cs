using System;

namespace TwinCAT.Scope2.Charting.ChartingBase
{
    /// <summary>
    /// This class contains all event handlers for all related events.
    /// </summary>
    public partial class Graph<X, Y>
    {
        /// <summary>
        /// This method will be called if a display range of the y axis has been changed.
        /// It calculates the offsets in the display area and allows the "rolling" movement.
        /// A "rolling" movement is allowed if the display range has been changed because of 
        /// the user generated action. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">Paramter that join the event.</param>
        private void yAxis_DisplayRangeChanged(object sender, EventArgs e)
        {
            // Without rolling, any change of the Y display range rebuilds the series.
            if (!allowYRolling)
            {
                NeedResetValues = true;
            } //if
            else
            {
                double oldyDif = yAxis.DisplayRange.Difference;
                double newyDif = yDisplayRange.Difference;
                // Equal widths mean the range was moved, not zoomed. A zoom always forces a
                // rebuild.
                if (oldyDif == newyDif)
                {
                    double ydif = yAxis.DisplayRange.Min - yDisplayRange.Min;
                    //the graph is shifted, because the range is the same
                    // if the shift is very much - reset the canvas
                    if (Math.Abs(yShiftValue + ydif) > 5 * oldyDif)
                    {
                        NeedResetValues = true;
                        yShiftValue = 0;
                    } //if
                    else
                    {
                        if (yShiftValue == 0)
                        {
                            // The first shift records the starting minimum; the transforms measure
                            // from it.
                            yShiftBase = yDisplayRange.Min;
                        } //if
                        yShiftValue += ydif;
                    } //else if
                } //if
                else
                    NeedResetValues = true;
            } //else

            // The stored range is overwritten only after the comparison above, since it must hold
            // the previous range.
            YDisplayRange = yAxis.DisplayRange;
            Update();
        } //yAxis_DisplayRangeChanged

        /// <summary>
        /// This method will be called if a display range of the x axis has been changed.
        /// It calculates the offsets in the display area and allows the "rolling" movement.
        /// A "rolling" movement is allowed if the display range has been changed because of 
        /// the user generated action. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">Paramter that join the event.</param>
        private void xAxis_DisplayRangeChanged(object sender, EventArgs e)
        {
            // Without rolling, any change of the X display range rebuilds the series.
            if (!allowXRolling)
            {
                NeedResetValues = true;
            } //if
            else
            {
                double oldxDif = xAxis.DisplayRange.Difference;
                double newxDif = xDisplayRange.Difference;
                if (oldxDif == newxDif)
                {
                    // The shift step is the change of the minimum. Example: minimum 20 moving to
                    // 25 gives 5.
                    double xdif = xAxis.DisplayRange.Min - xDisplayRange.Min;
                    //the graph is shifted, because the range is the same
                    // if the shift is very much - reset the canvas
                    if (Math.Abs(xShiftValue + xdif) > 5 * oldxDif)
                    {
                        NeedResetValues = true;
                        xShiftValue = 0;
                    } //if
                    else
                    {
                        if (xShiftValue == 0)
                        {
                            xShiftBase = xDisplayRange.Min;
                        } //if
                        xShiftValue += xdif;
                    } //else
                } //if
                else
                    NeedResetValues = true;
            } //else

            XDisplayRange = xAxis.DisplayRange;
            Update();
        } //xAxis_DisplayRangeChanged

        /// <summary>
        /// This method will be called if the logarithmic state on the y axis
        /// will be changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">Paramter that join the event.</param>
        private void yAxis_LogarithmicChanged(object sender, EventArgs e)
        {
            // A logarithmic switch changes the mapping of every point, so the extremes are
            // rescanned and the series rebuilt.
            NeedResetValues = true;
            RescaleY();
            Update();
        } //yAxis_LogarithmicChanged

        /// <summary>
        /// This method will be called if the logarithmic state on the x axis
        /// will be changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">Paramter that join the event.</param>
        private void xAxis_LogarithmicChanged(object sender, EventArgs e)
        {
            NeedResetValues = true;
            RescaleX();
            Update();
        } //xAxis_LogarithmicChanged
    } //class Graph
}
