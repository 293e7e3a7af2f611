namespace TwinCAT.Scope2.Charting.ChartingBase
{
	/// <summary>
	///    Dimension in which the cursor operates
	/// </summary>
	public enum CursorDirection
	{
		/// <summary>Cursor moves horizontal</summary>
		Horizontal,

		/// <summary>Cursor moves vertical</summary>
		Vertical
	}
}
