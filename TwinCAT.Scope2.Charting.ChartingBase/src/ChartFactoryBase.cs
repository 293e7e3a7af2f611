/*
 * Abstract factory whose subclasses must each build a chart canvas for a given parent chart.
 */
namespace TwinCAT.Scope2.Charting.ChartingBase
{
    public abstract class ChartFactoryBase
    {
        public abstract ChartCanvasBase CreateChart(Chart parent);
    }
}
