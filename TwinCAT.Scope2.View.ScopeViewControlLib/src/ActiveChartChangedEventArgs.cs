/*
 * Event data that names the chart that became active and its index in its parent; only code in
 * this assembly can create it.
 */
using System;

namespace TwinCAT.Scope2.View.ScopeViewControlLib
{
    public class ActiveChartChangedEventArgs : EventArgs
    {
        public int IndexInParent = -1;
        public ScopeViewControlChart Chart = null;
        internal ActiveChartChangedEventArgs(int parentIdx, ScopeViewControlChart chart)
        {
            IndexInParent = parentIdx;
            Chart = chart;
        }
    }
}
