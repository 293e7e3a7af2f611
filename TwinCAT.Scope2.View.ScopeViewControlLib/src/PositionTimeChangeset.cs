/*
 * Plain data carriers for the scope view: PositionTimeChangeset bundles a time base, a position,
 * per-axis Y ranges and a scroll flag, and AxisRangeSet pairs one axis with a value range and an
 * autoscale flag. The three EventArgs classes carry a display width, a live flag and a mouse mode;
 * their constructors are internal, so only this library creates them and subscribers can only read
 * the values.
 */
using System;
using System.Collections.Generic;

using TwinCAT.Scope2.Charting.ChartingBase;

namespace TwinCAT.Scope2.View.ScopeViewControlLib
{
    internal class PositionTimeChangeset
    {
        internal long timeBase;
        internal long position;
        internal List<AxisRangeSet> YScales;
        internal bool scroll;

        internal PositionTimeChangeset(long timeBase, long position)
        {
            this.timeBase = timeBase;
            this.position = position;
            // YScales starts as an empty list, so readers can iterate it without a null check
            // whichever constructor is used.
            YScales = new List<AxisRangeSet>();
            scroll = false;
        }

        internal PositionTimeChangeset(long timeBase, long position, List<AxisRangeSet> yScales) : this(timeBase, position)
        {
            // A null yScales keeps the empty list; a non-null one is stored by reference, so later
            // changes to the caller's list show up here.
            if (yScales != null)
                YScales = yScales;
        }

        internal PositionTimeChangeset(long timeBase, long position, bool scroll)
            : this(timeBase, position)
        {
            // This constructor always leaves YScales empty; only the list constructor fills it.
            this.scroll = scroll;
        }
    }

    internal class AxisRangeSet
    {
        internal TwinCAT.Scope2.Charting.ChartingBase.Axis Axis;
        internal ValueRange ValueRange;
        internal bool Autoscale;

        internal AxisRangeSet(Axis axis, ValueRange valRange, bool autoscale)
        {
            Axis = axis;
            ValueRange = valRange;
            Autoscale = autoscale;
        }
    }

    public class DisplayWidthEventArgs : EventArgs
    {
        private long displayWidth;
        public long DisplayWidth
        {
            get { return displayWidth; }
        }

        internal DisplayWidthEventArgs(long dWidth)
        {
            displayWidth = dWidth;
        }
    }

    public class DisplayModeEventArgs : EventArgs
    {
        private bool live;
        public bool Live
        {
            get { return live; }
        }

        internal DisplayModeEventArgs(bool live)
        {
            this.live = live;
        }
    }

    public class MouseModeEventArgs : EventArgs
    {
        private MouseModes mouseMode;
        public MouseModes MouseMode
        {
            get { return mouseMode; }
        }

        internal MouseModeEventArgs(MouseModes mouseMode)
        {
            this.mouseMode = mouseMode;
        }
    }
}
