/*
 * Declares type-specific conversion of a sample value to a float coordinate, optionally bit-masked
 * or log-transformed, plus a validity check and raw bit masking.
 */
namespace TwinCAT.Scope2.Charting.ChartingBase
{
	/// <summary>
	/// Summary description for ICalculator.
	/// </summary>
	public interface ICalculator<T>
	{
		float TransformValue(T value, double factor, double min, double scaleFactor);

		float TransformValue(T value, double factor, double min, double scaleFactor, ulong bitMask);

		float TransformLogValue(T value, double factor, double min, double scaleFactor, double offset, ulong bitMask);

		bool CheckValidity(T value);	
	
		T MaskValue(T value, ulong bitMask);
	}
}
