/*
 * Maps raw channel samples of each supported numeric type, bool and DateTime to float drawing
 * coordinates for the graph, with one struct implementing ICalculator<T> per sample type. The
 * linear path computes (value * scaleFactor - min) * factor, in one overload after ANDing the
 * sample with a bit mask. The logarithmic path takes Log10 of the magnitude of the scaled, offset
 * sample and then applies the same (x - min) * factor mapping. CheckValidity lets callers drop
 * non-finite samples, and MaskValue isolates bits in the sample's own type.
 */
using System;
using System.Linq;

namespace TwinCAT.Scope2.Charting.ChartingBase
{
    /// <summary>
    /// Implements a class to convert the raw channel value to a float value for the graph control
    /// </summary>
    /// <typeparam name="T">The type of the values coming from the server</typeparam>
    /// <remarks>In this class the raw value will be transformed into a float value. During this time it is also possible to do some 
    /// other controling tasks.
    /// 
    /// - check the validity of the value (CheckValidity)
    /// - mask the value with a bitmask (used for Digital Graphs)
    /// 
    /// </remarks>
    public interface ICalculator<T>
    {
        /// <summary>
        /// Linear mapping: scale the raw value into engineering units, subtract the visible
        /// minimum, then multiply by factor; for example value 3, scaleFactor 2, min 1, factor 10
        /// gives (6 - 1) * 10 = 50.
        /// </summary>
        float TransformValue(T value, double factor, double min, double scaleFactor);
        /// <summary>
        /// Same mapping after ANDing the value with bitMask; the integer versions truncate the mask
        /// to the width they AND with, and the float, double and DateTime versions ignore the mask.
        /// </summary>
        float TransformValue(T value, double factor, double min, double scaleFactor, ulong bitMask);
        /// <summary>
        /// Logarithmic mapping: Log10 of the absolute value of the scaled, offset sample, then (x -
        /// min) * factor, so min and factor are in decades; for example value 100, scaleFactor 1,
        /// offset 0, min 0, factor 5 gives 2 * 5 = 10. Each implementation handles a zero magnitude
        /// separately because it has no logarithm.
        /// </summary>
        float TransformLogValue(T value, double factor, double min, double scaleFactor, double offset, ulong bitMask);

        /// <summary>
        /// Returns false for samples that should not be plotted; only the float and double versions
        /// ever reject anything, namely NaN and infinities.
        /// </summary>
        bool CheckValidity(T value);
        /// <summary>
        /// Returns the sample with only the mask bits kept, in the sample's own type; float, double
        /// and DateTime samples pass through unchanged.
        /// </summary>
        T MaskValue(T value, ulong bitMask);
    }

    /// <summary>
    /// Treats false as 0 and true as 1 before scaling.
    /// </summary>
    public struct boolCalculator : ICalculator<bool>
    {
        public float TransformValue(bool value, double factor, double min, double scaleFactor)
        {
            int iVal = value ? 1 : 0;
            return (float)((iVal * scaleFactor - min) * factor);
        }
        /// <summary>
        /// (Int16)bitMask keeps the low 16 bits, and ANDing with 1 leaves only bit 0, so a true
        /// sample counts as 1 only when mask bit 0 is set.
        /// </summary>
        public float TransformValue(bool value, double factor, double min, double scaleFactor, ulong bitMask)
        {
            int iVal = value ? 1 : 0;
            return (float)(((iVal & (Int16)bitMask) * scaleFactor - min) * factor);
        }

        public float TransformLogValue(bool value, double factor, double min, double scaleFactor, double offset, ulong bitMask)
        {
            // Only scaleFactor reaches the logarithm; offset and bitMask are not used here, so the
            // height of a true sample depends solely on scaleFactor.
            double dVal = value ? scaleFactor : 0;
            // A negative scale factor is negated and then truncated toward zero to a whole number,
            // so -2.7 becomes 2 and -0.5 becomes 0.
            if (dVal < 0) dVal = (Int16)(-dVal);
            // False samples, and true samples whose magnitude truncates to zero, return min itself
            // without the factor scaling applied to other results.
            if (dVal == 0)
            {
                return (float)(min);
            }

            return (float)((Math.Log10(dVal) - min) * factor);
        }

        /// <summary>
        /// Every bool is a valid sample.
        /// </summary>
        public bool CheckValidity(bool value)
        {
            return true;
        }
        public bool MaskValue(bool value, ulong bitMask)
        {
            // The operators group as value & ((bitMask % 2) != 0), so the result is true when the
            // sample is true and bit 0 of the mask is set.
            return value & bitMask % 2 != 0;
        }
    }

