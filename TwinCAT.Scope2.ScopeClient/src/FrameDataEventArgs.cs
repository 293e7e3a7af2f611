using System;
using System.Collections.Generic;


using TwinCAT.Scope2.Communications;

namespace TwinCAT.Scope2.ScopeClient
{
    #region FrameDataEventArgs
    /// <summary>
    /// Holds either the channel frames of one group frame or, via the error constructor, only an
    /// error code.
    /// </summary>
    public class FrameDataEventArgs : EventArgs
    {
        #region Fields
        int groupHandle;
        long frameStartTime;
        long frameEndTime;
        List<IChannelFrame> channelFrames;

        ScopeServerErrorCode errorCode;
        #endregion

        #region Constructors
        internal FrameDataEventArgs(int groupHandle, long frameStartTime,
            long frameEndTime, int channelCount)
        {
            this.groupHandle = groupHandle;
            this.frameEndTime = frameEndTime;
            this.frameStartTime = frameStartTime;
            this.channelFrames = new List<IChannelFrame>(channelCount);
            errorCode = ScopeServerErrorCode.OK;
        }

        /// <summary>
        /// Leaves ChannelFrames null and the times zero; check ErrorCode before using them.
        /// </summary>
        internal FrameDataEventArgs(int groupHandle, ScopeServerErrorCode error)
        {
            errorCode = error;
            this.groupHandle = groupHandle;
        }

        #endregion

        #region Properties
        public int GroupHandle
        {
            get
            {
                return this.groupHandle;
            }
        }

        public long FrameStartTime
        {
            get
            {
                return this.frameStartTime;
            }
        }

        public long FrameEndTime
        {
            get
            {
                return this.frameEndTime;
            }
        }

        public List<IChannelFrame> ChannelFrames
        {
            get
            {
                return channelFrames;
            }
        }

        #endregion

        #region Methods

        // used by makeDataFrame
        internal void SetFrame(int idx, IChannelFrame frame)
        {
            channelFrames.Add( frame );
        }

        #endregion

        #region Extra Properties
        public ScopeServerErrorCode ErrorCode
        {
            get
            {
                return this.errorCode;
            }
            set
            {
                this.errorCode = value;
            }
        }
        #endregion

    }
    #endregion


    #region ChannelFrame
    class ChannelFrame : IChannelFrame
    {
        ClientChannel channel;
        long[] times;
        object[] values;

        #region Constructors
        public ChannelFrame(ClientChannel channel, long[] times, object[] values)
        {
            this.channel = channel;
            this.times = times;
            this.values = values;
        }
        #endregion

        #region Properties
        public ClientChannel Channel
        {
            get
            {
                return channel;
            }
        }

        public long[] Times
        {
            get
            {
                return times;
            }
        }

        public object[] Values
        {
            get
            {
                return values;
            }
        }
        #endregion
    }
    #endregion

#if false // built from ScopeClient_ChannelOpertion.cs
    /// <summary>
    /// Typed channel frame; Values boxes every element into a new array on each read, so TValues
    /// avoids that cost.
    /// </summary>
    class ChannelFrame<T> : IChannelFrame
    {
        ClientChannel channel;
        long[] times;
        T[] values;

        #region Constructors
        public ChannelFrame(ClientChannel channel, long[] times, T[] values)
        {
            this.channel = channel;
            this.times = times;
            this.values = values;
        }
        #endregion

        #region Properties
        public ClientChannel Channel
        {
            get
            {
                return channel;
            }
        }

        public long[] Times
        {
            get
            {
                return times;
            }
        }

        public object[] Values
        {
            get
            {
                object[] ret = new object[values.Length];
                for (int i = 0; i < values.Length; i++)
                {
                    ret[i] = values[i];
                }
                return ret;
            }
        }

        public T[] TValues
        {
            get
            {
                return values;
            }
        }
        #endregion
    }
#endif
}
