using System;
using System.IO;
using System.ComponentModel;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TwinCAT;
using TwinCAT.Ads;
using TwinCAT.Scope2.Tools;
using TwinCAT.Scope2.Communications;

namespace TwinCAT.Scope2.ScopeClient
{
	/// <summary>
	/// Implements a Client for the TwinCAT Scope2 feature within TwinCAT2.
	/// preconditions:
	/// 1. At least one Target has to be added.
	/// </summary>
	public class TcAdsScopeClient : IDisposable
	{
		#region Static initialization values

		/// <summary>
		/// Every group created by AddGroup gets these three values. Changing them affects only
		/// groups created afterwards.
		/// </summary>
		private const long defaultDataFrameTime = 1000000;
		private const long defaultInfoFrameTime = 1000000;
		private const long defaultSampleTime = 100000;

		/// <summary>Is used to write a cyclic time notification into the scope server stream.</summary>
		private const long statusNotificationCycleTime = 10000000;

		/// <summary>Maximal supported sampling time.</summary>
		public const long MaxSampleTime = 600000000;

		/// <summary>Maximal count of supported subrecords.</summary>
		public const int MaxNumberOfSubrecords = 5;

        /// <summary>
        /// Passed to the base client at construction and to each DisplayGroup when it is created.
        /// Setting MaxResolution later updates the base client and new groups only. Existing groups
        /// keep the value they were built with.
        /// </summary>
        private int maxResolution = 65536;

		#endregion

        /// <summary>
        /// Starts in CONFIG. The base client's events are wired here and unwired in Dispose, so the
        /// handlers below run on whatever thread the base client raises them.
        /// </summary>
        public TcAdsScopeClient()
		{
            baseClient = new TcAdsMultiScopeClient(maxResolution);
			baseClient.StateChanged += new EventHandler<StateEventArgs>(baseClient_StateChanged);
            baseClient.StatusTimesChanged += new EventHandler<StatusTimesEventArgs>(baseClient_StatusTimesChanged);
			groups = new List<DisplayGroup>();
			channels = new List<ClientChannel>();
			triggerGroups = new List<TriggerGroup>();

			state = ScopeClientStates.CONFIG;
		}

		#region Public Events

		private event EventHandler<StateEventArgs> ScopeStateChangedEvent;

        /// <summary>
        /// Informs about a scope client state change.
        /// If this event is used the ScopeClient state will be sent initialy from the ScopeClient library.
        /// </summary>
		public event EventHandler<StateEventArgs> scopeStateChangedEvent
		{
			// Adding a handler raises the event at once, with old and new state both equal to the
			// current state. The call goes to the whole combined list, so handlers added earlier
			// receive this initial event again.
			add
			{
				ScopeStateChangedEvent = (EventHandler<StateEventArgs>)Delegate.Combine(ScopeStateChangedEvent, value);
                //initial event raise
				ScopeStateChangedEvent(this, new StateEventArgs(state, state));
			}
			remove
			{
				ScopeStateChangedEvent = (EventHandler<StateEventArgs>)Delegate.Remove(ScopeStateChangedEvent, value);
			}
		}

		/// <summary>
		/// Informs that the recording times have been changed.
		/// </summary>
		public event EventHandler<StatusTimesEventArgs> ScopeTimesChanged;

		#endregion


		#region private member variables

		/// <summary>The base client which contains the network handling.</summary>
		private TcAdsMultiScopeClient baseClient;
		/// <summary>
		/// A list of all display groups.
		/// </summary>
		private List<DisplayGroup> groups;
		/// <summary>
		/// Current scope client state.
		/// </summary>
		private ScopeClientStates state;
		/// <summary>
		/// A list of all channels which belongs to any group.
		/// </summary>
		private List<ClientChannel> channels;
		/// <summary>
		/// A list of all trigger groups.
		/// </summary>
		private List<TriggerGroup> triggerGroups;
		/// <summary>
		/// The record mode in witch the scope server has been started.
		/// </summary>
		private RunMode runMode;

        /// <summary>internal member for the mainrecord length.</summary>
        private long recordLength;
		/// <summary>
		/// The stop mode in witch the scope server has been started.
		/// </summary>
		private StopMode stopMode;
		/// <summary>
		/// The folder in witch the receive record will be saved.
		/// </summary>
		private string workFolder;
		/// <summary>
		/// A flag that defines if the received record will be saved direct after updates (<c>true</c>)
		/// or saved only on user request (<c>false</c>).
		/// </summary>
		private bool storeOnDisk;

		/// <summary>The triggered record end time.</summary>
		private long triggerStopTime;

        /// <summary>
        /// A flag that defines that the result only contains data till the trigger time
        /// </summary>
        private bool stopByTrigger;