    public struct shortCalculator : ICalculator<short>
    {
        public float TransformValue(short value, double factor, double min, double scaleFactor)
        {
            return (float)((value * scaleFactor - min) * factor);
        }
        /// <summary>
        /// Both operands widen to int with sign extension, so a mask whose low 16 bits are 0x8000
        /// becomes -32768 and keeps only the sign bit of the sample.
        /// </summary>
        public float TransformValue(short value, double factor, double min, double scaleFactor, ulong bitMask)
        {
            return (float)(((value & (Int16)bitMask) * scaleFactor - min) * factor);
        }

        public float TransformLogValue(short value, double factor, double min, double scaleFactor, double offset, ulong bitMask)
        {
            // Unlike the other integer versions, this log mapping uses the whole sample and never
            // applies bitMask.
            double dVal = value * scaleFactor + offset;
            if (dVal < 0) dVal = -dVal;
            // Log10(0) would be negative infinity, so a zero magnitude is drawn at the fixed log
            // value -324, passed through the same (x - min) * factor mapping as any other result.
            if (dVal == 0)
            {
                return (float)((-324 - min) * factor);
            }

            return (float)((Math.Log10(dVal) - min) * factor);
        }

        public bool CheckValidity(short value)
        {
            return true;
        }

        /// <summary>
        /// The mask is truncated to 16 bits before the AND, so the result always fits back into
        /// short.
        /// </summary>
        public short MaskValue(short value, ulong bitMask)
        {
            return (short)(value & (Int16)bitMask);
        }
    }

    public struct ushortCalculator : ICalculator<ushort>
    {
        public float TransformValue(ushort value, double factor, double min, double scaleFactor)
        {
            return (float)((value * scaleFactor - min) * factor);
        }
        public float TransformValue(ushort value, double factor, double min, double scaleFactor, ulong bitMask)
        {
            // (UInt16)bitMask keeps only the low 16 bits of the mask, matching the width of the
            // sample.
            return (float)(((value & (UInt16)bitMask) * scaleFactor - min) * factor);
        }

        public float TransformLogValue(ushort value, double factor, double min, double scaleFactor, double offset, ulong bitMask)
        {
            // The sample is masked before scaling, so a mask of 0 reduces the log input to just
            // offset; a zero magnitude then takes the same -324 fallback as the short version.
            double dVal = (value & (UInt16)bitMask) * scaleFactor + offset;
            if (dVal < 0) dVal = -dVal;
            if (dVal == 0)
            {
                return (float)((-324 - min) * factor);
            }

            return (float)((Math.Log10(dVal) - min) * factor);
        }

        public bool CheckValidity(ushort value)
        {
            return true;
        }

        public ushort MaskValue(ushort value, ulong bitMask)
        {
            return (ushort)(value & (UInt16)bitMask);
        }
    }

    public struct byteCalculator : ICalculator<byte>
    {
        public float TransformValue(byte value, double factor, double min, double scaleFactor)
        {
            return (float)((value * scaleFactor - min) * factor);
        }
        public float TransformValue(byte value, double factor, double min, double scaleFactor, ulong bitMask)
        {
            return (float)(((value & (byte)bitMask) * scaleFactor - min) * factor);
        }

        public float TransformLogValue(byte value, double factor, double min, double scaleFactor, double offset, ulong bitMask)
        {
            // The mask is cut to its low 8 bits before the AND, and offset is added after scaling,
            // so it is in scaled units.
            double dVal = (value & (byte)bitMask) * scaleFactor + offset;
            if (dVal < 0) dVal = -dVal;
            if (dVal == 0)
            {
                return (float)((-324 - min) * factor);
            }

            return (float)((Math.Log10(dVal) - min) * factor);
        }

        public bool CheckValidity(byte value)
        {
            return true;
        }
        public byte MaskValue(byte value, ulong bitMask)
        {
            return (byte)(value & (byte)bitMask);
        }
    }

    public struct sbyteCalculator : ICalculator<sbyte>
    {
        public float TransformValue(sbyte value, double factor, double min, double scaleFactor)
        {
            return (float)((value * scaleFactor - min) * factor);
        }
        public float TransformValue(sbyte value, double factor, double min, double scaleFactor, ulong bitMask)
        {
            // Both operands are widened to int with sign extension, so a mask whose low byte is
            // 0xFF becomes -1 and keeps every bit, including the sign of a negative sample.
            return (float)(((value & (sbyte)bitMask) * scaleFactor - min) * factor);
        }

