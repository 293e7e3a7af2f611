using System;
using System.Collections.Generic;

namespace TwinCAT.Scope2.ScopeClient
{
    /// <summary>
    /// Is used to pass some display frame notification to the scope client user.
    /// </summary>
    public class DisplayFrameEventArgs : EventArgs
    {

        /// <summary>
        /// A value for each sample in the time and value array.
        /// </summary>
        public struct ChannelFrame
        {
            /// <summary>
            /// These are public fields of a struct. Copying a ChannelFrame copies the list
            /// references, so both copies share the same Times and Values lists, which are paired
            /// by index.
            /// </summary>
            public ClientChannel Channel;
            public List<object> Values;
            public List<long> Times;

            internal ChannelFrame(ClientChannel Channel, List<long> Times, List<object> Values)
            {
                this.Channel = Channel;
                this.Times = Times;
                this.Values = Values;
            }
        }

        /// <summary>
        /// Record start time in the scope servers' time.
        /// </summary>
        public long StartRecordTime;

        /// <summary>
        /// Current loaded record end time in the scope servers' time.
        /// </summary>
        public long EndTime;

        /// <summary>
        /// Display start time in the scope servers' time.
        /// </summary>
        public long DisplayStartTime; //StartTime

        /// <summary>
        /// <c>true</c> if the recording was traveling forward.
        /// </summary>
        public bool Forward;

        /// <summary>
        /// <c>true</c> if the recording was refreshing only times (so called peplay).
        /// </summary>
        public bool RefreshTimeOnly;

        /// <summary>
        /// Flag which force the user to clear any display.         
        /// </summary>
        public bool ClearDisplay;

        /// <summary>
        /// A list of channel frames which contains time and value arrays for each added channel.
        /// </summary>
        public List<ChannelFrame> ChannelFrames;

        /// <summary>
        /// The StartTime argument goes to StartRecordTime, not DisplayStartTime. ChannelFrames
        /// stays null when refreshTimeOnly is true, so handlers must check it before use.
        /// </summary>
        internal DisplayFrameEventArgs(bool forward, bool refreshTimeOnly, bool clearDisplay, long StartTime, long EndTime, long DisplayStartTime)
        {
            this.Forward = forward;
            this.RefreshTimeOnly = refreshTimeOnly;
            this.StartRecordTime = StartTime;
            this.EndTime = EndTime;
            this.DisplayStartTime = DisplayStartTime;
            this.ClearDisplay = clearDisplay;
            if(!refreshTimeOnly)
                this.ChannelFrames = new List<ChannelFrame>();
        }
    }
}
