/*
 * Coordinates one scope recording across several target machines by fanning each command out to
 * one TcAdsSingleScopeClient per target and combining their replies into a single state and set of
 * times. Callers move it through CONFIG, CONNECTED, RUNNING or REPLY, and RECORD using AddTarget,
 * ConnectServer, AddChannel, SetRecordMode, StartRecord and StopRecord; any failure on one target
 * disconnects every target. The per-target clients report back through StateChanged and
 * StatusTimesChanged, which the aggregate merges: its state changes only once no target remains in
 * the old state, and its times are the latest run and record starts and the earliest end.
 * ClientChannel holds one recorded variable's identity and derives how many samples the target
 * batches per notification.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using System.Diagnostics;

using TwinCAT.Ads;
using TwinCAT.Scope2.Communications;
using TwinCAT.Scope2.ScopeClient;
using TwinCAT.Scope2.ClientErrorDispatcher;
using System.Threading;
using System.IO;
using System.ComponentModel;

namespace TwinCAT.Scope2.ScopeClient
{
    /// <summary>
    /// Holds one single client per distinct pair of target NetId and local-server flag, plus the
    /// channels and receive groups built on top of them.
    /// </summary>
    internal class TcAdsMultiScopeClient
    {
        #region construction, initilation and destruction
        /// <summary>
        /// Creates a new TcAdsMultiScopeClient with the maximum resolution speecified.
        /// </summary>
        /// <param name="maxResolution">Maximum resolution for averaging mode.</param>
        public TcAdsMultiScopeClient(int maxResolution)
        {
            channels = new List<ClientChannel>();
            receiveGroups = new List<ReceiveMultiGroup>();
            singleClients = new List<TcAdsSingleScopeClient>();
            // Every instance starts in CONFIG, the only state in which AddTarget and ConnectServer
            // are accepted; the resolution argument replaces the field's default of 5000.
            state = ScopeClientStates.CONFIG;
            this.maxResolution = maxResolution;
        }
        private bool disposed;
        public bool Disposed { get { return disposed; } }
        /// <summary>
        /// Disposes every single client; disposed is set in the finally block, so even when one
        /// client's Dispose throws, a second call returns at once and the remaining clients are not
        /// retried.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
                return;
            try
            {
                foreach (TcAdsSingleScopeClient sc in singleClients)
                    sc.Dispose();
            }
            finally
            {
                disposed = true;
            }
        }		
		#endregion
	
		#region events
        #region StatusTimesChanged
		/// <summary>
		/// Raised with the merged times (latest run start, latest record start, earliest end)
		/// whenever SetRecordMode or a per-target time report changes them.
		/// </summary>
		public event EventHandler<StatusTimesEventArgs> StatusTimesChanged;
		#endregion
	
        #region StateChanged
		/// <summary>
		/// Raised by the State setter and by ChangeState; the releaser argument is only passed when
		/// the change came from a per-target event.
		/// </summary>
		public event EventHandler<StateEventArgs> StateChanged;
		#endregion
		#endregion

        #region some readonly size properties
        /// <summary>
        /// AsReadOnly wraps the live list, so the view reflects later AddChannel and
        /// DisconnectServer changes without allowing callers to modify it.
        /// </summary>
        internal ReadOnlyCollection<ClientChannel> Channels { get { return channels.AsReadOnly(); } }
        public long RunStartTime { get { return runStartTime; } }
        public long RecordStartTime { get { return recordStartTime; } }
        public long EndTime { get { return endTime; } }
        public int MaxResolution 
        { 
            get { return maxResolution; }
            // Existing single clients receive the new value at once and AddTarget copies it to
            // later ones; groups already created by AddGroup keep the value they were built with.
            set
            {
                foreach (TcAdsSingleScopeClient sc in singleClients)
                    sc.MaxResolution = value;
                this.maxResolution = value;
            }
        }
        /// <summary>
        /// Maximum allowed spread, in 100 ns ticks, between the targets' run start times;
        /// SetRecordMode disconnects and throws when the spread exceeds it.
        /// </summary>
        public long MaxStartRunTimeDif
        {
            get { return maxStartRunTimeDif; }
            set { maxStartRunTimeDif = value; }
        }
        #endregion

        #region internal iterators
        internal IEnumerator<ReceiveMultiGroup> Groups
	    {
		    // Lazy iterator over the live list; adding or removing a group while a caller is still
		    // enumerating makes the List enumerator throw InvalidOperationException.
		    get { foreach (ReceiveMultiGroup rg in this.receiveGroups) yield return rg; }
	    }
        #endregion

        #region state control
        public ScopeClientStates State 
        {
            get
            {
                return state;
            }
            // Assigning the current value raises no event; a real change raises StateChanged with
            // no releaser.
            set 
            {
                if (state != value) 
                {
                    ScopeClientStates oldState = state;
                    state = value;
                    if (StateChanged != null) StateChanged(this, new StateEventArgs(oldState, state));
                }
                state = value; 
            }
        }
        public RunMode RunMode { get { return this.runMode; } }
        public StopMode StopMode { get { return this.stopMode; } }
        public long RecordLength { get {return this.recordLength; }}
        public string Workfolder { get { return workfolder; } }
        public bool StoreOnDisk { get { return storeOnDisk; } }
        #endregion
		
		#region private functions
        /// <summary>
        /// Shows the full exception text in a modal message box on the calling thread; StartSubSave
        /// is the only shown caller.
        /// </summary>
        private void Errorhandler(Exception err)
		{
            MessageBox.Show(err.ToString());
        }
        internal TcAdsSingleScopeClient FindSingleClient(Predicate<TcAdsSingleScopeClient> match)
        {
            return singleClients.Find(match);
        }
        internal ReceiveMultiGroup FindGroup(Predicate<ReceiveMultiGroup> match)
        {
            return this.receiveGroups.Find(match);
        }
        internal ClientChannel FindChannel(Predicate<ClientChannel> match) 
        {
            return channels.Find(match);
        }
        internal bool ContainsChannel(ClientChannel channel) {return channels.Contains(channel);}
        /// <summary>
        /// Moves the aggregate only after every target has left the aggregate's current state.
        /// Example: two targets in RUNNING; the first reports RECORD while the second is still
        /// RUNNING, so this returns; when the second reports, none is left in RUNNING and the
        /// aggregate becomes RECORD. With no targets it changes at once.
        /// </summary>
        internal void ChangeState(ScopeClientStates newState, Object releaser)
        {
            ScopeClientStates oldState = this.state;
            foreach (TcAdsSingleScopeClient sc in singleClients)
                if (sc.State == oldState) return; //not all clients have left the old state
            this.state = newState;
            if (StateChanged != null)
            {
                StateChanged(this, new StateEventArgs(oldState, newState, releaser));
            }
        }

        #endregion
        #region setter and getter functions for the adss
        /* Adds a new Target Machine
		 * Precondition:   Client is in Config State
		 * Postcondition:  Target is added
		 * 
		 * errors: 
		 */
		public void AddTarget(AmsNetId targetId, bool useLocalServer) 
		{
            // Targets can only be added before connecting, because ConnectServer connects the list
            // as it stands.
            if (this.State != ScopeClientStates.CONFIG)
                throw new ScopeClientException(ScopeClientErrorCode.ClientStateInvalid, this.State);
            // A second call with the same NetId and local flag is a silent no-op, so a target is
            // never connected twice.
            TcAdsSingleScopeClient client = singleClients.Find(sc => sc.TargetNetId == targetId && sc.UseLocalServer == useLocalServer);
            if (client != null) 
                return;
            client = new TcAdsSingleScopeClient(targetId, useLocalServer);
            client.MaxResolution = this.maxResolution;
            // These subscriptions are how per-target time and state changes reach the merging
            // handlers further down.
            client.StatusTimesChanged += new EventHandler<StatusTimesEventArgs>(singleClient_StatusTimesChanged);
            client.StateChanged += new EventHandler<StateEventArgs>(newTarget_StateChanged);
            this.singleClients.Add(client);

        }

		/* Connects to Server and starts a Thread for alive Notifications
		 * Precondition:  - 
		 * Postcondition: - 
		 * 
		 * errors: connect error (opening port, enumerating functions, )
		 *		   
		 */
		public void ConnectServer(long statusNotificationCycleTime, RunMode runMode, StopMode stopMode, string workFolder, bool storeOnDisk) 
		{
            // Rejects a second connect while already connected and requires at least one AddTarget
            // call first.
            if (this.State != ScopeClientStates.CONFIG)
                throw new ScopeClientException(ScopeClientErrorCode.ClientStateInvalid, this.State);
            if (this.singleClients.Count == 0)
                throw new ScopeClientException(ScopeClientErrorCode.NoElementConnected, "TargetClient");
            AmsAddress crashAddress;
            foreach (TcAdsSingleScopeClient tc in this.singleClients)
            {
                try
                {
                    tc.ConnectServer(statusNotificationCycleTime, runMode, stopMode, workFolder, storeOnDisk);

                    // A target counts as connected only if it reports CONNECTED after its
                    // life-cycle monitoring starts; any other state goes through the same failure
                    // path as an exception.
                    tc.InitClientLiveCycle();
                    if (tc.State != ScopeClientStates.CONNECTED)
                        throw new ScopeClientException(ScopeClientErrorCode.ClientStateInvalid, tc.State);
                }
                catch (Exception e)
                {
                    // The address first holds only port 14001 and is given the target's NetId (or
                    // the local one) only after DisconnectServer succeeds; if disconnecting
                    // throws, the port-only address is reported with the original error.
                    crashAddress = new AmsAddress(14001);
                    try
                    {
                        DisconnectServer();
                        if (tc.UseLocalServer) crashAddress = new AmsAddress(AmsNetId.Local, 14001);
                        else crashAddress = new AmsAddress(tc.TargetNetId, 14001);
                    }
                    catch (Exception) { }
                    throw (new ScopeClientException(ScopeClientErrorCode.ConnectServerFailed, crashAddress, e));
                }
            }
            // The run settings are stored only after every target connected, so a failed connect
            // leaves the previous values untouched.
            this.workfolder = workFolder;
            this.runMode = runMode;
            this.stopMode = stopMode;
            this.storeOnDisk = storeOnDisk;
            this.State = ScopeClientStates.CONNECTED;
		}
		
		/* Disconnect Server
		 * Precondition:   Server is in Connected State
		 * Postcondition:  Server is in Config State
		 * 
		 * errors: disconnect error (closing port, sending message)
		 */
		public void DisconnectServer()  
		{
            // Relies on the enum order: any state after CONFIG may own receive groups that need
            // releasing.
            if (this.state > ScopeClientStates.CONFIG)
            {
                // The same lock guards the time merging in singleClient_StatusTimesChanged, so
                // groups are not torn down while merged times are being updated.
                lock (this)
                {
                    while (receiveGroups.Count > 0)
                    {
                        try
                        {
                            receiveGroups[0].ReleaseAllBindings();
                        }
                        catch (Exception) { }
                        finally
                        {
                            // The group at the head is removed even when releasing its bindings
                            // threw, so the loop always ends; the count check keeps RemoveAt from
                            // throwing on an already empty list.
                            if (receiveGroups.Count > 0)
                                receiveGroups.RemoveAt(0);
                        }
                    }
                }
            }
            // Each target is disconnected even if an earlier one threw, because errors are
            // swallowed per target.
            foreach (TcAdsSingleScopeClient tc in this.singleClients)
            {
                try
                {
                    tc.DisconnectServer();
                }
                catch (Exception) { }
                finally { }
            }
            // Channels belong to a connection, so they are dropped and must be added again after
            // the next ConnectServer.
            this.channels.Clear();
            this.State = ScopeClientStates.CONFIG;
		}
		#endregion
		#region adder functions
        public ClientChannel AddChannel(string channelName, AmsNetId targetId, bool useLocalServer, ChannelDescription description, long sampleTime)
        {
            if (this.State != ScopeClientStates.CONNECTED)
                throw new ScopeClientException(ScopeClientErrorCode.ClientStateInvalid, this.State);
            // The target must have been added with the same NetId and local flag; the state check
            // above already ensures ConnectServer succeeded.
            TcAdsSingleScopeClient client = singleClients.Find(sc => sc.TargetNetId == targetId && sc.UseLocalServer == useLocalServer);
            if (client == null)
                throw new ScopeClientException(ScopeClientErrorCode.TargetNotConnected, targetId);
            try
            {
                ClientChannel channel = client.AddChannel(channelName, description, sampleTime);
                this.channels.Add(channel);
                return channel;
            }
            catch (Exception e)
            {
                // A failed channel drops every channel and disconnects every target still in
                // CONNECTED, so the whole channel setup must start again from ConnectServer.
                this.channels.Clear();
                foreach (TcAdsSingleScopeClient sc in this.singleClients)
                {
                    if (sc.State == ScopeClientStates.CONNECTED)
                        sc.DisconnectServer();
                }
                // Builds the channel label for the error, e.g. "Speed (MAIN.speed)" for a symbol,
                // or "Speed (IdxGrp: 16448, IdxOff: 0)" for an index-based description.
                string idString = channelName + " (";
                if (description.SymbolBased)
                {
                    idString += description.AdsSymbolName + ")";
                }
                else
                {
                    idString += string.Format("IdxGrp: {0}, IdxOff: {1})", description.IndexGroup, description.IndexOffset);
                }
                throw new ScopeClientException(ScopeClientErrorCode.AddChannelFailed, idString, e);
            }

        }
		#endregion
		#region recording functions
        /* Set the Record Mode on Server
		 * Precondition:   Server is in Connected mode
		 * Postcondition:  Server is in Running mode (or Reply mode)
		 * 
		 * errors: server in wrong mode, client lost connection, server interna
		 */
        public void SetRecordMode(long recordTime) 
        {
            if (this.State != ScopeClientStates.CONNECTED)
                throw new ScopeClientException(ScopeClientErrorCode.ClientStateInvalid, this.State);
            if (channels.Count == 0)
                throw new ScopeClientException(ScopeClientErrorCode.NoElementConnected, "Channel");
            // Times are reset so the maximum and minimum below are taken only over this call's
            // replies; 0 marks minEndTime as not yet set.
            this.runStartTime = 0;
            this.recordStartTime = 0;
            this.endTime = 0;
            long minEndTime = 0;
            foreach (TcAdsSingleScopeClient sc in singleClients)
            {
                try
                {
                    sc.SetRecordMode(recordTime);
                    // In SingleSync run mode a target must go straight to REPLY; in every other
                    // mode it must be RUNNING.
                    if ((this.RunMode != RunMode.SingleSync && sc.State != ScopeClientStates.RUNNING) ||
                            (this.runMode == RunMode.SingleSync && sc.State != ScopeClientStates.REPLY))
                        throw new ScopeClientException(ScopeClientErrorCode.ClientStateInvalid, sc.State);
                   
                    // The run and record start become the latest among targets and the end becomes
                    // the earliest, so the merged window is one that every target covers. Example:
                    // ends 9000 and 8500 give 8500.
                    if (runStartTime < sc.RunStartTime) runStartTime = sc.RunStartTime;
                    if (this.recordStartTime < sc.RecordStartTime) this.recordStartTime = sc.RecordStartTime;
                    if (minEndTime == 0 || sc.EndTime < minEndTime) minEndTime = sc.EndTime;
                }
                catch (Exception e)
                {
                    DisconnectServer();
                    throw new ScopeClientException(ScopeClientErrorCode.SetRecordModeFailed, sc.TargetNetId, e);
                }

            }
            this.endTime = minEndTime;
            this.recordLength = recordTime;
            if (this.recordStartTime > endTime)
            {
                Debug.Fail("EndTime must not be smaller than StartTime!");
            }
            //check if RunStartTimes differential to big ==> abort
            long maxDif = 0;
            // Comparing every ordered pair keeps the largest positive difference, which is latest
            // start minus earliest start. Example: starts 1000, 1300, 1200 give 300 ticks.
            foreach (TcAdsSingleScopeClient sc in singleClients)
            {
                foreach (TcAdsSingleScopeClient scc in singleClients)
                {
                    long dif = scc.RunStartTime - sc.RunStartTime;
                    if (dif > maxDif) maxDif = dif;
                }
            }
            if (maxDif > MaxStartRunTimeDif)
            {
                DisconnectServer();
                // The divergence is reported in milliseconds: dividing 100 ns ticks by 10000, so
                // 60000000 ticks report as 6000.
                throw new ScopeClientException(ScopeClientErrorCode.ServerTimeDiverge, maxDif / 10000);
            }
            // Listeners get the merged times before the state changes, so a handler reacting to
            // the state change already knows the window.
            if (StatusTimesChanged != null)
            {
                StatusTimesChanged(this, new StatusTimesEventArgs(runStartTime, recordStartTime, endTime));
            }
            // The aggregate mirrors the state each target was required to reach above.
            this.State = this.runMode == RunMode.SingleSync ? ScopeClientStates.REPLY : ScopeClientStates.RUNNING;
        }

        /* Starts Record (only if single thread)
        * Precondition:   Server must be in Running mode
        * Postcondition:  Server is in Recording mode and also datacollecting
        * 
        * errors: server in wrong mode, client lost connection, server interna
        */
        public void StartRecord(long starttime)
        {
            if (this.State != ScopeClientStates.RUNNING) 
                throw new ScopeClientException(ScopeClientErrorCode.ClientInvalidParameter, this.State);
            // The start must lie inside the merged window from SetRecordMode or later time
            // reports; StartRecordAsync relies on this check too.
            if (starttime < this.runStartTime || starttime > this.endTime)
                throw new ScopeClientException(ScopeClientErrorCode.TimeValueOutOffRange, String.Format("RunStartTime ({0}) > startRecord ({1}) > EndTime ({2})", this.runStartTime, starttime, this.EndTime));
            this.recordStartTime = starttime;
            foreach (TcAdsSingleScopeClient sc in singleClients)
            {
                try
                {
                    sc.StartRecord(this.recordStartTime);
                    // Every target must confirm RECORD; the first one that does not disconnects
                    // all targets, including those already recording.
                    if (sc.State != ScopeClientStates.RECORD)
                        throw new ScopeClientException(ScopeClientErrorCode.ClientInvalidParameter, sc.State);
                }
                catch (Exception e)
                {
                    this.DisconnectServer();
                    throw new ScopeClientException(ScopeClientErrorCode.StartRecordFailed, sc.TargetNetId, e);
                }
            }
            this.State = ScopeClientStates.RECORD;
        }

        /* Stops Record
        * Precondition:   Server is in Record mode and also in recording mode
        * Postcondition:  Server is in Reply mode
        * 
        * errors: server in wrong mode, client lost connection, server interna
        */
        public void StopRecord() 
        {
            // Calling this again after recording has stopped, or after a target failed into
            // INVALID, is a silent no-op rather than an error.
            if (this.State == ScopeClientStates.INVALID || this.State == ScopeClientStates.REPLY) return;
            if (this.state != ScopeClientStates.RECORD)
                throw new ScopeClientException(ScopeClientErrorCode.ClientStateInvalid, this.State);
            long stopTime = 0;
            // Picks the earliest target end time, treating 0 as unset, so all targets stop at a
            // time each of them has reached. Example: 5000 and 4800 give 4800.
            foreach (TcAdsSingleScopeClient sc in singleClients)
            {
                if (sc.EndTime < stopTime || stopTime == 0) stopTime = sc.EndTime;
            }
            foreach (TcAdsSingleScopeClient sc in singleClients)
            {
                try
                {
                    sc.StopRecord(stopTime);
                }
                catch (Exception e)
                {
                    this.DisconnectServer();
                    throw new ScopeClientException(ScopeClientErrorCode.StopRecordFailed, sc.TargetNetId, e);
                }
            }
            this.State = ScopeClientStates.REPLY;
        }
        /* Stops Record on  a given time (internal and external stop)
        * Precondition:   Server is in Record mode and also in recording mode
        * Postcondition:  Server is in Reply mode
        * 
        * errors: server in wrong mode, client lost connection, server interna
        */
        public void StopRecord(long stopTime)
        {
            // Unlike the parameterless overload, the caller's stop time is passed to every target
            // unchanged and is not checked against the merged window.
            if (this.State == ScopeClientStates.INVALID || this.State == ScopeClientStates.REPLY) return;
            if (this.State != ScopeClientStates.RECORD)
                throw new ScopeClientException(ScopeClientErrorCode.ClientStateInvalid, this.State);
            foreach (TcAdsSingleScopeClient sc in singleClients)
            {
                try
                {
                    sc.StopRecord(stopTime);
                }
                catch (Exception e)
                {
                    this.DisconnectServer();
                    throw new ScopeClientException(ScopeClientErrorCode.StopRecordFailed, sc.TargetNetId, e);
                }
            }
            this.State = ScopeClientStates.REPLY;
        }

        /* Saves the recorded data of all targets into a stream
        * Precondition:   Server is in Reply or AutoStop mode
        * Postcondition:  data written to the stream
        * 
        * errors: server in wrong mode, client lost connection, server interna
        */
        public bool SaveData(FileStream writeStream, BackgroundWorker worker, DoWorkEventArgs e)
        {
            if (this.State != ScopeClientStates.REPLY && this.State != ScopeClientStates.AUTOSTOP)
                throw new ScopeClientException(ScopeClientErrorCode.ClientStateInvalid, this.State);
            // Each channel gets an equal share of the 0 to 100 progress range, e.g. 4 channels
            // give 25 each; with no channels the float division yields infinity.
            float partPercent = 100f / this.channels.Count;
            float progress = 0f;
            foreach (TcAdsSingleScopeClient sc in singleClients)
            {
                sc.SaveData(writeStream, worker, e, ref progress, partPercent);
            }
            return true;
        }
        public bool SaveSubData(FileStream writeStream, AdditionalRecordOutput addOut)
        {
            // Enum order: allowed in RECORD and every state after it.
            if (this.State < ScopeClientStates.RECORD)
                throw new ScopeClientException(ScopeClientErrorCode.ClientStateInvalid, this.State);
            foreach (TcAdsSingleScopeClient sc in singleClients)
            {
                sc.SaveSubData(writeStream, addOut);
            }
            return true;
        }
        #endregion
        #region ADDGroup support
        public int AddGroup(long ClientDataFrameTime, long ClientInfoFrameTime, long ClientSampleTime, long ClientSamplesPerFrame)
        {
            // Enum order: groups can only be created once SetRecordMode has put the client in
            // RUNNING or a later state; the returned handle is the key for RemoveGroup.
            if (this.State < ScopeClientStates.RUNNING) 
                throw new ScopeClientException(ScopeClientErrorCode.ClientStateInvalid, this.State);
            ReceiveMultiGroup rg = new ReceiveMultiGroup(this, ClientDataFrameTime, ClientInfoFrameTime, ClientSampleTime, ClientSamplesPerFrame, this.maxResolution);
            this.receiveGroups.Add(rg);
            return rg.Handle;
        }
        internal void RemoveGroup(ReceiveMultiGroup delGroup)
        {
            if (this.State < ScopeClientStates.RUNNING)
                throw new ScopeClientException(ScopeClientErrorCode.ClientStateInvalid, this.State);
            delGroup.ReleaseAllBindings();
            receiveGroups.Remove(delGroup);
        }
        public void RemoveGroup(int hGroup)
        {
            // An unknown handle makes Find return null, which is then passed to the other
            // overload.
            ReceiveMultiGroup rg = receiveGroups.Find(r => r.Handle == hGroup);
            this.RemoveGroup(rg);
        }
        #endregion
        /// <summary>
        /// Runs when one target reports new times; the full recomputation happens only when the
        /// reported times differ from the merged ones.
        /// </summary>
        private void singleClient_StatusTimesChanged(object sender, StatusTimesEventArgs e)
        {
            if (e.EndTime != this.endTime || e.RecordStartTime != this.recordStartTime || e.RunStartTime != this.runStartTime)
            {
                lock (this)
                {
                    long minEndTime = 0;
                    long maxStartTime = 0;
                    long maxRecStartTime = 0;
                    foreach (TcAdsSingleScopeClient tc in singleClients)
                    {
                        // Same rule as SetRecordMode: earliest end (0 treated as unset), latest
                        // run start and latest record start across all targets.
                        if (minEndTime == 0 || tc.EndTime < minEndTime) minEndTime = tc.EndTime;
                        if (tc.RunStartTime > maxStartTime) maxStartTime = tc.RunStartTime;
                        if (tc.RecordStartTime > maxRecStartTime) maxRecStartTime = tc.RecordStartTime;
                    }
                    if (minEndTime < this.recordStartTime)
                    {
                        Debug.Fail("New endTime must not be smaller than recordStartTime!");
                    }
                    bool fireEvent = false;
                    // A new end earlier than the record start is not taken. Example: record start
                    // 2000 and new minimum end 1800 keep the old end.
                    if (minEndTime != this.endTime && minEndTime >= this.recordStartTime)
                    {                        
                        this.endTime = minEndTime;
                        fireEvent = true;
                    }
                    // The record start follows the maximum in both directions, while the run start
                    // below only ever moves later.
                    if (maxRecStartTime != recordStartTime)
                    {
                        fireEvent = true;
                        recordStartTime = maxRecStartTime;
                    }
                    if (maxStartTime > this.runStartTime)
                    {
                        fireEvent = true;
                        this.runStartTime = maxStartTime;
                    }
                    // One event carries all three values, even when only one of them changed.
                    if ((fireEvent == true) && (StatusTimesChanged != null))
                    {
                        StatusTimesChanged(this, new StatusTimesEventArgs(runStartTime, recordStartTime, endTime));
                    }
                }
            }
        }
        private void newTarget_StateChanged(object sender, StateEventArgs e)
        {
            // Most states go straight to ChangeState; CONNECTED through REPLY are skipped when the
            // aggregate is already in them, because a second target's report would otherwise be
            // checked against the state the first report already set.
            switch (e.NewState) 
            {
                case ScopeClientStates.INVALID:
                    ChangeState(e.NewState, e.Releaser);
                    break;
                case ScopeClientStates.CONFIG:
                    ChangeState(e.NewState, e.Releaser);
                    break;
                case ScopeClientStates.CONNECTED:
                    if (e.NewState != this.state)
                        ChangeState(e.NewState, e.Releaser);
                    break;
                case ScopeClientStates.RUNNING:
                    if (e.NewState != this.state)
                        ChangeState(e.NewState, e.Releaser);
                    break;
                case ScopeClientStates.RECORD:
                    if (e.NewState != this.state)
                        ChangeState(e.NewState, e.Releaser);
                    break;
                case ScopeClientStates.REPLY:
                    if (e.NewState != this.state)
                        ChangeState(e.NewState, e.Releaser);
                    break;
                // If ChangeState did not move the aggregate to AUTOSTOP, not all targets have
                // stopped yet; once it did, every target is stopped at the end time of the target
                // that sent the event, and the aggregate goes to REPLY.
                case ScopeClientStates.AUTOSTOP:
                    ChangeState(e.NewState, e.Releaser);
                    //the first State in the event change all states => second is not needed, so abort
                    if (e.NewState != this.state) return;
                    foreach (TcAdsSingleScopeClient t in singleClients)
                    {
                        t.StopRecord(((TcAdsSingleScopeClient)sender).EndTime);
                    }
                    this.State = ScopeClientStates.REPLY;
                    break;
                case ScopeClientStates.ROUTERSTOP:
                    ChangeState(e.NewState, e.Releaser);
                    break;
                case ScopeClientStates.SERVERROUTERSTOP:
                    ChangeState(e.NewState, e.Releaser);
                    break;
                case ScopeClientStates.SERVERRESET:
                    ChangeState(e.NewState, e.Releaser);
                    break;
                case ScopeClientStates.SERVERTRIGGERSTOP:
                    // After a server trigger stop the aggregate ends in REPLY, even when
                    // ChangeState could not move it because other targets were still in the old
                    // state.
                    ChangeState(e.NewState, e.Releaser);
                    this.State = ScopeClientStates.REPLY;
        			break;
                case ScopeClientStates.OVERLOADSTOP:
                    ChangeState(e.NewState, e.Releaser);
                    break;
                case ScopeClientStates.UNEXPECTEDSTOP:
                    ChangeState(e.NewState, e.Releaser);
                    break;
                
                default:
                    break;
            }
        }
        /// <summary>
        /// Targets are switched one at a time with no rollback; an exception from one leaves the
        /// earlier targets in trigger mode.
        /// </summary>
        internal void SetTriggerMode()  
        {
            foreach (TcAdsSingleScopeClient tc in singleClients)
            {
                tc.SetTriggerMode();
                tc.AddTriggerNotification();
            }
        }
        internal void SetTriggerStopTime(long triggerStopTime)  
        {
            // Returns without error after a target failure has made the aggregate INVALID;
            // otherwise only RECORD or CONNECTED are allowed.
            if (this.state == ScopeClientStates.INVALID)
                return;
            if (this.State != ScopeClientStates.RECORD && this.State != ScopeClientStates.CONNECTED)
                throw new ScopeClientException(ScopeClientErrorCode.ClientStateInvalid, this.State);
            foreach (TcAdsSingleScopeClient tc in singleClients)
            {
                try
                {
                    //abort trigger or normal stop
                    TriggerActionTime tsw = new TriggerActionTime(triggerStopTime, TriggerEventAction.TriggerEventActionStop);
                    tc.SetTriggerStopTime(tsw);

                }
                catch (Exception e)
                {
                    this.DisconnectServer();
                    throw new ScopeClientException(ScopeClientErrorCode.SetTriggerStopTimeFailed, tc.TargetNetId, e);
                }
            }
        }
        internal void StartRecordAsync(long triggerStartTime)
        {
            Thread rec = new Thread(delegate()
			{ 
                // Times are in 100 ns ticks, so dividing by 10000 gives milliseconds. The thread
                // waits until endTime reaches the trigger start time, then calls
                // StartRecord. StartRecord throws if the trigger time is outside [runStartTime,
                // endTime], and that exception is not caught on this background thread.
                if (triggerStartTime > this.endTime) Thread.Sleep((int)((triggerStartTime-this.endTime)/10000));
                this.StartRecord(triggerStartTime);
			});
            // A background thread does not keep the process alive, so a pending delayed start is
            // dropped when the application exits.
            rec.IsBackground = true;            
            rec.Start();
        }
        /// <summary>
        /// Returns false instead of throwing; when a target fails, targets earlier in the list keep
        /// their sub save started and the error is shown in a message box.
        /// </summary>
        internal bool StartSubSave(AdditionalRecordOutput additionalRecordOutput)
        {
            if (this.state != ScopeClientStates.RECORD)
                return false;
            foreach (TcAdsSingleScopeClient tcc in singleClients)
            {
                try
                {
                    tcc.StartSubSave(additionalRecordOutput);
                }
                catch (Exception e)
                {
                    Errorhandler(e);
                    return false;
                }
            }
            return true;
        }
        internal void StopSubSave(AdditionalRecordOutput additionalRecordOutput)
        {
            // The first target that throws stops the loop and the exception reaches the caller, so
            // later targets are not stopped.
            foreach (TcAdsSingleScopeClient tcc in singleClients)
            {
                try
                {
                    tcc.StopSubSave(additionalRecordOutput);
                }
                catch (Exception e)
                {
                    throw (e);
                }
            }
        }
        internal void RemoveSubSave(AdditionalRecordOutput addOut)
        {
            foreach (TcAdsSingleScopeClient tcc in singleClients)
            {
                try
                {
                    tcc.RemoveSubSave(addOut);
                }
                catch (Exception e)
                {
                    throw (e);
                }
            }
        }
        /// <summary>
        /// Receive groups created by AddGroup; DisconnectServer releases and removes them under
        /// lock(this).
        /// </summary>
        private List<ReceiveMultiGroup> receiveGroups;
        /// <summary>
        /// One entry per distinct NetId and local-flag pair; the list order is the order in which
        /// every command is applied.
        /// </summary>
        private List<TcAdsSingleScopeClient> singleClients;
        private long runStartTime; //starttime of last remote run-state
        private long recordStartTime;
        private long endTime;     //end time of record (=buffer limit reached or overwritten)
        private List<ClientChannel> channels;
        private ScopeClientStates state;
        private RunMode runMode;
        private StopMode stopMode;
        private long recordLength;
        private string workfolder;
        private bool storeOnDisk;
        /// <summary>
        /// Overwritten by the constructor argument, so this default never reaches a client.
        /// </summary>
        private int maxResolution = 5000;
        /// <summary>
        /// 100 ns ticks, i.e. 5 seconds of allowed run start divergence between targets.
        /// </summary>
        private long maxStartRunTimeDif = 50000000;
    }
    #region ClientChannel
    /// <summary>
    /// One recorded variable on one target; derived types decode that variable's frames from the
    /// received data.
    /// </summary>
    public abstract class ClientChannel : IClientChannel
    {
        private const long defaultNotifyTime = 500000; //50ms
        /// <summary>
        /// Upper bound on samples batched per notification; SetRecordTimes lengthens the delay to
        /// match when it clamps.
        /// </summary>
        private const int maxNotifySamples = 10000;
        #region fields
        private string name;
        private ChannelDescription description;
        private ChannelRecordTimes recordTimes;
        private int fileHandle; //the handle to map it into clients database => equals the SAPID
        private int serverHandle;
        private object tag;
        private AmsNetId target;
        private bool useLocalServer;
        /// <summary>
        /// Shared by every channel in the process, so file handles are unique across all clients;
        /// the first channel created gets 1.
        /// </summary>
        private static int FileHandleCounter;
        #endregion
        #region constructor

        internal ClientChannel(string name, AmsNetId target, bool useLocalServer, ChannelDescription description, long targetSampleTime)
        {
            this.target = target;
            this.useLocalServer = useLocalServer;
            this.description = description;
            SetRecordTimes(targetSampleTime);
            // The pre-increment means the counter and the handle are both 1 after the first
            // channel.
            this.fileHandle = ++FileHandleCounter;
            this.name = name;
        }
        internal ClientChannel(string name, AmsNetId target, bool useLocalServer, ChannelDescription description, long targetSampleTime, object tag): this(name, target, useLocalServer, description, targetSampleTime)
        {
            this.tag = tag;
        }

        #endregion

   
        #region public properties

        public string Name { get { return name; } set { name = value; } }
        #region internMember (protected)

        internal ChannelDescription Description { get { return description; } }
        internal ChannelRecordTimes RecordTimes 
        {
            get 
            {
                // The server handle can be set after construction, so it is copied into the record
                // times on every read to keep them in step.
                this.recordTimes.Handle = this.serverHandle;
                return this.recordTimes; 
            } 
        }
        /*! Read Write  */
        public int FileHandle { get { return fileHandle; } set { fileHandle = value; } }
        internal int ServerHandle { get { return serverHandle; } set { serverHandle = value; } }
        public object Tag { get { return tag; } set { tag = value; } }
        internal long TargetSampleTime { get { return recordTimes.TargetSampleTime; } set { recordTimes.TargetSampleTime = value; } }
        internal long TargetNotificationDelay { set { recordTimes.TargetNotificationDelay = value; } }
        internal long TargetNotificationSamples { set { recordTimes.TargetNotificationSamples = value; } }
        /// <summary>
        /// Each data point takes 8 bytes in addition to the variable's own size, e.g. a 4-byte
        /// variable gives 12.
        /// </summary>
        internal int DataPointSize { get { return 8+ (int)description.VariableSize; } }
        internal AmsNetId Target { get { return this.target; } }
        internal bool UseLocalServer { get { return this.useLocalServer; } }
        #endregion
        #endregion
        #region abstractmethodes
        /// <summary>
        /// channelSamples is the number of samples to read for this channel in the frame.
        /// </summary>
        public abstract IChannelFrame ReadFrame(AdsBinaryReader reader, long channelSamples);
		#endregion

        #region privatemember
        /* Set target samples to suitant ones. If polling time is lower than defaultNotifyTime the target sample are extended
         * to a multiple of defaultNotifyTime.
         * Parameter:
         *        targetSampleTime: Client requestet samplingTime in 100*ns
         * Returns:
         *        -
         */
        private void SetRecordTimes(long targetSampleTime)
        {
            this.recordTimes = new ChannelRecordTimes();
            recordTimes.TargetSampleTime = targetSampleTime;
            // Fast sampling is batched into 50 ms notifications. Example: 10000 ticks (1 ms) give
            // a 500000 delay and 50 samples; 1000000 ticks give no delay and 1 sample; a sample
            // time of 0 makes the long division throw DivideByZeroException.
            if (targetSampleTime < defaultNotifyTime)
            {
                // set target notification delay to defaultNotifyTime (50ms)
                recordTimes.TargetNotificationDelay = defaultNotifyTime;
                recordTimes.TargetNotificationSamples = recordTimes.TargetNotificationDelay / targetSampleTime;
            }
            else
            {
                recordTimes.TargetNotificationDelay = 0;
                recordTimes.TargetNotificationSamples = 1;
            }

            // Very short sample times are capped. Example: 10 ticks give 500000 / 10 = 50000
            // samples, clamped to 10000, so the delay becomes 10 * 10000 = 100000 ticks.
            if (recordTimes.TargetNotificationSamples > maxNotifySamples)
            {
                recordTimes.TargetNotificationSamples = maxNotifySamples;
                recordTimes.TargetNotificationDelay = targetSampleTime * maxNotifySamples;
            }
        }

        #endregion

    }
    #endregion
}