        public float TransformLogValue(sbyte value, double factor, double min, double scaleFactor, double offset, ulong bitMask)
        {
            double dVal = (value & (sbyte)bitMask) * scaleFactor + offset;
            if (dVal < 0) dVal = -dVal;
            if (dVal == 0)
            {
                return (float)((-324 - min) * factor);
            }

            return (float)((Math.Log10(dVal) - min) * factor);
        }

        public bool CheckValidity(sbyte value)
        {
            return true;
        }

        public sbyte MaskValue(sbyte value, ulong bitMask)
        {
            return (sbyte)(value & (sbyte)bitMask);
        }
    }

    public struct intCalculator : ICalculator<int>
    {
        public float TransformValue(int value, double factor, double min, double scaleFactor)
        {
            return (float)((value * scaleFactor - min) * factor);
        }
        public float TransformValue(int value, double factor, double min, double scaleFactor, ulong bitMask)
        {
            // (int)bitMask keeps the low 32 bits; a mask of 0xFFFFFFFF becomes -1 and leaves the
            // sample unchanged.
            return (float)(((value & (int)bitMask) * scaleFactor - min) * factor);
        }

        public float TransformLogValue(int value, double factor, double min, double scaleFactor, double offset, ulong bitMask)
        {
            double dVal = (value & (int)bitMask) * scaleFactor + offset;
            if (dVal < 0) dVal = -dVal;
            if (dVal == 0)
            {
                return (float)((-324 - min) * factor);
            }
            return (float)((Math.Log10(dVal) - min) * factor);
        }

        public bool CheckValidity(int value)
        {
            return true;
        }

        public int MaskValue(int value, ulong bitMask)
        {
            return value & (int)bitMask;
        }
    }

    public struct uintCalculator : ICalculator<uint>
    {
        public float TransformValue(uint value, double factor, double min, double scaleFactor)
        {
            return (float)((value * scaleFactor - min) * factor);
        }
        public float TransformValue(uint value, double factor, double min, double scaleFactor, ulong bitMask)
        {
            // The AND stays in unsigned 32-bit arithmetic, and the masked result is converted to
            // double only for the multiplication with scaleFactor.
            return (float)(((value & (UInt32)bitMask) * scaleFactor - min) * factor);
        }
        public float TransformLogValue(uint value, double factor, double min, double scaleFactor, double offset, ulong bitMask)
        {
            double dVal = (value & (UInt32)bitMask) * scaleFactor + offset;
            if (dVal < 0) dVal = -dVal;
            if (dVal == 0)
            {
                return (float)((-324 - min) * factor);
            }

            return (float)((Math.Log10(dVal) - min) * factor);
        }

        public bool CheckValidity(uint value)
        {
            return true;
        }

        public uint MaskValue(uint value, ulong bitMask)
        {
            return (uint)(value & (UInt32)bitMask);
        }
    }

    public struct longCalculator : ICalculator<long>
    {
        public float TransformValue(long value, double factor, double min, double scaleFactor)
        {
            double dVal = (double)value;
            // When scaleFactor is exactly 1 the multiplication is left out; the result is the same
            // formula either way. Converting a long to double rounds magnitudes above 2^53 to
            // nearby representable values.
            if (scaleFactor == 1)
            {
                return (float)((dVal - min) * factor);
            }
            else
            {
                return (float)((dVal * scaleFactor - min) * factor);
            }
        }
        public float TransformValue(long value, double factor, double min, double scaleFactor, ulong bitMask)
        {
            // The masked long is converted to double implicitly by the multiplication with
            // scaleFactor.
            return (float)(((value & (Int64)bitMask) * scaleFactor - min) * factor);
        }
        public float TransformLogValue(long value, double factor, double min, double scaleFactor, double offset, ulong bitMask)
        {
            double dVal = (value & (Int64)bitMask) * scaleFactor + offset;
            if (dVal < 0) dVal = -dVal;
            if (dVal == 0)
            {
                return (float)((-324 - min) * factor);
            }

            return (float)((Math.Log10(dVal) - min) * factor);
        }

        public bool CheckValidity(long value)
        {
            return true;
        }

        public long MaskValue(long value, ulong bitMask)
        {
            return (long)(value & (Int64)bitMask);
        }
    }

    public struct ulongCalculator : ICalculator<ulong>
    {
        public float TransformValue(ulong value, double factor, double min, double scaleFactor)
        {
            return (float)((value * scaleFactor - min) * factor);
        }
        public float TransformValue(ulong value, double factor, double min, double scaleFactor, ulong bitMask)
        {
            // Value and mask share the same 64-bit width, so the full mask applies without
            // truncation.
            return (float)(((value & bitMask) * scaleFactor - min) * factor);
        }
        public float TransformLogValue(ulong value, double factor, double min, double scaleFactor, double offset, ulong bitMask)
        {
            double dVal = (value & bitMask) * scaleFactor + offset;
            if (dVal < 0) dVal = -dVal;
            if (dVal == 0)
            {
                return (float)((-324 - min) * factor);
            }

            return (float)((Math.Log10(dVal) - min) * factor);
        }

