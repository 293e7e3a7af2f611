/*
 * Manages one receive group of a scope client: the channels bound to it, the display notification
 * on the server, and the live-display and ordered-data requests sent through the parent client.
 * Bound channels are kept in a table keyed by server handle, which makeDataFrame uses to send each
 * channel record in a raw server frame to the ClientChannel that parses it. Raw frames come in
 * through ReceiveDisplayFrame, ReceiveOrderedFrame and ReceiveDisplayInfoFrame and reach
 * subscribers as FrameDataEventArgs or FrameInfoEventArgs. Binding, unbinding and ordering data
 * stop a running live display first and then restart it from the parent's current end time. The
 * group's smallest and largest target sample times change as channels are bound and unbound, and
 * the smallest is the lower limit for the frame width.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TwinCAT.Ads;
using TwinCAT.Scope2.Communications;



namespace TwinCAT.Scope2.ScopeClient
{
    #region ReceiveGroup
    /// <summary>
    /// Internal class used by the scope client to handle a receive group. This class
    /// is used by the <see cref="TcAdsSingleScopeClient.AddReceiver"/> method used for display
    /// or by the order data method. It cannot be directly used by any application
    /// </summary>
    class ReceiveSingleGroup
    {
        #region Fields
        private const long FrameWidthMinimum = 1000000;

        /// <summary>
        /// Shared by all instances, and each constructor pre-increments it. The first group gets
        /// client handle 1 and later groups count up from there. This handle is what the event args
        /// carry as GroupHandle.
        /// </summary>
        static int ClientHandleCounter = 0;

        /// <summary>
        /// Maps a channel's ServerHandle to its ClientChannel. makeDataFrame looks channels up by
        /// the handle read from the frame data, and BindChannel refuses a second channel with the
        /// same handle.
        /// </summary>
        Hashtable channels;
        TcAdsSingleScopeClient parent;
        /// <summary>
        /// Upper limit on data frame time divided by sample time, checked by StartDisplay and
        /// OrderData before any request is sent.
        /// </summary>
        int maxResolution;

        public event EventHandler<FrameDataEventArgs> FrameDataEvent;
        /// <summary>
        /// Raised for frames answering OrderData requests, and also for failed orders, whose args
        /// carry only an ErrorCode.
        /// </summary>
        public event EventHandler<FrameDataEventArgs> OrderedDataEvent;
        public event EventHandler<FrameInfoEventArgs> FrameInfoEvent;


        int clientHandle;
        int serverHandle;
        int notificationHandle;
        long clientDataFrameTime;
        /// <summary>
        /// Stays 0 until StartDisplay or OrderData stores a value. BindChannel and UnbindChannel
        /// restart the display with whatever value it holds at that time.
        /// </summary>
        long clientInfoFrameTime;
        long clientSampleTime;
        long clientSamplesPerFrame;
        bool connected;
        bool live;
        long maxRecordSampleTime;
        /// <summary>
        /// Zero means unset. BindChannel and UnbindChannel take any first value when it is 0 and
        /// only a smaller one after that.
        /// </summary>
        long minRecordSampleTime;

        #endregion

        #region Constructors
        internal ReceiveSingleGroup(TcAdsSingleScopeClient parent, long clientFrameTime,
            long clientSampleTime, long clientSamplesPerFrame, int maxResolution)
        {
            this.channels = new Hashtable();
            this.parent = parent;
            clientHandle = ++ClientHandleCounter;
            // Stays -1 until the owner assigns the server's group handle through ServerHandle.
            // That handle is sent in every display, order and stop request.
            serverHandle = -1;
            clientDataFrameTime = clientFrameTime;
            this.clientSampleTime = clientSampleTime;
            this.clientSamplesPerFrame = clientSamplesPerFrame;
            this.maxResolution = maxResolution;
        }

        #endregion

        #region Properties
        #region internal Properties
        internal TcAdsSingleScopeClient Parent
        {
            get
            {
                return parent;
            }
        }

        internal int ServerHandle
        {
            //get & set 
            get
            {
                return serverHandle;
            }
            set
            {
                serverHandle = value;
            }
        }

        // Handle of this ReceiveGroup
        internal int DisplayNotificationHandle
        {
            //get & set 
            get
            {
                return notificationHandle;
            }
            set
            {
                notificationHandle = value;
            }
        }

        internal bool Connected
        {
            get
            {
                return connected;
            }
            set
            {
                connected = value;
            }
        }


        /// <summary>
        /// Reads the parent's record start time rather than a value kept by this group;
        /// StartDisplay and OrderData reject positions before it.
        /// </summary>
        public long StartTime
        {
            get
            {
                return parent.RecordStartTime;
            }
        }

        public long EndTime
        {
            get
            {
                return parent.EndTime;
            }
        }

        internal AmsNetId Target
        {
            get
            {
                return Parent.TargetNetId;
            }
        }

        internal bool UseLocalServer
        {
            get
            {
                return Parent.UseLocalServer;
            }
        }


        internal long MaxRecordSampleTime
        {
            get { return this.maxRecordSampleTime; }
        }

        internal long MinRecordSampleTime
        {
            get { return this.minRecordSampleTime; }
        }
        #endregion

        #region public Properties
        // Handle of this ReceiveGroup
        public int Handle
        {
            get
            {
                return clientHandle;
            }
        }

        public long ClientDataFrameTime
        {
            get
            {
                return clientDataFrameTime;
            }
        }

        public long ClientInfoFrameTime
        {
            get
            {
                return clientInfoFrameTime;
            }
        }

        public long ClientSampleTime
        {
            get
            {
                return clientSampleTime;
            }
        }

        public long ClientSamplesPerFrame
        {
            get
            {
                return clientSamplesPerFrame;
            }
        }

        public bool Live
        {
            get
            {
                return live;
            }
            set
            {
                live = value;
            }
        }


        public int ChannelBindings
        {
            get
            {
                if (channels == null)
                    return 0;
                else
                    return channels.Count;
            }
        }


        #endregion

        #endregion

        #region private Methods
        /// <summary>
        /// Sizes the notification buffer from the channels bound at the time of the call. Example:
        /// two channels with DataPointSize 8 and maxSamples 100 give HeaderLength + 2 * (8 * 2 *
        /// 103) = HeaderLength + 3296 bytes.
        /// </summary>
        private long GetMaxLength(long maxSamples)
        {
            long desiredLength = ResDisplayFrame.HeaderLength;
            foreach (ClientChannel Ch in channels.Values)
            {
                // 2 (data + time) * 8 byte (time) * (displaySamples + 3)
                desiredLength += Ch.DataPointSize * 2 * (maxSamples + 3);
            }
            return desiredLength;

        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Registers the display notification only once, and a call while connected does nothing.
        /// The buffer size counts only channels bound at this moment; channels bound later do not
        /// enlarge it.
        /// </summary>
        internal void ConnectGroup(long samples_per_display)
        {
            if (connected)
                return;
            long desiredLength = GetMaxLength(samples_per_display);
            notificationHandle = Parent.AddDisplayNotification(serverHandle, desiredLength);
            connected = true;
        }

        internal void DisconnectGroup()
        {
            // Errors from removing the notification are swallowed, so the group is always marked
            // disconnected afterwards.
            try
            {
                if (!connected)
                    return;
                Parent.DelDisplayNotification(notificationHandle);
            }
            catch (System.Exception)
            {
            }
            connected = false;
        }

        /// <summary>
        /// Aus einem "rohen" ResDisplayFrame reformatiertes FrameDataEventArgs 
        /// erzeugen.
        /// </summary>
        private FrameDataEventArgs makeDataFrame(ResDisplayFrame serverFrame)
        {
            // The buffer holds channel records back to back: a 32-bit server channel handle, a
            // 64-bit data length, then data parsed by that channel's ReadFrame.
            AdsStream dataStream = new AdsStream(serverFrame.DataBuffer);
            AdsBinaryReader dataReader = new AdsBinaryReader(dataStream);
            FrameDataEventArgs dataFrame = new FrameDataEventArgs(clientHandle,
                serverFrame.FrameStartTime, serverFrame.FrameEndTime, channels.Count);
            try
            {
                int idx = 0;
                long length = 0;
                // ueber alle <= channels.Count des group iterieren
                while (length < serverFrame.DataLength)
                {
                    int server0Handle = dataReader.ReadInt32();
                    long nDataLength = dataReader.ReadInt64();

                    // The handle read here must belong to a channel added by BindChannel, since
                    // the table is keyed by ServerHandle for exactly this lookup.
                    ClientChannel Ch = (ClientChannel)channels[server0Handle];

                    // ReadFrameValue: hier werden die tatsaechlichen Werte erzeugt
                    IChannelFrame chFrame = Ch.ReadFrame(dataReader, nDataLength);
                    // Frames are appended in stream order; idx is passed along, but SetFrame only
                    // appends.
                    dataFrame.SetFrame(idx, chFrame);
                    // The loop ends when the reader position reaches DataLength, so each ReadFrame
                    // has to consume exactly its own record for the next header to be read at the
                    // right place.
                    length = dataReader.BaseStream.Position;
                    ++idx;                
                }
            }
            finally
            {
                // Closing in finally releases the reader even when parsing throws; the exception
                // still reaches the caller, so no event is raised for that frame.
                dataReader.Close();
            }
            return dataFrame;

        }


        internal void ReceiveOrderedFrame(ResDisplayFrame serverFrame)
        {

            // Parsed exactly like a display frame, but raised on OrderedDataEvent instead of
            // FrameDataEvent.
            FrameDataEventArgs evArgs = makeDataFrame(serverFrame);

            if (this.OrderedDataEvent != null)
            {
                // fire an OrderedDataEvent coming from TcAdsScopeClient
                this.OrderedDataEvent(this, evArgs);
            }
        }


        /// <summary>
        /// Reports a failed order to OrderedDataEvent subscribers with event args that hold only
        /// the group handle and the error code.
        /// </summary>
        internal void ReceiveOrderedFrame(Exception err)
        {

            // by default general error
            ScopeServerErrorCode de = ScopeServerErrorCode.GeneralError;

            // ADS error codes are cast directly to ScopeServerErrorCode; any other exception type
            // is reported as GeneralError.
            if (err is AdsErrorException)
                de = (ScopeServerErrorCode)((AdsErrorException)err).ErrorCode;

            FrameDataEventArgs evArgs = new FrameDataEventArgs(clientHandle, de);

            if (this.OrderedDataEvent != null)
            {
                // fire an OrderedDataEvent coming from TcAdsScopeClient
                this.OrderedDataEvent(this, evArgs);
            }
        }


        internal void ReceiveDisplayFrame(ResDisplayFrame serverFrame)
        {
            FrameDataEventArgs evArgs = makeDataFrame(serverFrame);

            if (FrameDataEvent != null)
                FrameDataEvent(this, evArgs);
        }


        /// <summary>
        /// Reports a window that ends at the server's end time and reaches back one data frame.
        /// Example: EndTime 50,000,000 with clientDataFrameTime 10,000,000 gives a frame from
        /// 40,000,000 to 50,000,000.
        /// </summary>
        internal void ReceiveDisplayInfoFrame(ServerStatusTimes serverStatusTimes)
        {
            if (FrameInfoEvent != null)
                FrameInfoEvent(this, new FrameInfoEventArgs(clientHandle,
                    serverStatusTimes.EndTime - clientDataFrameTime,
                    serverStatusTimes.EndTime));

        }


        /// <summary>
        /// Removes only the display notification. The channels stay in the table and stay bound at
        /// the parent.
        /// </summary>
        internal void ReleaseBindings()
        {

            DisconnectGroup();

        }

        /// <summary>
        /// The channel must already be known to the parent, and no channel with its server handle
        /// may be in this group yet.
        /// </summary>
        internal void BindChannel(ClientChannel channel)
        {
            if (channel == null)
                throw new ScopeClientException(ScopeClientErrorCode.ArgumentNull, typeof(ClientChannel));
            if (!parent.Channels.Contains(channel))
                throw new ScopeClientException
                    (ScopeClientErrorCode.ChannelNotConnected, channel);
            if (channels[channel.ServerHandle] != null)
                throw new ScopeClientException
                    (ScopeClientErrorCode.ChannelStillConnected, channel);

            bool isLive = live;
            if (live)
                StopDisplay();

            Parent.BindChannelToReceiveGroup(this, channel);
            this.channels.Add(channel.ServerHandle, channel);

            // Example: binding channels with target sample times 10000 and then 5000 leaves a
            // maximum of 10000 and a minimum of 5000.
            if (channel.RecordTimes.TargetSampleTime > MaxRecordSampleTime)
                this.maxRecordSampleTime = channel.RecordTimes.TargetSampleTime;

            if (minRecordSampleTime == 0 || channel.RecordTimes.TargetSampleTime < minRecordSampleTime)
                this.minRecordSampleTime = channel.RecordTimes.TargetSampleTime;

            if (isLive)
                StartDisplay(EndTime, clientDataFrameTime,
                             clientInfoFrameTime, clientSampleTime);
        }

        /// <summary>
        /// Returns the number of channels left in the group. Unlike BindChannel, it does not check
        /// that the channel is in this group's table before releasing it at the parent.
        /// </summary>
        internal int UnbindChannel(ClientChannel channel, bool AutoReconnect)
        {
            if (channel == null)
                throw new ScopeClientException(ScopeClientErrorCode.ArgumentNull, typeof(ClientChannel));
            if (!Parent.Channels.Contains(channel))
                throw new ScopeClientException(ScopeClientErrorCode.ChannelNotConnected, channel);

            bool isLive = live;
            if (live)
                StopDisplay();

            Parent.ReleaseChannelFromReceiveGroup(this, channel);
            // The lock covers only the removal from the table.
            lock (this)
            {
                channels.Remove(channel.ServerHandle);
            }

            // update the maxRecordSampleTimes if this channel 
            // currently determines the SampleTime
            if (channel.RecordTimes.TargetSampleTime >= this.MaxRecordSampleTime)
            {
                // The sample times are rebuilt from the remaining channels only when the removed
                // channel held the maximum. With no channels left both stay 0, and
                // MinRecordSampleTime then no longer limits the frame width.
                this.maxRecordSampleTime = 0;
                this.minRecordSampleTime = 0;
                foreach (ClientChannel chan in this.channels.Values)
                {
                    if (chan.RecordTimes.TargetSampleTime > this.MaxRecordSampleTime)
                        this.maxRecordSampleTime = chan.RecordTimes.TargetSampleTime;

                    if (this.minRecordSampleTime == 0 || chan.RecordTimes.TargetSampleTime < this.minRecordSampleTime)
                        this.minRecordSampleTime = chan.RecordTimes.TargetSampleTime;
                }
            }
            //recalculate display samples
            if (isLive)
                StartDisplay(EndTime, clientDataFrameTime,
                    clientInfoFrameTime, clientSampleTime);

            return channels.Count;
        }

        /// <summary>
        /// Requests recorded data from start to end; the result arrives later through
        /// ReceiveOrderedFrame. It is allowed in RECORD and in any state whose value is not below
        /// it, while StartDisplay needs exactly RECORD.
        /// </summary>
        public void OrderData(long start, long end, long dataFrameTime, long infoFrameTime,
            long sampleTime)
        {

            if (parent.State < ScopeClientStates.RECORD)
                throw new ScopeClientException(ScopeClientErrorCode.ClientStateInvalid, parent.State);

            bool isLive = live;

            if (live)
                StopDisplay();

            // These checks match StartDisplay's: start inside the record range, frame time between
            // MinRecordSampleTime and RecordLength, sample time no larger than the frame time, and
            // samples per frame at most maxResolution.
            if (start < StartTime || start > EndTime)
                throw new ScopeClientException(ScopeClientErrorCode.TimeValueOutOffRange,
                    String.Format("StartTime ({0}) > position ({1}) > endTime ({2})", StartTime, start, EndTime));

            if (dataFrameTime < MinRecordSampleTime)
                throw new ScopeClientException(ScopeClientErrorCode.TimeValueOutOffRange,
                    String.Format("FrameWidth ({0}) > MinRecordSampleTime ({1})", dataFrameTime, MinRecordSampleTime));

            if (dataFrameTime > parent.RecordLength)
                throw new ScopeClientException(ScopeClientErrorCode.TimeValueOutOffRange,
                    String.Format("FrameWidth ({0}) > recordLength ({1})", dataFrameTime, parent.RecordLength));

            if (sampleTime > dataFrameTime)
                throw new ScopeClientException(ScopeClientErrorCode.TimeValueOutOffRange,
                    String.Format("SampleTime ({0}) > FrameWidth ({1})", sampleTime, dataFrameTime));

            if (dataFrameTime / sampleTime > this.maxResolution)
                throw new ScopeClientException(ScopeClientErrorCode.SamplesPerFrameOutOfRange,
                    dataFrameTime / sampleTime);


            clientDataFrameTime = dataFrameTime;
            clientInfoFrameTime = infoFrameTime;
            clientSampleTime = sampleTime;
            // Example: dataFrameTime 10,000,000 with sampleTime 100,000 gives 2 * (100 + 3) = 206
            // samples per frame.
            clientSamplesPerFrame = 2 * (dataFrameTime / sampleTime + 3);

            // Example: end - start of 1,000,000 with sampleTime 10,000 gives maxSamples = 4 * (100
            // + 3) = 412. A channel with DataPointSize 8 then adds 4 + 3296 = 3300 bytes to the
            // header length.
            long desiredLength = ResDisplayFrame.HeaderLength;
            long maxSamples = 4 * ((end - start)
                / sampleTime + 3);
            foreach (ClientChannel Ch in channels.Values)
            {
                desiredLength += 4;
                desiredLength += maxSamples * Ch.DataPointSize;
            }

            // serverHandle is sent twice, once inside the frame times and once as the target group
            // of the request.
            ReqDisplayFrame reqFrame = new ReqDisplayFrame
                (start, end, new SendFrameTimes(serverHandle, clientSampleTime,
                clientSamplesPerFrame, clientDataFrameTime, infoFrameTime),
                desiredLength, serverHandle);

            parent.OrderData(reqFrame);
            if (isLive)
                StartDisplay(EndTime, clientDataFrameTime,
                             clientInfoFrameTime, clientSampleTime);
        }


        /// <summary>
        /// Requires the parent to be exactly in RECORD. All checks run before a running display is
        /// stopped, so a rejected call leaves the current display as it was.
        /// </summary>
        public void StartDisplay(long start, long dataFrameTime, long infoFrameTime, long sampleTime)
        {
            if (parent.State != ScopeClientStates.RECORD)
                throw new ScopeClientException(ScopeClientErrorCode.ClientStateInvalid, parent.State);

            if (start < StartTime || start > EndTime)
                throw new ScopeClientException(ScopeClientErrorCode.TimeValueOutOffRange,
                    String.Format("StartTime ({0}) > position ({1}) > endTime ({2})", StartTime, start, EndTime));

            if (dataFrameTime < MinRecordSampleTime)
                throw new ScopeClientException(ScopeClientErrorCode.TimeValueOutOffRange,
                    String.Format("FrameWidth ({0}) > MinRecordSampleTime ({1})", dataFrameTime, MinRecordSampleTime));

            if (dataFrameTime > parent.RecordLength)
                throw new ScopeClientException(ScopeClientErrorCode.TimeValueOutOffRange,
                    String.Format("FrameWidth ({0}) > recordLength ({1})", dataFrameTime, parent.RecordLength));

            if (sampleTime > dataFrameTime)
                throw new ScopeClientException(ScopeClientErrorCode.TimeValueOutOffRange,
                    String.Format("SampleTime ({0}) > FrameWidth ({1})", sampleTime, dataFrameTime));

            if (dataFrameTime / sampleTime > this.maxResolution)
                throw new ScopeClientException(ScopeClientErrorCode.SamplesPerFrameOutOfRange,
                    dataFrameTime / sampleTime);

            // A running display is stopped before the new times are stored and sent.
            if (live == true)
                StopDisplay();


            clientDataFrameTime = dataFrameTime;
            clientInfoFrameTime = infoFrameTime;
            clientSampleTime = sampleTime;
            // Same formula as in OrderData: twice the samples per frame plus three.
            clientSamplesPerFrame = 2 * (dataFrameTime / sampleTime + 3);

            DisplayModeDescription displayMode = new DisplayModeDescription(
                start, new SendFrameTimes(serverHandle, clientSampleTime,
                clientSamplesPerFrame, clientDataFrameTime, clientInfoFrameTime));

            parent.StartDisplay(displayMode);
            // live is set only after the parent accepted the request, so if parent.StartDisplay
            // throws, live stays false.
            live = true;
        }

        /// <summary>
        /// Throws below RECORD and does nothing when no display is running.
        /// </summary>
        public void StopDisplay()
        {
            if (parent.State < ScopeClientStates.RECORD)
                throw new ScopeClientException(ScopeClientErrorCode.ClientStateInvalid, parent.State);

            if (live == false)
                return;

            // ignore if connection fails
            if (parent.State == ScopeClientStates.RECORD)
            {
                try
                {
                    // The stop request is only the server group handle, as four bytes in the
                    // machine's byte order from BitConverter.
                    byte[] StoppedFrame = System.BitConverter.GetBytes(serverHandle);
                    Parent.StopDisplay(StoppedFrame);
                }
                catch (System.Exception)
                {
                }
            }
            // Cleared even when the request failed or was never sent because the state is past
            // RECORD.
            live = false;
        }
        #endregion
    }
    #endregion
}
