/*
 * Enumerates mouse interaction modes, including horizontal-only variants of panning and zoom.
 */
namespace TwinCAT.Scope2.Charting.ChartingBase
{
	public enum MouseMode
	{
		None,
		Panning,
		PanningHorizontalOnly,
		Zoom,
		ZoomHorizontalOnly,
		Cursor,
		ToolTip,
		Select,
		Transform
	}
}
