using System;
using System.Collections.Generic;


namespace TwinCAT.Scope2.ScopeClient
{
	/// <summary>
	/// Keeps the samples of one channel in two parallel lists, Times and Values, that must always
	/// have the same length and the same order, with Times ascending; the lookups assume this
	/// order.
	/// </summary>
	internal class DisplayBuffer<T> : IDisplayBuffer
		where T : IComparable
	{
		List<T> Values;
		List<long> Times;

		ClientChannel channel;

		/// <summary>
		/// BST and BET mirror the first and last entry of Times, and both are 0 when the buffer is
		/// empty.
		/// </summary>
		long BST;			//Buffer start time
		long BET;			//Buffer End Time

		public DisplayBuffer()
		{
			Values = new List<T>();
			Times = new List<long>();
		}

		/// <summary>
		/// Find the first value of which the Tval is smaller or equal with tVal
		/// START FROM THE END, SEARCH BACKWORD
		/// </summary>
		/// <param name="tVal"></param>
		/// <returns></returns>
		private int FindIdxSE(long tVal)
		{

			// Returns -1 when tVal lies outside the span held in the buffer.
			if (tVal < BST) return -1;
			if (tVal > BET) return -1;


			int n = 4;          //We assume that we at least have 5 samples
			int i;

			// With at most four samples a plain backward scan is used instead of the tail, head
			// and bisect steps.
			if(Times.Count <= n)
			{


				if (Times.Count == 0) return -1;

				for (n = Times.Count - 1; n >= 0; n--)
				{
					if (Times[n] <= tVal)
					{
		                return n;
					}
				}
				return -1;
			}

			//The first 5

			if (Times[Times.Count - n] <= tVal)
			{
				for (i = Times.Count - 1; i >= Times.Count - n; i--)
				{
					if (Times[i] <= tVal)
					{
						return i;
					}
				}

			}

			//The last 5
			if (Times[n] > tVal)
			{
				for (i = n - 1; i >= 0; i--)
				{
					if (Times[i] <= tVal) return i;
				}
			}

			//The middle part use binary search
			{
				// Bisection between begin and end that keeps Times[begin] on the matching side of
				// tVal.
				int left = Times.Count / 2;


				int step = Times.Count;         //suppose to odd when (step > 4) enter
				int end = Times.Count;             //search down to 4, which suppose to be >= 5

				int begin = 0;

				while (step > 1)
				{
					if (Times[left] <= tVal)
					{
						begin = left;
						step = end - begin;
						left = begin + step / 2;            //start from the middle

					}
					else
					{
						end = left;
						step = end - begin;
						left = (end - step / 2);
					}
	
				}

				if (Times[end] <= tVal) return end;			    
					
				return begin;

			}


		}

		/// <summary>
		/// Like FindIdxSE but strict: finds the last index whose time is smaller than tVal.
		/// </summary>
		private int FindIdxS(long tVal)
		{

			if (tVal < BST) return -1;
			if (tVal > BET) return -1;


			int n = 4;          //We assume that we at least have 5 samples
			int i;

			if (Times.Count <= n)
			{


				if (Times.Count == 0) return -1;

				for (n = Times.Count - 1; n >= 0; n--)
				{
					if (Times[n] < tVal)
					{
						return n;
					}
				}
				return -1;
			}

			//The first 5

			if (Times[Times.Count - n] < tVal)
			{
				for (i = Times.Count - 1; i >= Times.Count - n; i--)
				{
					if (Times[i] < tVal)
					{
						return i;
					}
				}

			}

			//The last 5
			if (Times[n] >= tVal)
			{
				for (i = n - 1; i >= 0; i--)
				{
					if (Times[i] < tVal) return i;
				}
			}

			//The middle part use binary search
			{
				int left = Times.Count / 2;


				int step = Times.Count;         //suppose to odd when (step > 4) enter
				int end = Times.Count;             //search down to 4, which suppose to be >= 5

				int begin = 0;

				while (step > 1)
				{
					if (Times[left] < tVal)
					{
						begin = left;
						step = end - begin;
						left = begin + step / 2;            //start from the middle

					}
					else
					{
						end = left;
						step = end - begin;
						left = (end - step / 2);
					}

				}

				if (Times[end] < tVal) return end;

				return begin;

			}


		}

		/// <summary>
		/// Finds the first index whose time is greater than or equal to tVal, scanning forward; -1
		/// when tVal is outside the buffer span.
		/// </summary>
		private int FindIdxGE(long tVal)
		{

			if (tVal < BST) return -1;
			if (tVal > BET) return -1;


			int n = 4;          //We assume that we at least have 5 samples
			int i;

			if (Times.Count <= n)
			{


				if (Times.Count == 0) return -1;

				for (n = 0; n < Times.Count; n++)
				{
					if (Times[n] >= tVal)
					{
						return n;
					}
				}
				return -1;
			}

			//The last 5

			if (Times[Times.Count - n] < tVal)
			{
				for (i = Times.Count - n; i < Times.Count; i++)
				{
					if (Times[i] >= tVal)
					{
						return i;
					}
				}

			}

			//The first 5
			if (Times[n] >= tVal)
			{
				for (i = 0; i < n; i++)
				{
					if (Times[i] >= tVal) return i;
				}
			}

			//The middle part use binary search
			{
				int left = Times.Count / 2;


				int step = Times.Count;         //suppose to odd when (step > 4) enter
				int end = Times.Count;             //search down to 4, which suppose to be >= 5

				int begin = 0;

				while (step > 1)
				{
					if (Times[left] >= tVal)
					{
						end = left;
						step = end - begin;
						left = (end - step / 2);

					}
					else
					{
						begin = left;
						
						step = end - begin;
						left = begin + step / 2;            //start from the middle
					}

				}

				if (Times[begin] > tVal) return begin;

				return end;

			}


		}

		/// <summary>
		/// Strict form of FindIdxGE: finds the first index whose time is greater than tVal.
		/// </summary>
		private int FindIdxG(long tVal)
		{
			if (tVal < BST) return -1;
			if (tVal > BET) return -1;


			int n = 4;          //We assume that we at least have 5 samples
			int i;

			if (Times.Count <= n)
			{


				if (Times.Count == 0) return -1;

				for (n = 0; n < Times.Count; n++)
				{
					if (Times[n] > tVal)
					{
						return n;
					}
				}
				return -1;
			}

			//The last 5

			if (Times[Times.Count - n] <= tVal)
			{
				for (i = Times.Count - n; i < Times.Count; i++)
				{
					if (Times[i] > tVal)
					{
						return i;
					}
				}

			}

			//The first 5
			if (Times[n] > tVal)
			{
				for (i = 0; i < n; i++)
				{
					if (Times[i] > tVal) return i;
				}
			}

			//The middle part use binary search
			{
				int left = Times.Count / 2;


				int step = Times.Count;         //suppose to odd when (step > 4) enter
				int end = Times.Count;             //search down to 4, which suppose to be >= 5

				int begin = 0;

				while (step > 1)
				{
					if (Times[left] > tVal)
					{
						end = left;
						step = end - begin;
						left = (end - step / 2);

					}
					else
					{
						begin = left;

						step = end - begin;
						left = begin + step / 2;            //start from the middle
					}

				}

				if (Times[begin] > tVal) return begin;

				return end;

			}


		}

		public ClientChannel Channel
		{
			get { return channel; }
			set { channel = value; }
		}

		#region IDisplayBuffer Member

		public long BufferStartTime
		{
			get { return BST; }
	
		}

		public long BufferEndTime
		{
			get {return BET;}
		}

		/// <summary>
		/// Call this method on channel's data thread
		/// and
		/// make sure Frame comes sequntially in time order
		/// </summary>
		/// <param name="frame"></param>
		public void AddDisplayFrame(IChannelFrame frame)
		{

			// An empty frame leaves the buffer and its time bounds unchanged.
			if (frame.Values.Length == 0) return; //Empty response package

			ChannelFrame<T> typedFrame;
			bool pushFront;
            int i;


			lock (this)
			{

				typedFrame = (ChannelFrame<T>)frame;

                // A frame whose last time lies beyond BET is appended at the end, otherwise only
                // its samples older than BST are inserted in front.
                pushFront = (typedFrame.Times[typedFrame.Times.Length - 1] > BET);

                if (pushFront)
                {
                    // Samples at or after the frame's first time are cut off first so that the
                    // same time range is not stored twice.
                    if (typedFrame.Times[0] <= BET)      //Remove overlapping samples
                    {
                        TrimDisplayBufferInClusive(0, typedFrame.Times[0]);
                    }
                    Times.AddRange(typedFrame.Times);
                    Values.AddRange(typedFrame.TValues);
                }
                else
                {
                    // Going backwards and inserting each sample at index 0 keeps the inserted
                    // samples in ascending order.
                    for (i = typedFrame.TValues.Length - 1; i >= 0; i--)
                    {
                        if (typedFrame.Times[i] < BST)
                        {
                            Times.Insert(0, typedFrame.Times[i]);
                            Values.Insert(0, typedFrame.TValues[i]);
                        }
                    }
                }
                // The bounds are refreshed after every change so that the lookups see the new
                // span.
                BST = Times[0];
                BET = Times[Times.Count - 1];
			}

		}

        /// <summary>
        /// Return the portion of that belongs  to given time segment
        /// This Method is supposed to be call on the Display thread
        /// </summary>
        /// <param name="FST"></param>
        /// <param name="FET"></param>
        /// <returns>If null, no samples is found in the buffer</returns>
        public DisplayFrameEventArgs.ChannelFrame NewDisplayFrame(long FST, long FET)
        {
            int Bidx;
            int Eidx;

            List<long> TList;
            List<object> VList;
            int i;

            //The sample sequence must retain there order

            lock (this)
            {
                // Bidx is the last sample at or before FST and Eidx the first sample at or after
                // FET, so one sample beyond each edge is included and lines can be drawn to the
                // window border.
                Bidx = FindIdxSE(FST);
                Eidx = FindIdxGE(FET);



                // Start from second overflow sample
                if (Bidx < 0)
                {
                    // When FST lies before the buffer start but the buffer reaches into the
                    // window, the range starts at the first sample.
                    if (Times.Count > 0)
                    {
                        if (Times[0] < FET) Bidx = 0;
                    }
                }

                //End from first overflow sample
                if ((Eidx < 0) && Times.Count > 0)
                {
                    if (Times[Times.Count - 1] > FST) Eidx = Times.Count - 1;
                }

                //Choose the expand half		(Include samples at the Start/End time
                if ((Bidx > 0) && (Times[Bidx - 1] == Times[Bidx])) Bidx--;
                if ((Eidx > 0) && ((Eidx < Times.Count - 1)) && (Times[Eidx + 1] == Times[Eidx])) Eidx++;


                TList = new List<long>();
                VList = new List<object>();
                
                // When either edge is still -1 the frame is returned with empty lists rather than
                // null.
                if ((Bidx >= 0) && (Eidx >= 0))
                {
                    for (i = Bidx; i <= Eidx; i++)
                    {
                        TList.Add(Times[i]);
                        VList.Add(Values[i]);
                    }
                }

                return new DisplayFrameEventArgs.ChannelFrame(channel, TList, VList);
            }

        }

		/// <summary>
		/// Trimming from outside keeps one sample beyond each given edge.
		/// </summary>
		public void TrimDisplayBuffer(long begion, long end)
		{
			TrimDisplayBufferExClusive(begion, end);
		}

		private void TrimDisplayBufferExClusive(long begin, long end)
		{
		    int Bidx;
            int Eidx;

			lock (this)
			{
				if (Times.Count == 0) return;

				Bidx = FindIdxSE(begin);
				// Stepping back one index keeps one more older sample, and nothing is removed when
				// the index ends up at 0 or below.
				Bidx--;

				if (Bidx > 0)
				{
					Times.RemoveRange(0, Bidx);
					Values.RemoveRange(0, Bidx);
				}

				Eidx = FindIdxGE(end);
				if (Eidx >= 0)
				{
					// One sample at or after end is kept and everything after it is dropped.
					Eidx++;
					if (Eidx < Times.Count)
					{
						Times.RemoveRange(Eidx, Times.Count - Eidx);
						Values.RemoveRange(Eidx, Values.Count - Eidx);
					}
				}

				BET = Times[Times.Count - 1];
				BST = Times[0];

			}
		}

		private void TrimDisplayBufferInClusive(long begin, long end)
		{
			int Bidx;
            int Eidx;

			lock (this)
			{
				if (Times.Count == 0) return;

				// Used to drop samples that overlap an incoming frame; with begin 0 the front is
				// left as it is.
				Bidx = FindIdxG(begin);
                Bidx--;

				if (Bidx > 0)
				{
					Times.RemoveRange(0, Bidx);
					Values.RemoveRange(0, Bidx);
				}

				Eidx = FindIdxS(end);
                Eidx++;

				if (Eidx < Times.Count && Eidx >= 0 )
				{
					Times.RemoveRange(Eidx, Times.Count - Eidx);
					Values.RemoveRange(Eidx, Values.Count - Eidx);
				}

                // The buffer can become empty here, so the bounds are reset to 0 instead of being
                // read from Times.
                if (Times.Count == 0)
                {
                    BET = 0;
                    BST = 0;
                }
                else
                {
                    BET = Times[Times.Count - 1];
                    BST = Times[0];
                }
			}
		}


		public void ClearDisplayBuffer()
		{
			lock (this)
			{
				Times.Clear();
				Values.Clear();
				BET = 0;
				BST = 0;

			}

		}

        public object PickData(long pickPosition)
        {
            int n;

            lock (this)
            {
                if (Times.Count <= 0) return null;

                // Returns the value of the last sample at or before the pick time, or null when
                // the buffer is empty or the time is outside it.
                n = FindIdxSE(pickPosition);

                if (n < 0) return null;
                if (n >= Values.Count) return null;     //Could unit this happens but just to make safe

                return Values[n];
                
            }
        }

		#endregion
	}
}
