using System;

namespace TwinCAT.Scope2.Charting.ChartingBase
{
	/// <summary>
	/// Event Args that are sent as part of a .NET Event
	/// </summary>
	public class ChartElementEventArgs: EventArgs
	{
		ChartElement element;
		public ChartElement ChartElement
		{
			get
			{
				return element;
			}
		}
		/// <summary>
		/// Internal so that only the charting library raises these events.
		/// </summary>
		internal ChartElementEventArgs(ChartElement element)
		{
			this.element = element;
		}
	}
}
