/*
 * Identity overrides: Equals rejects null and non-GraphBase objects before deferring to the base,
 * the hash is HashNumber, and ToString returns the constructor-built name.
 */
using System;

namespace TwinCAT.Scope2.Charting.ChartingBase
{
    public partial class Graph<X, Y>
    {
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (!(obj is GraphBase))
                return false;
            return base.Equals(obj);
        } //Equals

        public override int GetHashCode()
        {
            return HashNumber;
        } //GetHashCode

        public override string ToString()
        {
            return this.name;
        } //ToString
    } //class Graph
}
