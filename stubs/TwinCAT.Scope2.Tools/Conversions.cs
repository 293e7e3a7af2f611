// Stand-in for the tools library's small helpers: colour and file-name conversion, data type mapping, element levels.
using System.Drawing;
using System.IO;
using TwinCAT.Ads;
using TwinCAT.Scope2.Communications;

namespace TwinCAT.Scope2.Tools
{
    public static class ColorConversion
    {
        /// <summary>The colour as the ARGB integer that Color.FromArgb reads back.</summary>
        public static int ColorToRGB(Color color) => color.ToArgb();
    }

    public static class CeanFileName
    {
        /// <summary>The name with every character that a file name may not hold replaced by '_'.</summary>
        public static string CleanFileName(string name)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            return name.Replace('\\', '_').Replace(':', '_');
        }
    }

    public static class DataTypeConverter
    {
        public static Scope2DataType AdsToScope2Datatype(AdsDatatypeId id)
        {
            switch (id)
            {
                case AdsDatatypeId.ADST_BIT: return Scope2DataType.BIT;
                case AdsDatatypeId.ADST_INT8: return Scope2DataType.INT8;
                case AdsDatatypeId.ADST_UINT8: return Scope2DataType.UINT8;
                case AdsDatatypeId.ADST_INT16: return Scope2DataType.INT16;
                case AdsDatatypeId.ADST_UINT16: return Scope2DataType.UINT16;
                case AdsDatatypeId.ADST_INT32: return Scope2DataType.INT32;
                case AdsDatatypeId.ADST_UINT32: return Scope2DataType.UINT32;
                case AdsDatatypeId.ADST_INT64: return Scope2DataType.INT64;
                case AdsDatatypeId.ADST_UINT64: return Scope2DataType.UINT64;
                case AdsDatatypeId.ADST_REAL32: return Scope2DataType.REAL32;
                case AdsDatatypeId.ADST_REAL64: return Scope2DataType.REAL64;
                default: return Scope2DataType.UNSUPPORTED;
            }
        }
    }

    /// <summary>Level of an element below the scope: charts are 2, their axes 3, channels 4.</summary>
    public enum LevelIndices
    {
        CHARTAXIS = 3
    }
}
