namespace TwinCAT.Scope2.Charting.ChartingBase
{
	/// <summary>
	/// How an axis range follows incoming data.
	/// </summary>
	public enum ScaleModes
	{
		AutoGrowOnly ,
		AutoGrowNShrink ,
		MinMaxGrowOnly ,
		MinMax , 
		MinMaxAbs , //use One for min and Max
		ZeroAutoGrowNShrink 
	}

}
