namespace TwinCAT.Scope2.Charting.ChartingBase
{
	/// <summary>
	/// Summary description for Constants.
	/// </summary>
	internal static class Constants
	{
		/// <summary>
		/// Lower bound for log scaling, kept near the smallest exponent a double can hold.
		/// </summary>
		internal const double MinLogVal = -324;  
	}
}
