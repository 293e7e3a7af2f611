using System;

namespace TwinCAT.Scope2.Charting.ChartingBase
{
    public partial class Graph<X, Y>
    {
        protected bool disposed = false;
        public bool Disposed
        {
            get { return disposed; }
        } //Disposed

        /// <summary>
        /// On explicit disposal this clears the canvas selection if it points here, while the
        /// values are still there, removes and disposes the series, drops all value lists,
        /// disposes the pen and detaches the axes. The finalizer path only sets the flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (canvas != null)
                    {
                        if (canvas.SelectedGraph == this)
                            canvas.SelectedGraph = null;
                    } //if
                    if (series != null)
                    {
                        canvas.RemoveSeries(series);
                        series.Dispose();
                        series = null;
                    } //if
                    if (xValues != null)
                    {
                        xValues.Clear();
                        xValues = null;
                    } //if
                    if (yValues != null)
                    {
                        yValues.Clear();
                        yValues = null;
                    } //if
                    if (addNewXVals != null)
                    {
                        addNewXVals.Clear();
                        addNewXVals = null;
                    } //if
                    if (addNewYVals != null)
                    {
                        addNewYVals.Clear();
                        addNewYVals = null;
                    } //if
                    if (insertNewXVals != null)
                    {
                        insertNewXVals.Clear();
                        insertNewXVals = null;
                    } //if
                    if (insertNewYVals != null)
                    {
                        insertNewYVals.Clear();
                        insertNewYVals = null;
                    } //if
                    if (pen != null)
                        pen.Dispose();
                    Release();
                }//if
            }//if;
            // The flag is set on both paths, so a second call does nothing.
            disposed = true;
        } //Dispose(bool)

        public void Dispose()
        {
            Dispose(true);
            // The cleanup has already run, so the finalizer is no longer needed.
            GC.SuppressFinalize(this);
        } //Dispose
    } //class Graph
}
