/*
 * Carries one exported frame of scope data to event handlers: the record's start and end times,
 * the frame's start time, the export mode, the frame count and number, and one ChannelFrame per
 * channel. ChannelFrame pairs a channel with lists of times and values. Deriving from
 * CancelEventArgs gives handlers a Cancel flag. Constructors are internal, so only this assembly
 * creates instances, and every property is read-only.
 */
using System;
using System.Collections.Generic;

namespace TwinCAT.Scope2.View.ScopeViewControlLib
{
    public class ExportDataEventArgs:System.ComponentModel.CancelEventArgs
    {
        private long recordStartTime;
        public long RecordStartTime
        {
            get { return recordStartTime; }
        }

        private long recordEndTime;
        public long RecordEndTime
        {
            get { return recordEndTime; }
        }

        private DateTime frameStartTime;
        public DateTime FrameStartTime
        {
            get { return frameStartTime; }
        }

        private ExportMode mode;

        public ExportMode Mode
        {
            get { return mode; }
        }

        private uint frameCount;
        public uint FrameCount
        {
            get { return frameCount; }
        }

        private uint frameNumber;
        public uint FrameNumber
        {
            get { return frameNumber; }
        }

        private ChannelFrame[] channelFrames;
        public ChannelFrame[] ChannelFrames
        {
            get { return channelFrames; }
        }

        internal ExportDataEventArgs(long recordStartTime, long recordEndTime, long frameStartTime, ExportMode mode, uint frameCount, uint frameNumber, ChannelFrame[] channelFrames)
        {
            this.recordStartTime = recordStartTime;
            this.recordEndTime = recordEndTime;
            // Only the frame start is converted: DateTime.FromFileTime reads the long as 100-ns
            // ticks since 1601 UTC and returns local time, while the record start and end stay raw
            // longs.
            this.frameStartTime = DateTime.FromFileTime(frameStartTime);
            this.mode = mode;
            this.frameCount = frameCount;
            this.frameNumber = frameNumber;
            this.channelFrames = channelFrames;
        }

        public class ChannelFrame
        {
            private ScopeViewControlChannel channel;
            public ScopeViewControlChannel Channel
            {
                get { return channel; }
            }

            private List<long> times;
            public List<long> Times
            {
                get { return times; }
            }

            private List<object> values;
            public List<object> Values
            {
                get { return values; }
            }

            /// <summary>
            /// The lists are stored by reference, so a handler that changes Times or Values changes
            /// the caller's lists.
            /// </summary>
            internal ChannelFrame(ScopeViewControlChannel channel, List<long> times, List<object> values)
            {
                this.channel = channel;
                this.times = times;
                this.values = values;
            }
        }
    }
}