        /// <summary>A server stop by trigger is arming (<c>true</c>).</summary>
        private bool startOnTrigger;
        /// <summary>The reasoned trigger start time.</summary>
        private long triggerStartTime;

		/// <summary>A flag that tells if the display groups are currently released.</summary>
		private bool isDisconnecting = false;

		/// <summary>Subrecords that have been started.</summary>
		private IndexedQueue<AdditionalRecordOutput> additionalRecordSetsStarted = new IndexedQueue<AdditionalRecordOutput>(5);
		/// <summary>Subrecords that wait for their stop time.</summary>
		private IndexedQueue<AdditionalRecordOutput> additionalRecordSetsStopping = new IndexedQueue<AdditionalRecordOutput>(10);
		/// <summary>Subrecords that have been stopped and can be saved.</summary>
		private IndexedQueue<AdditionalRecordOutput> additionalRecordSetsStoped = new IndexedQueue<AdditionalRecordOutput>(10);

		/// <summary>A flag that tells if this object was disposed.</summary>
		private bool disposed = false;

		#endregion

		/// <summary>
		/// Returns the base client which contains the network handling.
		/// </summary>
		internal TcAdsMultiScopeClient BaseClient
		{
			get { return baseClient; }
		}

		/// <summary>
		/// Returns all display groups.
		/// </summary>
		public ReadOnlyCollection<DisplayGroup> DisplayGroups
		{
			get { return groups.AsReadOnly(); }
		}

		/// <summary>
		/// Returns the current scope client state.
		/// </summary>
		public ScopeClientStates State
		{
			get { return state; }
		}

		/// <summary>
		/// Returns all channels which belongs to any group.
		/// </summary>
		public ReadOnlyCollection<ClientChannel> Channels
		{
			get { return channels.AsReadOnly(); }
		}

		/// <summary>
		/// Returns all defined trigger groups.
		/// </summary>
		public ReadOnlyCollection<TriggerGroup> TriggerGroups
		{
			get { return triggerGroups.AsReadOnly(); }
		}

		/// <summary>
		/// The record mode in witch the scope server has been started.
		/// </summary>
		public RunMode RecordMode
		{
			get { return runMode; }
		}

		/// <summary>
		/// The length in which the server shall save records.
		/// </summary>
		public long RecordLength
		{
			get { return recordLength; }
		}

        /// <summary>
        /// The stop mode in witch the scope server records values.
        /// </summary>
        public StopMode StopMode
        {
            get { return stopMode; }
        }

		/// <summary>
		/// The folder in witch the receive record will be saved.
		/// </summary>
		public string Workfolder
		{
			get { return workFolder; }
		}

		/// <summary>
		/// A flag that defines if the received record will be saved direct after updates (<c>true</c>)
		/// or saved only on user request (<c>false</c>).
		/// </summary>
		public bool StoreOnDisk
		{
			get { return storeOnDisk; }
		}

		/// <summary>
		/// Returns the time in the scope servers' clock in witch the recording shall be started.
		/// A Zero value will start the record as early as possible.
		/// </summary>
		/// <remarks>Note that the server needs about 1 second to start the record.</remarks>
		internal long RunStartTime
		{
			get { return baseClient.RunStartTime; }
		}

		/// <summary>
		/// Returns the time in the scopes servers' clock in witch the recording has actualy started.
		/// </summary>
		internal long RecordStartTime
		{
			get { return baseClient.RecordStartTime; }
		}

        /// <summary>
        /// Returns the time in the scopes servers' clock in witch the recording has actualy started.
        /// </summary>
        public long StartTime
        {
            get { return baseClient.RecordStartTime; }
        }

		/// <summary>
		/// Returns the time in the scopes servers' clock up to witch the server has recorded data.
		/// </summary>
		public long EndTime
		{
			get { return baseClient.EndTime; }
        }

        /// <summary>
        /// Maximal resoution in witch the client shall display data.
        /// </summary>
        public int MaxResolution
        {
            get { return maxResolution; }
            set
            {
				baseClient.MaxResolution = value;
                maxResolution = value;
            }
        }

		/// <summary>
		/// Returns the length in witch the server recorded data
		/// </summary>
		public long RecordDoneLength
		{
			get { return EndTime - RecordStartTime; }
		}

        /// <summary>
        /// Returns the trigger time (absolute server time) that
        /// triggered a recording stop.
        /// </summary>
        public long TriggerStopTime
        {
            get { return triggerStopTime; }
        }

        /// <summary>
        /// Returns a flag that indicates if the scope client received a time triggered stop.
        /// </summary>
        public bool StopByTrigger
        {
            get { return stopByTrigger; }
        }

        /// <summary>
        /// Returns if the scope client triggered for an record start after the RunStartTime was received.
        /// </summary>
        public bool StartOnTrigger
        {
            get { return startOnTrigger; }
        }

