namespace TwinCAT.Scope2.Charting.ChartingBase
{
	/// <summary>
	/// The type in which the Series is to be plotted. This type has
	/// no significance to the way the series is stored internally
	/// </summary>
	public enum SeriesTypes
	{
		/// <summary> Plot as a line </summary>
		Line,

		/// <summary> Plot as a bar </summary>
		Bar,

		/// <summary>Plot as a Stair</summary>
		Stair
	}
}
