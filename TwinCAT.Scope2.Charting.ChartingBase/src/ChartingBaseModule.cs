/*
 * Holds two static trace sources shared across the module, created once when the class is first
 * used, both with the same numeric argument.
 */
namespace TwinCAT.Scope2.Charting.ChartingBase
{
	using TwinCAT.Scope2.Tools;

	/// <summary>
	/// Internal module.
	/// </summary>
	public static class ChartingBaseModule
	{
		public static TcTraceSource ChartingBaseTrace	= new TcTraceSource("ChartingBaseTraceSource", 8448);
		public static TcTraceSource ChartingBaseMemTrace	= new TcTraceSource("ChartingBaseMemoryTraceSource", 8448);

	}
}
