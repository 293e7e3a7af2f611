/*
 * Carries the group handle and time window of one info frame, fixed when it is created.
 * ReceiveSingleGroup.ReceiveDisplayInfoFrame builds it with the start set one data frame time
 * before the server's reported end time.
 */
using System;

namespace TwinCAT.Scope2.ScopeClient
{
    public class FrameInfoEventArgs : EventArgs
    {
        int groupHandle;
        long frameStartTime;
        long frameEndTime;



        internal FrameInfoEventArgs(int groupHandle, long frameStartTime, long frameEndTime)
        {
            this.groupHandle = groupHandle;
            this.frameStartTime = frameStartTime;
            this.frameEndTime = frameEndTime;
        }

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
    }
}
