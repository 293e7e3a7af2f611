using System;

namespace TwinCAT.Scope2.Charting.ChartingBase
{
    /// <summary>
    /// Stores the limits of a range
    /// </summary>
    public partial class Range<T> where T : IComparable, IConvertible
    {
        T min;
        T max;
        bool empty = true;

        /// <summary>
        /// An empty range keeps default(T) in both limits, so read Empty before trusting Min or
        /// Max.
        /// </summary>
        public Range()
        {
            empty = true;
            min = default(T);
            max = default(T);
        }

        /// <summary>
        /// The limits are stored as given, without being put in order, and the range is never empty
        /// afterwards.
        /// </summary>
        public Range(T min, T max)
        {
            empty = false;
            this.min = min;
            this.max = max;
        }

        /// <summary>
        /// Gets the minimum limit of the range
        /// </summary>
        public T Min
        {
            get
            {
                return min;
            }
        }

        /// <summary>
        /// Gets the maximum limit of the range
        /// </summary>
        public T Max
        {
            get
            {
                return max;
            }
        }

        /// <summary>
        /// Gets if the range is emtpy of is containing a range of limits
        /// </summary>
        public bool Empty
        {
            get
            {
                return empty;
            }
        }

        /// <summary>
        /// This is defined as the negation of !=, so the two operators always agree.
        /// </summary>
        public static bool operator ==(Range<T> range1, Range<T> range2)
        {
            return (!(range1 != range2));
        }

        /// <summary>
        /// Two null ranges are equal, and a null range never equals a non-null one. Two empty
        /// ranges are equal whatever limits they hold. Otherwise both Min and Max must compare
        /// equal through CompareTo.
        /// </summary>
        public static bool operator !=(Range<T> range1, Range<T> range2)
        {
            if ((object)range1 == null && (object)range2 == null) return false;
            else if (((object)range1 == null) ^ ((object)range2 == null)) return true;
            else if (range1.empty && range2.empty) return false;
            else if (range1.empty ^ range2.empty) return true;
            else return range1.min.CompareTo(range2.min) != 0 | range1.max.CompareTo(range2.max) != 0;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj is ValueRange)
            {
                return Equals((ValueRange)obj);
            }
            else
                return base.Equals(obj);
        }
    }
}
