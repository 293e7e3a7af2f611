/*
 * Carries the run start, record start and end times of a status update. All three are fixed at
 * construction and can only be read afterwards.
 */
using System;

namespace TwinCAT.Scope2.ScopeClient
{
	public class StatusTimesEventArgs : EventArgs
	{
		private long runStartTime;
		private long recordStartTime;
		private long endTime;

		internal StatusTimesEventArgs(long runStartTime, long recordStartTime, long endTime)
		{
			this.runStartTime = runStartTime;
			this.recordStartTime = recordStartTime;
			this.endTime = endTime;
		}

		#region properties
		public long RunStartTime
		{
			get
			{
				return this.runStartTime;
			}
		}

		public long RecordStartTime
		{
			get
			{
				return this.recordStartTime;
			}
		}

		public long EndTime
		{
			get
			{
				return this.endTime;
			}
		}
		

		#endregion

	}
}
