/*
 * Supplies the GDI+ back end: CreateChart returns a new GdiChartCanvas bound to the given parent
 * Chart.
 */
using TwinCAT.Scope2.Charting.ChartingBase;

namespace TwinCAT.Scope2.Charting.ChartControlLib_GDI
{
	/// <summary>
	/// Zusammenfassung für ChartFactory.
	/// </summary>
	public class ChartFactory : ChartFactoryBase
	{
		override public ChartCanvasBase CreateChart(Chart parent)
		{
			return new GdiChartCanvas(parent);
		}
	}
}
