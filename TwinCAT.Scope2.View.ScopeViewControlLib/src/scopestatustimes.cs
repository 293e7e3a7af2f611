using System;

namespace TwinCAT.Scope2.View.ScopeViewControlLib
{
    /// <summary>
    /// Class for process readout of current scope status
    /// </summary>
    /// <remarks>
    /// Time stamps are of type long, which corresponds to <see cref="System.DateTime.FileTime"/>.
    /// if the time of all TwinCAT components is synchronized (e.g by ICMP of NTPd), you get the exact measure of time between e.g.
    /// the changing of Run Parameters (<see cref="ScopeViewProperties.Run"/>) and the beginning of the record process.
    /// If needed, thrhough <see cref="RecordEnd"/> your client can set a new record end time to immediately interrupt record recieving.
    /// </remarks>
    public class ScopeStatusTimes
    {
        /// <summary>
        /// All times here are raw file-time longs in 100 ns ticks. 0 marks a run or record that is
        /// inactive or not started.
        /// </summary>
        private long startRun;
        /// <summary>
        /// Start of the Run (0 = Inactive or not started)
        /// </summary>
        public long StartRun
        {
            get { return startRun; }
        }

        private long startRecord;
        /// <summary>
        /// Start of the Record (0 = Inactive or not started)
        /// </summary>
        public long StartRecord
        {
            get { return startRecord; }
        }

        private long recordEnd;
        /// <summary>
        /// end of the record i.e. stop time of recieving
        /// </summary>
        public long RecordEnd
        {
            get { return recordEnd; }
            // This is the only settable time. Changing it also changes RecordBuffer and
            // RecordBuffer_TS.
            set { recordEnd = value; }
        }

        /// <summary>
        /// buffer time of the record (<see cref="RecordEnd"/> - <see cref="StartRecord"/>)
        /// </summary>
        public long RecordBuffer
        {
            // Both values use 100 ns ticks, so the difference is a duration in ticks. For example,
            // 10,000,000 ticks is 1 s. If StartRecord is still 0, the result is simply the raw end
            // time.
            get { return recordEnd - startRecord; }
        }

        /// <summary>
        /// Start of the Run recieved as <see cref="DateTime"/>
        /// </summary>
        public DateTime StartRun_DT
        {
            // For the 0 "not started" value this returns the 1601 epoch in local time, not a
            // recognisable sentinel. Check StartRun before converting.
            get { return DateTime.FromFileTime(startRun); }
        }

        /// <summary>
        /// Start of the Record recieved as <see cref="DateTime"/>
        /// </summary>
        public DateTime StartRecord_DT
        {
            get { return DateTime.FromFileTime(startRecord); }
        }

        /// <summary>
        /// end of the record recieved as <see cref="DateTime"/>
        /// </summary>
        public DateTime RecordEnd_DT
        {
            get { return DateTime.FromFileTime(recordEnd); }
        }

        /// <summary>
        /// buffer time of the record (<see cref="RecordEnd_DT"/> - <see cref="StartRecord_DT"/>) recieved as <see cref="TimeSpan"/>
        /// </summary>
        public TimeSpan RecordBuffer_TS
        {
            // TimeSpan ticks are also 100 ns, so no scaling is needed.
            get { return new TimeSpan(RecordBuffer); }
        }

        internal ScopeStatusTimes(long startRun, long startRecord,long endRecord)
        {
            this.startRun = startRun;
            this.startRecord = startRecord;
            this.recordEnd = endRecord;
        }
    }
}
