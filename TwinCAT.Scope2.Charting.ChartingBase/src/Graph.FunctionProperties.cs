namespace TwinCAT.Scope2.Charting.ChartingBase
{
    public partial class Graph<X, Y>
    {
        public ChartCanvasBase Canvas
        {
            get { return canvas; }
        }//Canvas

        /// <summary>
        /// This reference changes when SeriesType changes, so a reference kept by a caller can go
        /// stale.
        /// </summary>
        public ISeries Series
        {
            get { return series; }
        } //Series

        /// <summary>
        /// This property returns the x axis of the graph.
        /// </summary>
        public Axis XAxis
        {
            get { return xAxis; }
        }//XAxis

        /// <summary>
        /// This property returns the y axis of the graph.
        /// </summary>
        public Axis YAxis
        {
            get { return yAxis; }
        } //YAxis
    }
}