        /// <summary>
        /// Returns the trigger time (absolute server time) that
        /// triggered a delayed recording start.
        /// </summary>
        public long TriggerStartTime
        {
            get { return triggerStartTime; }
        }

		/// <summary>
		/// Handles the given exceptions.
		/// </summary>
		/// <param name="err">A exceptions that has had been occured in any methods or event handlings.</param>
		private void Errorhandler(Exception err)
		{
            throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// Internal method to change client states.
		/// </summary>
		/// <param name="newState">New state that has to be changed.</param>
		/// <param name="releaser">The object that released the state change.</param>
		internal void ChangeState(ScopeClientStates newState, Object releaser)
		{
			// The old state is kept so the event can report the transition. The field is updated
			// before handlers run, so State already returns the new value inside a handler.
			ScopeClientStates tempState = state;
			state = newState;

			EventHandler<StateEventArgs> eh = ScopeStateChangedEvent;
            if (eh != null)
            {
                if (releaser != null)
                    eh(this, new StateEventArgs(tempState, newState, releaser));
                else
                    eh(this, new StateEventArgs(tempState, newState));
            }

			// AUTOSTOP and SERVERTRIGGERSTOP are passed straight on to REPLY, so subscribers see
			// two events in a row. SERVERRESET disconnects, which sets INVALID without raising a
			// further event.
			switch (state)
			{
				case ScopeClientStates.AUTOSTOP:
					ChangeState(ScopeClientStates.REPLY, null);
					break;
				case ScopeClientStates.SERVERTRIGGERSTOP:
					ChangeState(ScopeClientStates.REPLY, null);
					break;
				case ScopeClientStates.ROUTERSTOP:
					break;
				case ScopeClientStates.SERVERROUTERSTOP:
					break;
				case ScopeClientStates.SERVERRESET:
                    DisconnectServer();
					break;
				case ScopeClientStates.OVERLOADSTOP:
					break;
				case ScopeClientStates.UNEXPECTEDSTOP:
					break;
			}

		}

		/// <summary>
		/// Adds a target where the channels will be parents.
		/// </summary>
		/// <param name="targetId">A new <see cref="TwinCAT.Ads.AmsNetId"/> of a target.</param>
		/// <param name="useLocalServer">A flag that defines that
		/// the local scope-server shall be used to gather data (<code>true</code>)
		/// or the communication shall be transported direct with Tcp to the client (<code>false</code>)</param>
        /// <exception cref="ScopeClientException">Ams port closed, no appropriate client object is created; ErrorCode==PortNotOpen</exception>
		public void AddTarget(AmsNetId targetId, bool useLocalServer)
		{
			baseClient.AddTarget(targetId, useLocalServer);
		}

        /// <summary>
        /// Creates a new <see cref="ClientChannel"/> and adds it to the <see cref="channels"/> list.
        /// </summary>
        /// <param name="channelName">Unique name that is not used in any channel of the channels list.</param>
        /// <param name="targetNetId">The <see cref="AmsNetId"/> of the bearer client.</param>
        /// <param name="useLocalServer">A flag that defines that
		/// the local scope-server shall be used to gather data (<code>true</code>)
		/// or the communication shall be transported direct with Tcp to the client (<code>false</code>)</param>
        /// <param name="description">The data description that shall be used in the channel.</param>
        /// <param name="sampletime">The sample time of the channel.</param>
        /// <returns>A new <see cref="ClientChannel"/> or <c>null</c> if any error occurs.</returns>
        /// <exception cref="ScopeClientException">Ams port closed, no appropriate client object is created; ErrorCode==PortNotOpen</exception> 
        public ClientChannel AddChannel(string channelName, AmsNetId targetNetId, bool useLocalServer, ChannelDescription description, long sampletime)
        {
			// The local list mirrors what the base client created. It is cleared in
			// DisconnectServer, but channels are never removed one by one.
			ClientChannel newChannel = baseClient.AddChannel(channelName, targetNetId, useLocalServer, description, sampletime);
			channels.Add(newChannel);
			return newChannel;
		}

        /// <summary>
        /// Creates a new <see cref="TriggerGroup"/> and adds it to the <see cref="triggerGroups"/> list.
        /// </summary>
        /// <param name="triggerAction">The <see cref="TriggerEventAction"/> of the new trigger.</param>
        /// <returns>A new <see cref="TriggerGroup"/> or <c>null</c> if any error occurs.</returns>
        public TriggerGroup AddTriggerGroup(TriggerEventAction triggerAction)
        {
            try
            {
                TriggerGroup newTriggerGroup = new TriggerGroup(this, triggerAction);
                triggerGroups.Add(newTriggerGroup);
                return newTriggerGroup;
            }
            catch (Exception err)
            {
                Errorhandler(err);
            }
            return null;
        }

        #region Connection, Record start and stop member, release

        /// <summary>
        /// Connects to the scope server in the correct run mode.
        /// </summary>
        /// <param name="runMode">Mode the scope server shall be run.</param>
        /// <param name="stopMode">Mode the scope server shall save data.</param>
        /// <param name="serverWorkFolder">Folder in that the scope server can save remporary data.</param>
        /// <param name="storeOnDisk">Flag that signals if the scope server shall have to save collected data direct after collection. (<c>true</c>) Or if the data are to save only on explicit user request (<c>false</c>)</param>
        /// <exception cref="ScopeClientException">No channel connected.</exception>
        /// <exception cref="ScopeClientException">At least one of the connected channels is currently invalid.</exception>
        /// <exception cref="ScopeClientException">An any other exception occurs while connecting.</exception>
		public void ConnectServer(RunMode runMode, StopMode stopMode, string serverWorkFolder, bool storeOnDisk)
		{
            // RunMode is treated as flags. Any value containing the TriggerRecord bit is reduced
            // to TriggerRecord alone, and its other bits are dropped before the server is
            // contacted.
            if ((runMode & RunMode.TriggerRecord) == RunMode.TriggerRecord)
                this.runMode = RunMode.TriggerRecord;
            else
                this.runMode = runMode;
			this.stopMode = stopMode;
			workFolder = serverWorkFolder;
			this.storeOnDisk = storeOnDisk;

			// The fields above are set before this call, so they keep the new values even if the
			// base client throws.
			baseClient.ConnectServer(statusNotificationCycleTime, this.runMode, stopMode, workFolder, storeOnDisk);
		}

		/// <summary>
		/// Disconnects the scope client from the scope server.
		/// </summary>
		public void DisconnectServer()
		{
            // A running record is stopped first, so the display groups stop before their bindings
            // are released.
            if (state == ScopeClientStates.RECORD)
                StopRecord();

			// isDisconnecting stops a nested call on the same thread from releasing the groups
			// twice, because lock is re-entrant. Such a call skips the release and the base
			// disconnect but still sets INVALID.
			if (!isDisconnecting)
			{
				lock (this)
				{
					try
					{
						isDisconnecting = true;
						while (this.groups.Count > 0)
						{
							try
							{
								this.groups[0].ReleaseAllBindings();
								this.groups[0].Dispose();
							}
							finally
							{
								// The group is removed in finally, so a failing release or dispose
								// still takes it off the list. The count is checked again so the
								// removal itself cannot throw on an empty list.
								if (this.groups.Count > 0)
								{
									this.groups.RemoveAt(0);
								}
							}
						}
					}
					finally
					{
						isDisconnecting = false;
					}
				}
				baseClient.DisconnectServer();
				channels.Clear();
			}
            // Set directly, without raising ScopeStateChangedEvent.
            state = ScopeClientStates.INVALID;
		}

        /// <summary>
        /// Activates the scope serves' record mode.
        /// </summary>
        /// <param name="recordLength">The length of the main record.</param>
        /// <exception cref="ScopeClientException">Thrown by any exception that occurs in the <see cref="TcAdsMultiScopeClient"/>.SetRecordMode method.</exception>
        public void SetRecordMode(long recordLength)
        {
            // At least one channel must exist. Otherwise NoElementConnected is thrown before
            // anything is sent to the server.
            if(channels.Count == 0)
                throw new ScopeClientException(ScopeClientErrorCode.NoElementConnected, "Channel");
			// Trigger mode is set before record mode. recordLength is stored before the server
			// call, so RecordLength reflects the request even if that call throws.
			baseClient.SetTriggerMode();
			this.recordLength = recordLength;
			baseClient.SetRecordMode(recordLength);
		}

        /// <summary>
        /// Starts a record by a give time.
        /// </summary>
        /// <exception cref="ScopeClientException">
        /// Start of Record failed due to a timeout during the server request.
        /// Server send no reply.</exception>
        public void StartRecord()
        {
			stopByTrigger = false;
			try
			{
				// Only TimeRun starts the server here. TriggeredRun just arms the trigger groups,
				// and the start comes later through SetTriggerStartRecord. Any other mode does
				// nothing.
				if (this.RecordMode == RunMode.TimeRun)
				{
					// Polls while the requested start lies ahead of the server's recorded end.
					// That is 201 passes of 200 ms, about 40 s at most, after which the start is
					// sent regardless.
					for (int i = 200; (RunStartTime - EndTime) > 0 && i >= 0; i--)
					{	//warten bis der Server fertig ist.... Aber maximal ca. 40 Sekunden
						Thread.Sleep(200);
					}
					baseClient.StartRecord(RunStartTime);
				}
				else if(this.RecordMode == RunMode.TriggeredRun)
				{
					foreach (TriggerGroup trig in triggerGroups)
					{
						trig.StartByTriggerArmed = true;
					}
				}
			}
			catch (ScopeClientException err)
			{
				// An out-of-range start time disconnects the client and is rethrown as
				// StartRecordFailed, with the original as inner exception. Any other
				// ScopeClientException propagates unchanged and leaves the connection open.
				if(err.ErrorCode == ScopeClientErrorCode.TimeValueOutOffRange)
				{
					DisconnectServer();
					throw new ScopeClientException(ScopeClientErrorCode.StartRecordFailed, "", err);
				}
				else
					throw;
				
			}
		}

		/// <summary>
		/// Starts to stop recording data by actual time.
		/// </summary>
		public void StopRecord()
		{
            // Does nothing once the record is replaying or the server was reset. Displays are
            // stopped before the server is told to stop.
            if (state == ScopeClientStates.REPLY || state == ScopeClientStates.SERVERRESET)
                return;
			foreach (DisplayGroup tg in groups)
			{
				tg.StopDisplay();
			}
            Debug.WriteLine(string.Format("ScopeClient StopRecord: {0}({1})", EndTime, DateTime.FromFileTime(EndTime).ToString("hh:mm:ss.fff")));
			baseClient.StopRecord();
		}

		/// <summary>
		/// Starts to stop recording data by given time.
		/// </summary>
		/// <param name="endtime">Server time (<see cref="DateTime.ToFileTimeUtc()"/>) to stop the record.</param>
		public void StopRecord(long endtime)
		{
            // Same guard as StopRecord(). endtime is an absolute server time, not a duration.
            if (state == ScopeClientStates.REPLY || state == ScopeClientStates.SERVERRESET)
                return;
			foreach (DisplayGroup tg in groups)
			{
				tg.StopDisplay();
			}
			baseClient.StopRecord(endtime);
		}

		#endregion

		#region group member

		/// <summary>
		/// Adds a display group to the client.
		/// </summary>
		/// <param name="displayMode">The display mode that will set in all display groups.
		/// </param>
		/// <returns>Returns one of the following <see cref="int"/> values.
		/// -1 = No Channels added,
		/// -2 = No more memory for client resources,
		/// -3 = Endpoint is running,
		/// -4 = No server group added
		/// or a client handle which is greater 0.
		/// </returns>
		public int AddGroup(scopeDisplayModes displayMode)
		{
			lock (this)
			{
				// The base client returns its own handle, used only to look up the
				// ReceiveMultiGroup. The caller receives the DisplayGroup's ClientHandle and must
				// use that with GetGroup and RemoveGroup.
				int handle = baseClient.AddGroup(defaultDataFrameTime, defaultInfoFrameTime, defaultSampleTime, 10);
				DisplayGroup group = new DisplayGroup(this, baseClient.FindGroup(delegate(ReceiveMultiGroup rg) { return rg.Handle == handle; }), maxResolution, displayMode);
				groups.Add(group);
				return group.ClientHandle;
			}
		}

		/// <summary>
		/// Removes the <see cref="DisplayGroup"/> from the groups list and calls the releaser.
		/// </summary>
		/// <param name="hGroup">Client handle of the display group.</param>
		public void RemoveGroup(int hGroup)
		{
			lock (this)
			{
				// An unknown handle is ignored, so removing the same group twice does nothing.
				DisplayGroup group = groups.Find(delegate(DisplayGroup tg) { return tg.ClientHandle == hGroup; });
				if (group == null)
					return; //All DisplayGroups already Released.

                // Bindings are released before the base client drops the group, and the local list
                // is updated last.
                group.ReleaseAllBindings();
                baseClient.RemoveGroup(group.ClientHandle);
				groups.Remove(group);
			}
		}

		#endregion


		#region Data and display handling

		/// <summary>
		/// Saves the recorded data.
		/// </summary>
		/// <param name="writeStream">The filestream in witch the data shall be saved.</param>
		/// <param name="worker">The background worker that performs the save.</param>
		/// <param name="e">The arguments of the background work.</param>
		/// <exception cref="ScopeClientException">Thrown if the client state is invalid.</exception>
		/// <returns>Returns the result of the save operation.</returns>
		public bool SaveData(FileStream writeStream, BackgroundWorker worker, DoWorkEventArgs e)
		{
            // Allowed only in REPLY, after the record has stopped. Every other state throws
            // ClientStateInvalid.
            if (state != ScopeClientStates.REPLY)
                throw new ScopeClientException(ScopeClientErrorCode.ClientStateInvalid, state);
			return baseClient.SaveData(writeStream, worker, e);
		}

		/// <summary>
		/// Starts a triggered partial recording. Triggers at or before RecordStartTime are ignored.
		/// So are requests outside RECORD and ones the base client refuses, and none of these cases
		/// reports back.
		/// </summary>
		internal void StartSubSave(long triggerStartTime, long dataSaveLength)
		{
			if (triggerStartTime > RecordStartTime)
			{
				AdditionalRecordOutput recordOutput = null;
				lock (this)
				{
					// Started plus stopping sets are capped at MaxNumberOfSubrecords (5). The new
					// set is not enqueued yet, so concurrent callers can all pass this check,
					// which is why the started count is checked again below.
					if ((additionalRecordSetsStarted.Count + additionalRecordSetsStopping.Count) >= MaxNumberOfSubrecords)
					{
						Debug.WriteLine("Start SubSave denied!");
						return;
					}

					recordOutput = new AdditionalRecordOutput(triggerStartTime, dataSaveLength, 0);
				}
				lock (recordOutput)
				{
                    if (state == ScopeClientStates.RECORD)
					{
						if (baseClient.StartSubSave(recordOutput))
						{
							lock (this)
							{
								if (additionalRecordSetsStarted.Count >= MaxNumberOfSubrecords)
								{	//Falls zwischenzeitlich die Anzahl der Subrecordsgrößer wurde: (Überlauf verhindern)
									// Undoes the start on the base client so no subrecord is left
									// running there without a queue entry.
									baseClient.StopSubSave(recordOutput);
									baseClient.RemoveSubSave(recordOutput);
								}
								else
									additionalRecordSetsStarted.Enqueue(recordOutput);
							}
						}
					}
				} // lock recordOutput
			}
		}

		/// <summary>
		/// Always stops the oldest started subrecord, first in first out, whatever trigger asked
		/// for the stop. A set moves from started to stopping to stopped, and only stopped sets can
		/// be saved.
		/// </summary>
		internal bool StopSubSave(long stopTime, bool chopPreTrigger, long preTriggerTime)
		{
			AdditionalRecordOutput recordOutput = null;
			lock (this)
			{
				if (additionalRecordSetsStarted.Count == 0)
					return false;
				//if the Recordstart is more than PreTriggerTime to early don't save the recordset
				if (!chopPreTrigger)
				{
					// Without chopping, the stop is refused until the server has recorded the full
					// pre-trigger span. With StartTime 1,000,000 and preTriggerTime 500,000,
					// EndTime must reach 1,500,000. Until then the call returns false and the set
					// stays started.
					if (additionalRecordSetsStarted.First == null
						|| (EndTime - (preTriggerTime + additionalRecordSetsStarted.First.StartTime)) < 0)
						return false;
				}

                recordOutput = additionalRecordSetsStarted.Dequeue();
				recordOutput.StopTime = stopTime;
				additionalRecordSetsStopping.Enqueue(recordOutput);
			}
			if (recordOutput != null)
			{	//Durch Wartezeit im lock blockt er sonst die Hauptaufnahme
				lock(recordOutput)
				{
					// Polls every 25 ms until the server's EndTime reaches StopTime. The wait ends
					// early as soon as the state leaves RECORD.
					while (recordOutput.StopTime > EndTime)
					{	//Warte bis letzter GatherInfoBlock am Server abgearbeitet wurde
                        if (state == ScopeClientStates.RECORD)
							Thread.Sleep(25);
						else
						{
							recordOutput.StopTime = EndTime;
							break;
						}
					}
                    baseClient.StopSubSave(recordOutput);
					recordOutput.StopRecording = true;
					lock (this)
					{
						// The set moves on only after the base client has stopped it and
						// StopRecording is set, so SaveSubData sees only finished sets.
						additionalRecordSetsStopping.Dequeue();
						additionalRecordSetsStoped.Enqueue(recordOutput);
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Saves stopped subrecords.
		/// </summary>
		/// <param name="writeStream">The filestream in witch the subrecordsets shall be saved.</param>
		/// <exception cref="ScopeClientException">Thrown if the client state is invalid.</exception>
		/// <returns>Returns <c>true</c> if a set has been saved.</returns>
		public bool SaveSubData(FileStream writeStream)
		{
			AdditionalRecordOutput recordOutput = null;
			lock (this)
			{
				if (additionalRecordSetsStoped.Count == 0)
					return false;
                // Relies on enum order: RECORD and every state declared after it are allowed.
                if ((int)state < (int)ScopeClientStates.RECORD)
                    throw new ScopeClientException(ScopeClientErrorCode.ClientStateInvalid, state);
				// The set leaves the queue before StopRecording is checked, so each call consumes
				// at most one set.
				recordOutput = additionalRecordSetsStoped.Dequeue();
			}
			if (recordOutput != null)
			{
				lock (recordOutput)
				{
					if (!recordOutput.StopRecording)
						return false;
					bool returnVal = false;
					try
					{
                        returnVal = baseClient.SaveSubData(writeStream, recordOutput);
					}
					finally
					{
						// The base client's copy is removed even when saving throws. Call
						// repeatedly until false to drain all stopped sets.
						baseClient.RemoveSubSave(recordOutput);
					}
					return returnVal;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the <see cref="DisplayGroup"/> which <see cref="DisplayGroup.ClientHandle"/> is equal to 
		/// <paramref name="hGroup"/>. Returns <c>null</c> if the group cannot be found in the 
		/// groups list.
		/// </summary>
		/// <param name="hGroup">The client handle which identifies the <see cref="DisplayGroup"/>.</param>
		/// <returns>Returns null if the group cannot be found, otherwise the found displaygroup instance.</returns>
		public DisplayGroup GetGroup(int hGroup)
		{
			return groups.Find(delegate(DisplayGroup dg) { return dg.ClientHandle == hGroup; });
		}

		/// <summary>
		/// Returns the single scope client which contains the given channel.
		/// </summary>
		/// <param name="targetChannel">The channel which shall be found.</param>
		/// <returns>Returns null if no single client contains the channel.</returns>
		internal TcAdsSingleScopeClient GetSingleClient(ClientChannel targetChannel)
		{
			// The first single client whose channel list contains the channel wins.
			return baseClient.FindSingleClient(delegate(TcAdsSingleScopeClient singleClient) { return singleClient.Channels.Contains(targetChannel); });
		}
		#endregion

		/// <summary>
		/// Event handler for receiving state changes.
		/// </summary>
		private void baseClient_StateChanged(object sender, StateEventArgs e)
		{
			switch (e.NewState)
			{
                case ScopeClientStates.INVALID:
                    ChangeState(e.NewState, e.Releaser);
					break;
				case ScopeClientStates.CONFIG:
					ChangeState(e.NewState, e.Releaser);
					break;
				case ScopeClientStates.CONNECTED:
					ChangeState(e.NewState, e.Releaser);
					break;
				case ScopeClientStates.RUNNING:
					ChangeState(e.NewState, e.Releaser);
					break;
				case ScopeClientStates.RECORD:
					ChangeState(e.NewState, e.Releaser);
					break;
				case ScopeClientStates.REPLY:
					//Set the stop time of the subsaves
                    additionalRecordSetsStopping.Reset();
                    do
                    {
                        AdditionalRecordOutput rp = additionalRecordSetsStopping.Current as AdditionalRecordOutput;
                        if (rp == null)
                            break;

                        rp.StopTime = EndTime;
                    }
                    while (additionalRecordSetsStopping.MoveNext());

					//Release all records that were stopped before the endtime
					for (int stoppedSets = additionalRecordSetsStoped.Count; stoppedSets > 0; stoppedSets--)
					{
						// Leftover stopped and started sets go to the first trigger group with
						// FinishPartialOutput, once per stopped set. Without such a group they stay queued.
						TriggerGroup trig = triggerGroups.Find(
							delegate(TriggerGroup tg) { return tg.TriggerAction == TriggerEventAction.FinishPartialOutput; });
						if (trig == null)
						{
							break;
						}
						trig.RaiseReleased(EndTime);
					}
					while (additionalRecordSetsStarted.Count > 0)
					{
						TriggerGroup trig = triggerGroups.Find(
							delegate(TriggerGroup tg) { return tg.TriggerAction == TriggerEventAction.FinishPartialOutput; });
						if (trig == null)
						{
							break;
						}
						trig.StopSubSaveImmediatly(EndTime);
					}
					// Announced last, so REPLY subscribers see the subrecord queues already
					// settled.
					ChangeState(e.NewState, e.Releaser);
					break;
				case ScopeClientStates.AUTOSTOP:
					// Displays are stopped before AUTOSTOP is announced. Exceptions from handlers,
					// including those of the chained REPLY event, are swallowed so this event
					// handler is not aborted.
					foreach (DisplayGroup group in groups)
					{
						group.StopDisplay();
					}
					try
					{
						ChangeState(e.NewState, e.Releaser);
					}
					catch (Exception)
					{
					}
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
					// Each group loads the last DisplayWidth before EndTime before the state is
					// announced.
					foreach (DisplayGroup group in groups)
					{
						group.StopDisplay();
						group.OrderData(EndTime - group.DisplayWidth, EndTime);
						group.GetDisplay();
					}
					Thread.Sleep(250); //5.2007 Bugfix
					try
					{
						ChangeState(e.NewState, e.Releaser);
					}
					catch (Exception)
					{
					}
					// After the handlers have run, displays are stopped again and positioned at
					// EndTime.
					foreach (DisplayGroup group in groups)
					{
						group.StopDisplay();
						group.Goto(EndTime);
					}
					break;
				case ScopeClientStates.OVERLOADSTOP:
					ChangeState(e.NewState, e.Releaser);
					break;
				case ScopeClientStates.UNEXPECTEDSTOP:
					ChangeState(e.NewState, e.Releaser);
					break;
				// Unknown states are ignored, and the client state is left unchanged.
				default:
					break;
			}
		}

		/// <summary>
		/// Receives timestamp notifications
		/// </summary>
		private void baseClient_StatusTimesChanged(object sender, StatusTimesEventArgs e)
		{
			// Runs under the same lock as the group and subrecord methods. ScopeTimesChanged
			// handlers therefore run while this object is locked.
			lock (this)
			{
                //Process DisplayGroups only if they are active
                foreach(DisplayGroup g in groups)
                    if (g.ConnectedChannels > 0)
                        g.GetTimes();

				// A deferred trigger start fires on the first notification where EndTime has
				// reached triggerStartTime. The flag is cleared first so it fires only once.
				if (startOnTrigger)
				{
					if (!(triggerStartTime > EndTime))
					{
						startOnTrigger = false;
						baseClient.StartRecordAsync(triggerStartTime);
					}
				}
				if(ScopeTimesChanged != null)
				{
					ScopeTimesChanged(this, e);
				}
			}
		}

		#region Triggered Record, Stop and Release member

		/// <summary>
		/// Adds a trigger time from TriggerGroup class.
		/// </summary>
		/// <param name="triggerTime">The server time in witch the
		/// trigger has received signaled for a stop trigger.</param>
		internal void AddTriggeredStopTime(long triggerTime)
		{
            // Only the first stop trigger of a record is taken. Later ones are ignored until
            // StartRecord clears stopByTrigger.
            if (!stopByTrigger)
			{
				triggerStopTime = triggerTime;
                stopByTrigger = true;
                baseClient.SetTriggerStopTime(triggerStopTime);
			}
		}

		/// <summary>
		/// Signals a start trigger event during an armed time trigger start.
		/// </summary>
		/// <param name="triggerTime">The server time in witch the
		/// trigger has received signaled for a start trigger.</param>
		internal void SetTriggerStartRecord(long triggerTime)
        {
            // Used only in TriggeredRun, where StartRecord has armed the trigger groups.
            if (runMode != RunMode.TriggeredRun)
                return;

            //Tritt auf wenn er mit der aufnahme nicht mehr so schnell hinterher kommt...
            if (state == ScopeClientStates.REPLY || state == ScopeClientStates.SERVERRESET)
                return;

			// Triggers before RunStartTime are dropped.
			if (triggerTime >= RunStartTime)
			{	//after the real record start.
				// A trigger ahead of the server's recorded end is deferred to
				// baseClient_StatusTimesChanged. One already covered starts the record right away.
				if ((triggerTime - EndTime) > 0)
				{
                    // Only one deferred start can be pending, and further triggers are ignored
                    // while armed. The comparison with AUTOSTOP relies on enum order.
                    if(!startOnTrigger)
                    if (state < ScopeClientStates.AUTOSTOP)
					{	//Arm delayed starting the record.
						startOnTrigger = true;
						triggerStartTime = triggerTime;
						//Start will be done in time stamp notification receiving.
					}
				}
				else
					baseClient.StartRecord(triggerTime);
			}
			//bei zu geringem abstand wird der Trigger zu spät gesetzt
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// A flags that tells if this object was disposed.
		/// </summary>
		public bool Disposed
		{
			get { return disposed; }
		}

		protected virtual void Dispose(bool disposing)
		{
			// A second call does nothing.
			if (!disposed)
			{
				if (disposing)
				{
					try
					{
						// Exceptions from disconnecting are swallowed so the base client is still
						// disposed.
						DisconnectServer();
					}
					catch (Exception)
					{	//Was not connected?
					}

					if (null != baseClient && !baseClient.Disposed)
					{
						// Handlers are detached before disposing so the base client cannot call
						// back into this object.
						baseClient.StateChanged -= baseClient_StateChanged;
						baseClient.StatusTimesChanged -= baseClient_StatusTimesChanged;
						baseClient.Dispose();
					}
					// The list is normally empty after DisconnectServer. A group that is already
					// disposed is tolerated.
					foreach (DisplayGroup dg in groups)
					{
						try
						{
							dg.Dispose();
						}
						catch (Exception)
						{	//Have been disposed by disconnect server?
						}
					}

					state = ScopeClientStates.INVALID;
				}
			}
			// Set also on the finalizer path, where no managed cleanup is done.
			disposed = true;
		}

		~TcAdsScopeClient()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion
	}

}