        public bool CheckValidity(ulong value)
        {
            return true;
        }

        public ulong MaskValue(ulong value, ulong bitMask)
        {
            return (ulong)(value & bitMask);
        }
    }

    public struct floatCalculator : ICalculator<float>
    {
        public float TransformValue(float value, double factor, double min, double scaleFactor)
        {
            return (float)((value * scaleFactor - min) * factor);
        }
        /// <summary>
        /// The bitMask argument is ignored; floating-point samples are scaled exactly as in the
        /// unmasked overload.
        /// </summary>
        public float TransformValue(float value, double factor, double min, double scaleFactor, ulong bitMask)
        {
            return (float)((value * scaleFactor - min) * factor);
        }
        public float TransformLogValue(float value, double factor, double min, double scaleFactor, double offset, ulong bitMask)
        {
            double dVal = value * scaleFactor + offset;
            if (dVal < 0) dVal = -dVal;
            if (dVal == 0)
            {
                return (float)((-324 - min) * factor);
            }

            return (float)((Math.Log10(dVal) - min) * factor);
        }

        /// <summary>
        /// Rejects positive and negative infinity and NaN, so only finite samples pass.
        /// </summary>
        public bool CheckValidity(float value)
        {
            if (float.IsInfinity(value)) return false;
            else if (float.IsNaN(value)) return false;
            else return true;
        }

        /// <summary>
        /// Returns the sample unchanged whatever bitMask holds.
        /// </summary>
        public float MaskValue(float value, ulong bitMask)
        {
            return value;
        }
    }

    public struct doubleCalculator : ICalculator<double>
    {
        public float TransformValue(double value, double factor, double min, double scaleFactor)
        {
            return (float)((value * scaleFactor - min) * factor);
        }
        public float TransformValue(double value, double factor, double min, double scaleFactor, ulong bitMask)
        {
            return (float)((value * scaleFactor - min) * factor);
        }
        /// <summary>
        /// Same log mapping as the float version, computed in double throughout, with bitMask
        /// ignored.
        /// </summary>
        public float TransformLogValue(double value, double factor, double min, double scaleFactor, double offset, ulong bitMask)
        {
            double dVal = value * scaleFactor + offset;
            if (dVal < 0) dVal = -dVal;
            if (dVal == 0)
            {
                return (float)((-324 - min) * factor);
            }

            return (float)((Math.Log10(dVal) - min) * factor);
        }

        /// <summary>
        /// Accepts only finite doubles; NaN and both infinities return false.
        /// </summary>
        public bool CheckValidity(double value)
        {
            if (double.IsInfinity(value)) return false;
            else if (double.IsNaN(value)) return false;
            else return true;
        }

        public double MaskValue(double value, ulong bitMask)
        {
            return value;
        }
    }

    /// <summary>
    /// DateTime samples are mapped through their Ticks count, the number of 100-nanosecond
    /// intervals since the start of year 1, so scaleFactor converts ticks into the axis unit.
    /// </summary>
    public struct timeCalculator : ICalculator<DateTime>
    {
        public float TransformValue(DateTime value, double factor, double min, double scaleFactor)
        {
            // Ticks is a long converted to double for the multiplication; the masked overload
            // below ignores bitMask.
            return (float)((value.Ticks * scaleFactor - min) * factor);
        }
        public float TransformValue(DateTime value, double factor, double min, double scaleFactor, ulong bitMask)
        {
            return (float)((value.Ticks * scaleFactor - min) * factor);
        }
        public float TransformLogValue(DateTime value, double factor, double min, double scaleFactor, double offset, ulong bitMask)
        {
            // Unlike the numeric versions, offset is added to the tick count before scaling, so it
            // is measured in ticks rather than in scaled units.
            double dVal = (value.Ticks + offset) * scaleFactor;
            if (dVal < 0) dVal = -dVal;
            if (dVal == 0)
            {
                return (float)((-324 - min) * factor);
            }

            return (float)((Math.Log10(dVal) - min) * factor);
        }

        public bool CheckValidity(DateTime value)
        {
            return true;
        }

        /// <summary>
        /// DateTime values pass through without masking.
        /// </summary>
        public DateTime MaskValue(DateTime value, ulong bitMask)
        {
            return value;
        }
    }
}
