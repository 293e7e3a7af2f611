using TwinCAT.Scope2.Charting.ChartingBase;

namespace TwinCAT.Scope2.Charting.ChartControlLib_DX
{
    /// <summary>
    /// Implements the chart factory for the DXChart.
    /// </summary>
    public class ChartFactory : ChartFactoryBase
    {
        /// <summary>
        /// Creates a new DXChart.
        /// </summary>
        /// <param name="parent">the parent chart.</param>
        /// <returns></returns>
        public override ChartCanvasBase CreateChart(TwinCAT.Scope2.Charting.ChartingBase.Chart parent)
        {
            // Each call builds a new DirectX canvas for the given chart, and nothing is cached or
            // shared.
            return new DxChartCanvas(parent);
        }
    }
}
