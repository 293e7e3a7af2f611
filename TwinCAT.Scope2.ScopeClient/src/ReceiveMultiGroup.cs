/*
 * Merges several per-target receive groups into one display group whose events cover every bound
 * channel. BindChannel finds or creates one ReceiveSingleGroup for each pair of target net id and
 * local-server flag, and subscribes to its info, data and ordered-data events. Each handler files
 * partial events under a frame number computed from the current data frame time. Once one event
 * has arrived from each receive group, it merges them and raises its own event. StartDisplay,
 * StopDisplay and OrderData pass the call on to every receive group, and OrderData blocks until
 * the ordered-data handler signals orderDataArrived.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using TwinCAT.Ads;
using TwinCAT.Scope2.Communications;


namespace TwinCAT.Scope2.ScopeClient
{
    /// <summary>
    /// This class provides a high level interface for a group of Channels on the client. 
    /// All time values are specified in tics (1 tic = 0.1 us).
    /// </summary>
    internal class ReceiveMultiGroup
    {
        /// <summary>
        /// 100ms
        /// </summary>
        private const long FrameWidthMinimum = 1000000L;
        /// <summary>
        /// Supplies the client state, the record start, end and length, the list of bindable
        /// channels, and the single clients that own the receive groups.
        /// </summary>
        private TcAdsMultiScopeClient parent;
        /// <summary>
        /// Shared by all instances; each constructor pre-increments it, so the first group gets
        /// handle 1 and each later one the next value.
        /// </summary>
        private static int clientHandleCounter;

        /// <summary>
        /// Holds the bound channels; its count sizes each merged frame and is what UnbindChannel
        /// returns.
        /// </summary>
        private List<ClientChannel> channels;
        /// <summary>
        /// Holds one receive group per distinct target and local-server pair; its count is how many
        /// partial events a frame needs before it counts as complete.
        /// </summary>
        private List<ReceiveSingleGroup> receiveGroups;
        /// <summary>
        /// Upper bound on dataFrameTime / sampleTime, checked by StartDisplay and OrderData.
        /// </summary>
        private int maxResolution;

        /// <summary>
        /// Each of these tables maps a long frame number to the list of partial event args
        /// collected so far for that frame.
        /// </summary>
        private Hashtable frameInfoBuffers;
        private Hashtable frameDataBuffers;
        private Hashtable orderDataBuffers;

        private EventHandler<FrameDataEventArgs> FrameDataListeners;
        private EventHandler<FrameDataEventArgs> OrderedDataListeners;
        private EventHandler<FrameInfoEventArgs> FrameInfoListeners;

        /// <summary>
        /// Reset by OrderData before it orders data, and set by the ordered-data handler on an
        /// error or on each completed frame.
        /// </summary>
        private AutoResetEvent orderDataArrived;
        /// <summary>
        /// Passed on to each receive group's UnbindChannel; ReleaseAllBindings clears it before
        /// unbinding everything.
        /// </summary>
        internal bool AutoReconnect = true;

        /// <summary>
        /// Base wait in milliseconds for ordered data; OrderData adds 25 ms per bound channel.
        /// </summary>
        private int orderDataTimeout = 3000;


        private int clientHandle;
        private uint notificationHandle;
        /// <summary>
        /// Current frame timings, in tics. clientDataFrameTime divides every frame-number
        /// calculation, so a zero value makes the handlers throw DivideByZeroException.
        /// </summary>
        private long clientDataFrameTime;
        private long clientInfoFrameTime;
        private long clientSampleTime;
        private long clientSamplesPerFrame;

        private bool connected;
        private bool live;

        /// <summary>
        /// Largest and smallest TargetSampleTime among the bound channels; 0 means no channel has
        /// set them yet.
        /// </summary>
        private long maxRecordSampleTime;
        private long minRecordSampleTime;
        /// <summary>
        /// Last error code seen by the ordered-data handler; OrderData reads it after the wait
        /// ends.
        /// </summary>
        private ScopeServerErrorCode OrderedDataErrorCode;

        internal ReceiveMultiGroup(TcAdsMultiScopeClient parent,
            long clientDataFrameTime,
            long clientInfoFrameTime,
            long clientSampleTime,
            long clientSamplesPerFrame,
            int maxResolution)
        {
            receiveGroups = new List<ReceiveSingleGroup>();
            channels = new List<ClientChannel>();

            this.parent = parent;
            // The pre-increment means no two groups created here share a handle while the counter
            // does not wrap.
            this.clientHandle = ReceiveMultiGroup.clientHandleCounter = ++clientHandleCounter;
            this.clientDataFrameTime = clientDataFrameTime;
            this.clientInfoFrameTime = clientInfoFrameTime;
            this.clientSampleTime = clientSampleTime;
            this.clientSamplesPerFrame = clientSamplesPerFrame;
            this.maxResolution = maxResolution;

            frameDataBuffers = new Hashtable();
            frameInfoBuffers = new Hashtable();
            orderDataBuffers = new Hashtable();
            
            // Starts unsignaled, so a wait in OrderData blocks until the handler calls Set.
            orderDataArrived = new AutoResetEvent(false);
        }

        /// <summary>
        /// Called every 'displayRefreshTime'. Contains the FrameData
        /// for the period from StartTime + FrameNo(DisplayRefreshTime) to StartTime + FrameNo(DisplayRefreshTime + 1).
        /// </summary>
        public event EventHandler<FrameDataEventArgs> FrameDataEvent
        {
            add { FrameDataListeners += value; }
            remove { FrameDataListeners -= value; }
        }
        /// <summary>
        /// Called once for every frame of ordered data received from all groups.
        /// </summary>
        public event EventHandler<FrameDataEventArgs> OrderedDataEvent
        {
            add { OrderedDataListeners += value; }
            remove { OrderedDataListeners -= value; }
        }
        /// <summary>
        /// Called once for every new frame. Contains all available infos for the displayed series.
        /// </summary>
        public event EventHandler<FrameInfoEventArgs> FrameInfoEvent
        {
            add { FrameInfoListeners += value; }
            remove { FrameInfoListeners -= value; }
        }

        #region Properties

        /// <summary>
        /// Gets the parent client.
        /// </summary>
        /// <value>The parent client.</value>
        internal TcAdsMultiScopeClient Parent
        {
            get { return parent; }
        }

        /// <summary>
        /// Gets the handle.
        /// </summary>
        /// <value>The handle.</value>
        public int Handle
        {
            get { return clientHandle; }
        }

        /// <summary>
        /// Gets or sets the connection handle.
        /// </summary>
        /// <value>The connection handle.</value>
        internal uint DisplayNotificationHandle
        {
            get { return notificationHandle; }
            set { notificationHandle = value; }
        }

        /// <summary>
        /// Gets the data frame time.
        /// </summary>
        /// <value>The data frame time.</value>
        public long ClientDataFrameTime
        {
            get { return clientDataFrameTime; }
        }

        /// <summary>
        /// Gets the info frame time.
        /// </summary>
        /// <value>The info frame time.</value>
        public long ClientInfoFrameTime
        {
            get { return clientInfoFrameTime; }
        }

        /// <summary>
        /// Gets the sample time.
        /// </summary>
        /// <value>The sample time.</value>
        public long ClientSampleTime
        {
            get { return clientSampleTime; }
        }

        /// <summary>
        /// Gets the samples per frame.
        /// </summary>
        /// <value>The samples per frame.</value>
        public long ClientSamplesPerFrame
        {
            get { return clientSamplesPerFrame; }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="ReceiveMultiGroup"/> is connected.
        /// </summary>
        /// <value><c>true</c> if connected; otherwise, <c>false</c>.</value>
        internal bool Connected
        {
            get { return connected; }
        }
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ReceiveMultiGroup"/> is live.
        /// </summary>
        /// <value><c>true</c> if live; otherwise, <c>false</c>.</value>
        public bool Live
        {
            get { return live; }
            set { live = value; }
        }

        /// <summary>
        /// Gets the start time.
        /// </summary>
        /// <value>The start time.</value>
        public long StartTime
        {
            // Used as the origin for frame numbers: frameNo = (FrameStartTime - StartTime) /
            // clientDataFrameTime.
            get { return parent.RecordStartTime; }
        }

        /// <summary>
        /// Gets the end time.
        /// </summary>
        /// <value>The end time.</value>
        public long EndTime
        {
            get { return parent.EndTime; }
        }

        internal long MaxRecordSampleTime
        {
            get { return maxRecordSampleTime; }
        }

        internal long MinRecordSampleTime
        {
            get { return minRecordSampleTime; }
        }

        #endregion Properties

        #region Group imlementation    

        /// <summary>
        /// Creates a receive group on the single client that matches the net id and local-server
        /// flag, using the current client timings. It then finds the new group by the returned
        /// handle. If no single client matches, sc is null and the AddGroup call throws.
        /// </summary>
        ReceiveSingleGroup AddReceiveGroup(AmsNetId amsNetId, bool useLocalServer)
        {
            TcAdsSingleScopeClient sc = parent.FindSingleClient(delegate(TcAdsSingleScopeClient sc2)
            { return sc2.TargetNetId == amsNetId && sc2.UseLocalServer == useLocalServer; }
            );
  
            int handle = sc.AddGroup(clientDataFrameTime, clientInfoFrameTime, clientSampleTime, clientSamplesPerFrame);
         
            ReceiveSingleGroup rGroup = sc.FindGroup(delegate(ReceiveSingleGroup rg)
            { return (rg.Handle == handle); });
        
            this.receiveGroups.Add(rGroup);
            // Subscribing here routes each partial frame from this receive group into the merging
            // handlers.
            rGroup.FrameDataEvent += receiveGroup_FrameDataEvent;
            rGroup.FrameInfoEvent += receiveGroup_FrameInfoEvent;
            rGroup.OrderedDataEvent +=receiveGroup_OrderedDataEvent;


            return rGroup;
        }

        private void RemoveReciveGroup(ReceiveSingleGroup rGroup)
        {
            // The owning single client drops the group first, then it leaves this list, so merges
            // stop waiting for it.
            rGroup.Parent.RemoveGroup(rGroup);
            this.receiveGroups.Remove(rGroup);
        }

        /// <summary>
        /// Passes the call to each receive group; connected becomes true only if none of them
        /// throws.
        /// </summary>
        internal void ConnectGroup(long samples_per_display)
        {
            foreach (ReceiveSingleGroup rGroup in this.receiveGroups)
            {
                rGroup.ConnectGroup(samples_per_display);
            }
            connected = true;
        }

        internal void DisconnectGroup()
        {
            // Cleared before the groups are disconnected, so the flag reads false even if a
            // group's DisconnectGroup throws.
            this.connected = false;
            foreach (ReceiveSingleGroup rGroup in this.receiveGroups)
            {
                rGroup.DisconnectGroup();
            }
        }

        #endregion group implementation

        #region Communication functions

        /// <summary>
        /// Releases all bindings.
        /// </summary>
        public void ReleaseAllBindings()
        {
            // Each UnbindChannel call removes channels[0] from the list, so the loop ends once the
            // list is empty, or earlier if a call throws.
            AutoReconnect = false;
            while (channels.Count > 0)
            {
                UnbindChannel(channels[0]);
            }
        }

        /// <summary>
        /// Binds a channel of the parent client to this group.
        /// </summary>
        /// <param name="channel">The channel.</param>
        public void BindChannel(ClientChannel channel)
        {
            // A null channel and a channel that does not belong to the parent client both throw
            // ChannelNotFound.
            if (channel == null)
                throw new ScopeClientException(ScopeClientErrorCode.ChannelNotFound, "BindChannel");
            if (!parent.Channels.Contains(channel))
                throw new ScopeClientException(ScopeClientErrorCode.ChannelNotFound, "BindChannel");

            // The display is stopped while the set of groups changes, and restarted afterwards
            // only if it was live.
            bool restart_display = live;
            if (live)
                this.StopDisplay();

            // Channels with the same target and local-server flag share a receive group, which is
            // created when the first such channel is bound.
            ReceiveSingleGroup receiveGroup = receiveGroups.Find(rg => rg.Target == channel.Target && rg.UseLocalServer == channel.UseLocalServer);
            if (receiveGroup == null)
            {
                receiveGroup = AddReceiveGroup(channel.Target, channel.UseLocalServer);
            }
            receiveGroup.BindChannel(channel);
            // Added only after the receive group accepted the channel, so a throwing bind leaves
            // the channel out of the list.
            channels.Add(channel);

            // Keeps a running maximum and minimum, with a minimum of 0 read as unset. Example:
            // binding 10000 into an empty group gives max = min = 10000, and then binding 5000
            // gives max 10000 and min 5000.
            maxRecordSampleTime = (maxRecordSampleTime > channel.RecordTimes.TargetSampleTime) ? maxRecordSampleTime : channel.RecordTimes.TargetSampleTime;
            if (minRecordSampleTime == 0 | minRecordSampleTime > channel.RecordTimes.TargetSampleTime)
                minRecordSampleTime = channel.RecordTimes.TargetSampleTime;

            // The display restarts at EndTime, the latest recorded position, with the current
            // client timings.
            if (restart_display)
                this.StartDisplay(this.EndTime, clientDataFrameTime, clientInfoFrameTime, clientSampleTime);
        }

        /// <summary>
        /// Unbinds a channel from this group.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <returns>The number of channels still bound.</returns>
        public int UnbindChannel(ClientChannel channel)
        {
            // A null channel throws ChannelNotFound, and a channel that is not bound here throws
            // ChannelNotConnected.
            if (channel == null)
                throw new ScopeClientException(ScopeClientErrorCode.ChannelNotFound, "BindChannel");
            if (!channels.Contains(channel))
                throw new ScopeClientException(ScopeClientErrorCode.ChannelNotConnected, "UnbindChannel");

            bool restart_display = live;
            if (live)
                this.StopDisplay();

            // BindChannel created this group for the channel's target and local-server pair.
            ReceiveSingleGroup receiveGroup = receiveGroups.Find
            (
                rg => rg.UseLocalServer == channel.UseLocalServer && rg.Target == channel.Target                            
            );

            // The receive group returns how many channels it still has bound; at zero it is
            // removed so merges no longer wait for its events.
            if (receiveGroup.UnbindChannel(channel, AutoReconnect) == 0)
            {
                RemoveReciveGroup(receiveGroup);
            }
            channels.Remove(channel);

            // A rescan is needed only when the removed channel held an extreme. Example: with
            // channels at 5000, 10000 and 20000, removing 5000 rescans and gives min 10000 and max
            // 20000. Removing the last channel leaves both at 0.
            if (channel.RecordTimes.TargetSampleTime == maxRecordSampleTime || channel.RecordTimes.TargetSampleTime == minRecordSampleTime)
            {
                maxRecordSampleTime = 0;
                minRecordSampleTime = 0;
                foreach (ClientChannel ch in channels)
                {
                    maxRecordSampleTime = (maxRecordSampleTime > ch.RecordTimes.TargetSampleTime) ? maxRecordSampleTime : ch.RecordTimes.TargetSampleTime;
                    if (minRecordSampleTime == 0 | minRecordSampleTime > ch.RecordTimes.TargetSampleTime)
                        minRecordSampleTime = ch.RecordTimes.TargetSampleTime;
                }
            }

            if (restart_display)
                this.StartDisplay(this.EndTime, clientDataFrameTime, clientInfoFrameTime, clientSampleTime);

            return channels.Count;
        }

        /// <summary>
        /// Starts the display of connected sources.
        /// </summary>
        /// <param name="start">The display start time. Must be greater than StartTime and lower than EndTime</param>
        /// <param name="dataFrameTime">The frame width.</param>
        /// <param name="infoFrameTime">The info frame time.</param>
        /// <param name="sampleTime">The sample time. Must be lower than dataFrameTime.</param>
        public void StartDisplay(long start, long dataFrameTime, long infoFrameTime, long sampleTime)
        {
            // Display needs the client to be exactly in RECORD. Start must lie within [StartTime,
            // EndTime], and dataFrameTime must lie between MinRecordSampleTime and RecordLength.
            if (parent.State != ScopeClientStates.RECORD)
                throw new ScopeClientException(ScopeClientErrorCode.ClientStateInvalid, parent.State);
            if (start < this.StartTime || start > this.EndTime)
                throw new ScopeClientException(ScopeClientErrorCode.TimeValueOutOffRange,
                    String.Format("StartTime ({0}) > position ({1}) > endTime ({2})", StartTime, start, EndTime));
            if (dataFrameTime < MinRecordSampleTime)
                throw new ScopeClientException(ScopeClientErrorCode.TimeValueOutOffRange, String.Format("FrameWidth ({0}) > MinRecordSampleTime ({1})", dataFrameTime, MinRecordSampleTime));
            if (dataFrameTime > parent.RecordLength)
                throw new ScopeClientException(ScopeClientErrorCode.TimeValueOutOffRange, String.Format("FrameWidth ({0}) > recordLength ({1})", dataFrameTime, parent.RecordLength));
            // A sampleTime of 0 passes this check, but the next division then throws
            // DivideByZeroException.
            if (sampleTime > dataFrameTime)
                throw new ScopeClientException(ScopeClientErrorCode.TimeValueOutOffRange, String.Format("SampleTime ({0}) > FrameWidth ({1})", sampleTime, dataFrameTime));
            // Example: a dataFrameTime of 1000000 (100 ms) with a sampleTime of 1000 gives 1000
            // samples per frame, which must not exceed maxResolution.
            if (dataFrameTime / sampleTime > maxResolution)
                throw new ScopeClientException(ScopeClientErrorCode.SamplesPerFrameOutOfRange, (dataFrameTime / sampleTime));

            if (live)
                this.StopDisplay();

            // A group that throws, or that is not Live after starting, stops every group and
            // rethrows. The display is therefore either running on all groups or stopped.
            foreach (ReceiveSingleGroup receiveGroup in receiveGroups)
            {
                try {
                    receiveGroup.StartDisplay(start, dataFrameTime, infoFrameTime, sampleTime);

                    if (!receiveGroup.Live)
                        throw new ScopeClientException(ScopeClientErrorCode.GroupDisplayStopt, receiveGroup.Handle);
                }
                catch (Exception) {
                    this.StopDisplay();
                    throw;
                } 
            }

            // The timings are stored only after every group has started. The stored samples per
            // frame is 2 * (ratio + 3), so a ratio of 1000 gives 2006.
            clientDataFrameTime = dataFrameTime;
            clientInfoFrameTime = infoFrameTime;
            clientSampleTime = sampleTime;
            clientSamplesPerFrame = 2 * (dataFrameTime / sampleTime + 3);

            // The buffers are cleared because their entries were keyed by frame numbers computed
            // with the previous frame time.
            live = true;

            orderDataBuffers.Clear();
            frameDataBuffers.Clear();
            frameInfoBuffers.Clear();
        }

        public void StopDisplay()
        {
            // In the INVALID state only the flag is cleared and the groups are not touched; a
            // state below RECORD throws, which relies on the enum's ordering.
            if (parent.State == ScopeClientStates.INVALID)
            {
                live = false;
                return;
            }
            if (parent.State < ScopeClientStates.RECORD)
                throw new ScopeClientException(ScopeClientErrorCode.ClientStateInvalid, parent.State);

            // Errors from each group are swallowed, so every group gets a stop call and live
            // always ends false.
            foreach (ReceiveSingleGroup receiveGroup in receiveGroups)
            {
                try	{ receiveGroup.StopDisplay(); }
                catch { }
            }
            live = false;
        }

        #endregion client communication functions

        #region System functions

        /// <summary>
        /// Orders the recorded data for the specified range and waits for it to arrive.
        /// </summary>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        /// <param name="dataFrameTime">The frame width.</param>
        /// <param name="infoFrameTime">The info frame time.</param>
        /// <param name="sampleTime">The sample time.</param>
        public void OrderData(long start, long end, long dataFrameTime, long infoFrameTime, long sampleTime)
        {
            // Ordering accepts any state from RECORD upward, unlike StartDisplay, which needs
            // exactly RECORD.
            if (parent.State < ScopeClientStates.RECORD)
                throw new ScopeClientException(ScopeClientErrorCode.ClientStateInvalid, parent.State);          

            // The display is stopped before validation, so an argument that fails a check leaves
            // it stopped.
            bool was_live = live;
            if (live)
                this.StopDisplay();

            if (start < this.StartTime || start > this.EndTime)
                throw new ScopeClientException(ScopeClientErrorCode.TimeValueOutOffRange, String.Format("StartTime ({0}) > position ({1}) > endTime ({2})", StartTime, start, EndTime));
            if (dataFrameTime < MinRecordSampleTime)
                throw new ScopeClientException(ScopeClientErrorCode.TimeValueOutOffRange, String.Format("FrameWidth ({0}) > MaxRecordSampleTime ({1})", dataFrameTime, MaxRecordSampleTime));

            if (dataFrameTime > parent.RecordLength)
                throw new ScopeClientException(ScopeClientErrorCode.TimeValueOutOffRange, String.Format("FrameWidth ({0}) > recordLength ({1})", dataFrameTime, parent.RecordLength));

            if (sampleTime > dataFrameTime)
                throw new ScopeClientException(ScopeClientErrorCode.TimeValueOutOffRange, String.Format("SampleTime ({0}) > FrameWidth ({1})", sampleTime, dataFrameTime));

            if (dataFrameTime / sampleTime > maxResolution)
                throw new ScopeClientException(ScopeClientErrorCode.SamplesPerFrameOutOfRange, dataFrameTime / sampleTime);

            // Stored before ordering, so the handlers compute frame numbers for the ordered data
            // with the new frame time.
            clientDataFrameTime = dataFrameTime;
            clientInfoFrameTime = infoFrameTime;
            clientSampleTime = sampleTime;
            clientSamplesPerFrame = 2 * (dataFrameTime / sampleTime + 3);

            // Clears any signal left over from an earlier order, so the wait below only sees this
            // order's events.
            orderDataArrived.Reset();

            // Orders data from each group and sums their channel bindings. Example: 4 channels
            // give a timeout of 3000 + 4 * 25 = 3100 ms.
            int overallChannels = 0;
            foreach (ReceiveSingleGroup rGroup in receiveGroups)
            {
                rGroup.OrderData(start, end, dataFrameTime, infoFrameTime, sampleTime);
                overallChannels += rGroup.ChannelBindings;
            }

            //Calc timout from orderTimeout and number of channels
            int timeout = orderDataTimeout + overallChannels * 25;
            // Returns at the first Set, which comes from either an error or the first fully merged
            // frame. If no Set arrives within the timeout, it throws TimeoutOnReceive.
            if (!orderDataArrived.WaitOne(timeout, true))
            {
                    throw new ScopeClientException(ScopeClientErrorCode.TimeoutOnReceive, "Group " + clientHandle.ToString());
            }
            // A non-success code stored by the handler turns into OrderedDataError.
            if (OrderedDataErrorCode != ScopeServerErrorCode.Succes)
            {
                    throw new ScopeClientException(ScopeClientErrorCode.OrderedDataError, this);
            }
            // A display that was live before the order restarts at EndTime with the timings just
            // stored.
            if (was_live)
                this.StartDisplay(this.EndTime, clientDataFrameTime, clientInfoFrameTime, clientSampleTime);
        }

        #endregion system functions

        #region Event Handlers

        /// <summary>
        /// Without listeners, info events are dropped and not buffered. Example: with StartTime 0
        /// and a frame time of 1000000, an event starting at 2500000 lands in frame 2. When every
        /// receive group has reported that frame, one combined event is raised with the last
        /// event's start and end times, and the entry is deleted.
        /// </summary>
        void receiveGroup_FrameInfoEvent(object sender, FrameInfoEventArgs e)
        {
            lock (this)
            {
                if (FrameInfoListeners == null) return;

                long frameNo = (e.FrameStartTime - this.StartTime) / clientDataFrameTime;
                List<FrameInfoEventArgs> infoGroup = (List<FrameInfoEventArgs>)frameInfoBuffers[frameNo];

                if (infoGroup == null)
                {
                    infoGroup = new List<FrameInfoEventArgs>();
                    frameInfoBuffers.Add(frameNo, infoGroup);
                }

                infoGroup.Add(e);

                if (infoGroup.Count == receiveGroups.Count)
                {
                    FrameInfoListeners(this, new FrameInfoEventArgs(clientHandle, e.FrameStartTime, e.FrameEndTime));
                    frameInfoBuffers.Remove(frameNo);
                }

            }
        }

        /// <summary>
        /// Data events are buffered even when no one listens. When a frame is complete, the channel
        /// frames are copied into one args object sized to channels.Count, in the order the groups'
        /// events arrived. Example: if group A (2 channels) arrives before group B (1 channel), A
        /// fills indices 0 and 1 and B fills index 2.
        /// </summary>
        void receiveGroup_FrameDataEvent(object sender, FrameDataEventArgs e)
        {
            lock (this)
            {
                long frameNo = (e.FrameStartTime - this.StartTime) / clientDataFrameTime;
                List<FrameDataEventArgs> dataGroup = (List<FrameDataEventArgs>)frameDataBuffers[frameNo];

                if (dataGroup == null)
                {
                    dataGroup = new List<FrameDataEventArgs>();
                    frameDataBuffers.Add(frameNo, dataGroup);
                }

                dataGroup.Add(e);

                if (dataGroup.Count == receiveGroups.Count)
                {
                    FrameDataEventArgs gGroup = new FrameDataEventArgs(clientHandle, e.FrameStartTime, e.FrameEndTime, channels.Count);

                    int index = 0;
                    foreach (FrameDataEventArgs rGroupFrame in dataGroup)
                    {
                        for (int i = 0; i < rGroupFrame.ChannelFrames.Count; i++)
                        {
                            gGroup.SetFrame(index, rGroupFrame.ChannelFrames[i]);
                            index++;
                        }
                    }

                    // Copying the delegate to a local before the null check means the invoked list
                    // is the one that was checked.
                    EventHandler<FrameDataEventArgs> handler;
                    handler = FrameDataListeners;
                    if (handler != null)
                    {
                        handler(this, gGroup);
                    }
                    // Removing the entry keeps the table holding only incomplete frames.
                    frameDataBuffers.Remove(frameNo);
                }

            }
        }

        /// <summary>
        /// Each event overwrites the stored error code. On failure it signals OrderData right away
        /// without buffering, so the waiting call wakes and throws.
        /// </summary>
        void receiveGroup_OrderedDataEvent(object sender, FrameDataEventArgs e)
        {
            lock (this)
            {
                this.OrderedDataErrorCode = e.ErrorCode;
                if (OrderedDataErrorCode != ScopeServerErrorCode.Succes)
                {
                    orderDataArrived.Set();
                    return;
                }

                // Merging works like the live data handler but uses its own buffer table, so
                // ordered frames never mix with live frames that share a frame number.
                long frameNo = (e.FrameStartTime - this.StartTime) / clientDataFrameTime;
                List<FrameDataEventArgs> dataGroup = (List<FrameDataEventArgs>)orderDataBuffers[frameNo];

                if (dataGroup == null)
                {
                    dataGroup = new List<FrameDataEventArgs>();
                    orderDataBuffers.Add(frameNo, dataGroup);
                }

                dataGroup.Add(e);

                if (dataGroup.Count == receiveGroups.Count)
                {
                    FrameDataEventArgs gGroup = new FrameDataEventArgs(clientHandle, e.FrameStartTime,
                        e.FrameEndTime, channels.Count);

                    int index = 0;
                    foreach (FrameDataEventArgs rGroupFrame in dataGroup)
                    {
                        for (int i = 0; i < rGroupFrame.ChannelFrames.Count; i++)
                        {
                            gGroup.SetFrame(index, rGroupFrame.ChannelFrames[i]);
                            index++;
                        }
                    }
             
                    EventHandler<FrameDataEventArgs> handler = OrderedDataListeners;
                    if (handler != null)
                    {
                        handler(this, gGroup);
                    }
                    orderDataBuffers.Remove(frameNo);
                    // Set runs once for each completed frame; since the event auto-resets, the
                    // first Set releases OrderData.
                    orderDataArrived.Set();
                }
            }
        }
        #endregion event handlers
    }
}
