/*
 * Manages one ADS connection to a scope server. It connects, registers channels and receive
 * groups, moves the server through the running, record and reply phases, and reads recorded data
 * back into files. Most calls check both the client state and the last known server state, then
 * write a request to a fixed ADS index group. Phase changes then wait on serverStatusChanged until
 * the server's status notification reports the requested state. OnNotification only sorts incoming
 * ADS notifications into mutex-protected queues and signals events; background threads started by
 * InitializeThreads drain those queues and pass frames to receive groups, trigger groups or
 * OnStatusNotification. A timer sends periodic live-cycle writes, router-stop and unsolicited
 * server-reset notifications lead to Reconnect, and Dispose clears alive and sets
 * TargetClientTerminated so the worker loops end.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.ComponentModel;
using System.Threading;

using TwinCAT.Ads;
using TwinCAT.Scope2.Tools;
using TwinCAT.Scope2.Communications;

namespace TwinCAT.Scope2.ScopeClient
{
	//--------------------------------------------------------------------------------------

	#region Scope Client State

	internal class TcAdsSingleScopeClient : IDisposable
	{
		//-------------------------------------------------------------------------------------
		// fields

		private const int			serverStatusChangeTimeout = 3000;					// in ms

		// index groups of the scope server
		private const int			ADSIGRP_CONNECT = 0x7500;
		/// <summary>
		/// Index groups of the scope server's ADS interface. Requests use index offset 0, except
		/// the display notification, which passes the group handle as the offset.
		/// </summary>
		private const int			ADSIGRP_SERVERSTATUS = 0x7501;
		private const int			ADSIGRP_ADDCHANNEL = 0x7502;
		private const int			ADSIGRP_ADDGROUP = 0x7503;
		private const int			ADSIGRP_ADDNOTIFICATION = 0x7505;
		private const int			ADSIGRP_STARTRECORD = 0x7506;
		private const int			ADSIGRP_STARTDISPLAY = 0x7507;
		private const int			ADSIGRP_STOPDISPLAY = 0x7508;
		private const int			ADSIGRP_ORDERDATA = 0x7509;
		private const int			ADSIGRP_STOPRECORD = 0x750A;
		private const int			ADSIGRP_DISCONNECT = 0x750C;
		private const int			ADSIGRP_FETCHDATA = 0x750E;
		private const int			ADSIGRP_REMOVEGROUP = 0x750F;
		private const int			ADSIGRP_BINDCHANNELTOGROUP = 0x7510;
		private const int			ADSIGRP_RELEASECHANNELFROMGROUP = 0x7511;
		private const int			ADSIGRP_RUNMODE = 0x7512;
		private const int			ADSIGRP_TRIGGERNOTIFY = 0x7513;
		private const int			ADSIGRP_SETTRIGGER = 0x7514;
		private const int			ADSIGRP_SETTRIGGERSTOPTIME = 0x7515;
		private const int			ADSIGRP_STARTSUBSAVE = 0x7516;
		private const int			ADSIGRP_STOPSUBSAVE = 0x7517;
		private const int			ADSIGRP_SUBFETCHDATA = 0x7518;
		private const int			ADSIGRP_REMOVESUBSAVE = 0x7519;
		private const int			ADSIGRP_SERVERSTATUSFULL = 0x751A;
		private const int			ADSIGRP_RECCONNECT = 0x7520;
		private const int			ADSIGRP_CLIENTLIVECYCLE = 0x7521;

		/// <summary>
		/// The connection goes to this net id unless useLocalServer is set. The id is still sent in
		/// the connect data and given to every channel, and it is the releaser passed with
		/// server-driven state changes.
		/// </summary>
		private AmsNetId			targetNetId;										// opc target netid
		private TcAdsClient			adsClient = null;									// Ads Communication Class
		/// <summary>
		/// Receive groups are looked up three ways: by ServerHandle for display and ordered frames,
		/// by DisplayNotificationHandle in OnNotification, and by the client Handle in
		/// RemoveGroup(int).
		/// </summary>
		private List<ReceiveSingleGroup>	receiveGroups;								// receive groups
		/// <summary>
		/// serverState only changes in OnStatusNotification, AddStatusNotification and
		/// DisconnectServer. Commands compare it with requestedServerState, which they set before
		/// writing so the matching notification counts as an answer and not as an unsolicited
		/// change.
		/// </summary>
		private ScopeServerState	serverState;										// server state
		private ScopeServerState	requestedServerState;								// last request for server state
		/// <summary>
		/// OnNotification compares incoming handles with this one and with
		/// triggerNotificationHandle; anything else is treated as a receive group display
		/// notification.
		/// </summary>
		private int					statusNotificationHandle;							// notification handle
		/// <summary>
		/// Stored by ConnectServer before AddStatusNotification runs. It is divided by 10000 there,
		/// the same conversion InitClientLiveCycle applies to its 100 ns value.
		/// </summary>
		private long				statusNotificationCycleTime = 0;					// notification cycle time
		private int					triggerNotificationHandle;							// notification handle
		/// <summary>
		/// Measurement times as last reported by the server. The notification handlers only move
		/// the run and record start times forward. The end time is accepted only when it is not
		/// before the record start time.
		/// </summary>
		private long				runStartTime = 0;									// start of measurement
		private long				recordStartTime = 0;								// start of recording
		private long				endTime = 0;										// end of recording
		/// <summary>
		/// Largest TargetSampleTime of all added channels. It stays 0 until the first channel and
		/// lengthens the status wait in SetRecordMode.
		/// </summary>
		private long				maxSampleTime;										// maximum target sample time for all channels
		/// <summary>
		/// Keyed by SingleGroupHandle. A trigger notification is routed to the group whose key
		/// matches its triggerGroupHandle.
		/// </summary>
		private Dictionary<UInt32, SingleTriggerGroup> triggerGroups = new Dictionary<uint, SingleTriggerGroup>();	// trigger groups
		private List<ClientChannel> channels;											// all client channels
		/// <summary>
		/// Client-side state. Several checks use ordered comparisons (for example state &lt;
		/// RUNNING), so they depend on the declared order of ScopeClientStates.
		/// </summary>
		private ScopeClientStates   state;												// client state
		private RunMode				runMode;											// scope2 run mode
		private StopMode			stopMode;											// scope2 stop mode
		private long				recordLength;										// recording length
		private string				workfolder;											// workfolder of server
		private bool				storeOnDisk;										// server stores recording on disk
		private bool				useLocalServer = false;								// Client use local scope server

		/// <summary>
		/// Mailboxes between OnNotification or OrderData, which enqueue, and the worker threads,
		/// which dequeue. Each queue has its own mutex below.
		/// </summary>
		private Queue<ResDisplayFrame> NotifyDisplayFrames;								// incomming frames from server (receive thread function)
		private Queue<DisplayInfoSet> NotifyInfos;										// offline display informations
		private Queue<ReqDisplayFrame> ReqFrames;										// requested frames from client to server 
		private Queue<TriggerNotificationHeader> incommingTriggerHeader;				// 
		private Queue<StatusNotificationSample>	incommingStatusNotification;			// 
		/// <summary>
		/// Worker loops run while this is true. Dispose clears it before setting
		/// TargetClientTerminated, so woken threads leave their loops.
		/// </summary>
		private bool alive = false;														// thread alive control

		//------------------------------------
		// thread synchronization mutexes

		private Mutex displayNotificationMutex;					// mailbox protection
		/// <summary>
		/// Each mutex guards exactly one queue. A Mutex is owned by the thread that waits on it, so
		/// every WaitOne must be matched by ReleaseMutex on the same thread.
		/// </summary>
		private Mutex infoNotificationMutex;					// mailbox protection
		private Mutex requestNotificationMutex;					// mailbox protection
		private Mutex triggerNotificationMutex;
		private Mutex statusNotificationMutex;

		/// <summary>
		/// Consecutive live-cycle failures. It resets to 0 after a successful write, and when it
		/// passes the limit sent with the timer data the connection is treated as lost.
		/// </summary>
		private int liveCycleErrors = 0;
		private int maxTryRestore = 5;
		private int waitRestore = 500;
		/// <summary>
		/// Cleared when the server rejects the live-cycle write with error 0xA3. After that,
		/// Reconnect skips its restore attempts and maps the initial state value instead.
		/// </summary>
		private bool serverCanHandleReconnect = true;
		/// <summary>
		/// Serializes SaveSubData calls. The method releases it on every exit path, including the
		/// precondition failures.
		/// </summary>
		private Mutex SubsaveMutex = new Mutex(false);


		// constant display resolution for transport mode resolution adaption
		private int maxResolution = 1600;

		// threads
		Thread	 ThreadQueueUserWorkItem = null;				// display notifiction thread
		/// <summary>
		/// All threads are background threads, so they do not keep the process alive. Each waits on
		/// its own event together with TargetClientTerminated.
		/// </summary>
		Thread	 ThreadInfoNotification = null;					// display notfication thread
		Thread	 ThreadOrderServerData = null;					// thread for ordering a frame from server
		Thread   ThreadRouterStop = null;							// thread waits for router stop signal
		Thread   ThreadTriggerNotification = null;					// thread for TriggerEvent
		Thread   ThreadReceiveStatusNotification = null;			//
		/// <summary>
		/// Created by InitClientLiveCycle and disposed and nulled by StopLiveCycleTimer or Dispose.
		/// A null value means no live-cycle traffic is running.
		/// </summary>
		System.Threading.Timer LiveCycleTimer = null;				// ClientLiveCycle

		/// <summary>
		/// These initial instances are replaced in InitializeThreads, which the constructor calls
		/// before any of them is used.
		/// </summary>
		AutoResetEvent serverStatusChanged = new AutoResetEvent(false);	// event fires when status is changed
		AutoResetEvent incommingDisplayFrameNotification = new AutoResetEvent(false);	// event fires on client display notification
		AutoResetEvent incommingDisplayInfoNotification = new AutoResetEvent(false);	// event fires on client info display notification
		AutoResetEvent orderDataRequest = new AutoResetEvent(false);	// event fires on data framerequest
		/// <summary>
		/// Manual reset, so once set it stays signaled. Every later WaitAny in the worker loops
		/// then returns at once until the loops see alive is false.
		/// </summary>
		internal ManualResetEvent TargetClientTerminated = new ManualResetEvent(false);	// shutdown when client client is destroyed
		AutoResetEvent routerStopEvent = new AutoResetEvent(false);	// event fires when router ist stopped
		AutoResetEvent incommingTriggerNotification = new AutoResetEvent(false);	// event fires when trigger is activated on server
		AutoResetEvent statusNotification = new AutoResetEvent(false);	// event fires when status is changed
		/// <summary>
		/// Guards against overlapping timer callbacks. A tick that finds the previous one still
		/// running only counts as a missed cycle.
		/// </summary>
		bool isLiveCycling = false;
		//------------------------------------------------------------------------------
		// constructor/destructor

		public TcAdsSingleScopeClient(AmsNetId targetNetId, bool useLocalServer)
		{
			this.targetNetId		= targetNetId;
			this.useLocalServer		= useLocalServer;
			this.channels			= new List<ClientChannel>();
			this.receiveGroups		= new List<ReceiveSingleGroup>();
			// The client starts in CONFIG, the only state ConnectServer accepts. DisconnectServer
			// returns it there.
			this.state				= ScopeClientStates.CONFIG;

			// force initialization of all threads
			InitializeThreads();
		}

		//--------------------------------------------
		// dispose pattern

		protected	bool disposed = false;
		/// <summary>
		/// Becomes true after the first Dispose call, whether from Dispose() or from the finalizer.
		/// </summary>
		public bool  Disposed {
			get {
				return disposed;
			}
		}

		/// <summary>
		/// With disposing true, this stops the workers, sends a disconnect if still connected,
		/// stops the live-cycle timer and disposes the ADS client. Called from the finalizer, it
		/// only marks the object disposed.
		/// </summary>
		protected virtual void Dispose(bool disposing) 
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					// The framework code elements are disposed.
					alive = false;
					// Wakes every worker thread. Because alive is already false, each of them
					// leaves its loop.
					TargetClientTerminated.Set();
					if (adsClient != null)
					{
						if (adsClient.IsConnected)
						{
							DisconnectServer();
						}

						// A 1 ms timeout keeps Dispose from blocking on any ADS call still made
						// during disposal.
						adsClient.Timeout = 1;
						adsClient.Dispose();
					}

					if(LiveCycleTimer!=null)
					{
						LiveCycleTimer.Dispose();
						LiveCycleTimer = null;
					}

				}
			}
			// Set outside the disposing check, so a finalizer run also counts as disposed.
			disposed = true;         
		}

		/// <summary>
		/// Passes false, so managed members such as adsClient are not touched from the finalizer
		/// thread.
		/// </summary>
		~TcAdsSingleScopeClient()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			// Take yourself off the Finalization queue 
			// to prevent finalization code for this object
			// from executing a second time.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// StatusTimesChanged carries the run start, record start and end times after
		/// OnStatusNotification changed any of them.
		/// </summary>
		public event EventHandler<StatusTimesEventArgs>	StatusTimesChanged;
		public event EventHandler<StateEventArgs>		StateChanged;		// occurs after state is is changed

		//--------------------------------
		// public properties

		internal ScopeServerState	ServerState {
			get {
				return serverState;
			}
		}

		/// <summary>
		/// The read-only wrapper follows later additions, and the Clear in DisconnectServer.
		/// </summary>
		internal ReadOnlyCollection<ClientChannel> Channels
		{
			get {
				return channels.AsReadOnly();
			}
		}

		public AmsNetId	TargetNetId {
			get {
				return targetNetId;
			}
		}

		public Int64 RunStartTime {
			get {
				return runStartTime;
			}
		}

		public Int64 RecordStartTime {
			get {
				return recordStartTime;
			}
		}

		public Int64 EndTime {
			get {
				return endTime;
			}
		}

		/// <summary>
		/// Passed to every receive group created later by AddGroup. It may only be changed while
		/// the server is in POWERON, which holds before connecting and after DisconnectServer.
		/// </summary>
		public int MaxResolution
		{
			get {
				return maxResolution;
			}
			set {
				if (serverState != ScopeServerState.POWERON)
					throw new ScopeClientException(ScopeClientErrorCode.ServerStateInvalid, serverState);

				maxResolution = value;
			}
		}

		/// <summary>
		/// Enumerates the live list. Adding or removing groups during the enumeration throws
		/// InvalidOperationException.
		/// </summary>
		public IEnumerator<ReceiveSingleGroup> Groups {
			get {
				foreach(ReceiveSingleGroup group in receiveGroups) {
					yield return group;
				}
			}
		}

		/// <summary>
		/// The setter raises StateChanged only when the value differs and passes no releaser.
		/// ChangeState raises the event even for an unchanged state.
		/// </summary>
		public ScopeClientStates	State {
			get {
				return state;
			}
			set {
				if (state != value) {
					ScopeClientStates oldstate = state;
					state = value;
					if (StateChanged != null)
						StateChanged(this, new StateEventArgs(oldstate, value));
				}
			}
		}

		public RunMode	RunMode {
			get {
				return runMode;
			}
		}

		public StopMode	StopMode {
			get {
				return stopMode;
			}
		}

		public long	RecordLength {
			get {
				return recordLength;
			}
		}

		public string Workfolder {
			get {
				return workfolder;
			}
		}

		/// <summary>
		/// Sent with the connect request. In SetRecordMode it decides whether a server file-size
		/// overflow is reported as a full workfolder or as out of memory.
		/// </summary>
		public bool	StoreOnDisk {
			get {
				return storeOnDisk;
			}
			set {
				storeOnDisk = value;
			}
		}

		public bool	UseLocalServer {
			get {
				return this.useLocalServer;
			}
		}
		#endregion

		//--------------------------------------------------------------------------------------

		#region threads

		private void InitializeThreads()
		{
			// Set before the threads start, because each thread loop checks it first and would end
			// at once if it were false.
			alive = true;
			routerStopEvent = new AutoResetEvent(false);
			serverStatusChanged = new AutoResetEvent(false);
			incommingDisplayFrameNotification = new AutoResetEvent(false);
			incommingDisplayInfoNotification = new AutoResetEvent(false);				// event fires on client info display notification
			incommingTriggerNotification = new AutoResetEvent(false);
			orderDataRequest = new AutoResetEvent(false);
			statusNotification = new AutoResetEvent(false);
			TargetClientTerminated = new ManualResetEvent(false);

			// The queues and mutexes have to exist before the threads start, since OnNotification
			// may enqueue as soon as a notification is registered.
			NotifyDisplayFrames = new Queue<ResDisplayFrame>();
			NotifyInfos = new Queue<DisplayInfoSet>();										// information about UServerTimes
			ReqFrames = new Queue<ReqDisplayFrame>();
			incommingTriggerHeader = new Queue<TriggerNotificationHeader>();
			incommingStatusNotification = new Queue<StatusNotificationSample>();

			// create all needed mutes : Displayframes, info frames, server events
			displayNotificationMutex = new Mutex(); 
			infoNotificationMutex = new Mutex();
			requestNotificationMutex = new Mutex();
			triggerNotificationMutex = new Mutex();
			statusNotificationMutex = new Mutex();

			// start notification worker thread with low priority
			ThreadQueueUserWorkItem = new Thread(new ParameterizedThreadStart(ReceiveFrameNotification));
			// Every worker is started here once per client. None is restarted, so a worker loop
			// that ends stays ended.
			ThreadQueueUserWorkItem.IsBackground = true;
			ThreadQueueUserWorkItem.Start();
			ThreadInfoNotification = new Thread(new ParameterizedThreadStart(ReceiveInfoNotification));
			ThreadInfoNotification.IsBackground = true;
			ThreadInfoNotification.Start();
			// start order data thread
			ThreadOrderServerData = new Thread(new ParameterizedThreadStart(OrderServerDataCallback));
			ThreadOrderServerData.IsBackground = true;
			ThreadOrderServerData.Start();
			// start router stop thread
			ThreadRouterStop = new Thread(new ParameterizedThreadStart(RouterStopCallback));
			ThreadRouterStop.IsBackground = true;
			ThreadRouterStop.Start();
			// start trigger thread
			ThreadTriggerNotification = new Thread(new ParameterizedThreadStart(TriggerNotificationCallback));
			ThreadTriggerNotification.IsBackground = true;
			ThreadTriggerNotification.Start();
			// server change notification
			ThreadReceiveStatusNotification = new Thread(new ParameterizedThreadStart(ReceiveStatusNotification));
			ThreadReceiveStatusNotification.IsBackground = true;
			ThreadReceiveStatusNotification.Start();
		}

		/// <summary>
		/// Drains server status samples queued by OnNotification and feeds each to
		/// OnStatusNotification outside the mutex. Status changes therefore never block the ADS
		/// notification callback.
		/// </summary>
		private void ReceiveStatusNotification(object none)
		{
			WaitHandle[] waitHandles = new WaitHandle[2] { statusNotification, this.TargetClientTerminated };
			while (this.alive) { 
				try {
					int waittimeout = WaitHandle.WaitAny(waitHandles);

					while (true) {
						// ok query status notification
						statusNotificationMutex.WaitOne();
						StatusNotificationSample status;
						// An AutoResetEvent merges several Set calls into one wake-up, so the
						// inner loop empties the whole queue before waiting again.
						if (incommingStatusNotification.Count>0) {
							status = incommingStatusNotification.Dequeue();
							// Zeroing recordStartTime on REPLY lets OnStatusNotification take the
							// record start time the server sends, because its forward-only check
							// compares against 0. For example, a stored 5000 and a reported 4800
							// would otherwise keep 5000.
							if (status.state == ScopeServerState.REPLY) {
								recordStartTime = 0;

							}

						} else {
							// The mutex is released on both the empty and the dequeued path before
							// anything else runs. Holding it would stall OnNotification, which
							// needs it to enqueue.
							statusNotificationMutex.ReleaseMutex();
							break;
						}
						// OnStatusNotification may call Reconnect, which sleeps, so it runs after
						// the mutex is released.
						statusNotificationMutex.ReleaseMutex();
					 
						OnStatusNotification(status);
					}

				}
				catch (Exception ex) {
					Errorhandler(ex);
				}
			}
		}
		/// <summary>
		/// Delivers DisplayInfoSet samples, the short info frames of non-live groups, to the
		/// receive group whose ServerHandle matches. Frames for groups that no longer exist are
		/// dropped.
		/// </summary>
		private void ReceiveInfoNotification(object none)
		{
			WaitHandle[] waitHandles = new WaitHandle[2] { incommingDisplayInfoNotification, this.TargetClientTerminated };
			DisplayInfoSet dispInfo;
			while (this.alive) {
				try {
					int waittimeout = WaitHandle.WaitAny(waitHandles);

					while (true) {
						// ok query display notification
						infoNotificationMutex.WaitOne();
						if (NotifyInfos.Count>0) {
							// get the first frame in the list
							dispInfo = NotifyInfos.Dequeue();

						} else {
							// no more frames: release mutex and break out
							infoNotificationMutex.ReleaseMutex();
							break;
						}
						// The group lookup and delivery run after the mutex is released, so
						// OnNotification can keep enqueuing meanwhile.
						infoNotificationMutex.ReleaseMutex();

						// find the receive group of the incomming frame
						ReceiveSingleGroup rGroup = receiveGroups.Find(delegate(ReceiveSingleGroup rg)
						{
							return rg.ServerHandle == dispInfo.Handle;
						});
						// A missing group is skipped silently. This happens when a group was
						// removed after its frame was queued.
						if (rGroup != null)
							// only offline display frames are received here (Info return frame)
							rGroup.ReceiveDisplayInfoFrame (dispInfo.ServerStatusTimes);						// deliver the frame to the group
					}

				}
				catch (Exception ex) {
					Errorhandler(ex);
				}
			}
		}

		/// <summary>
		/// Delivers live display frames. Each frame first updates the status times through
		/// CheckStatusTimesOnDisplayEvent and is then given to the receive group with the matching
		/// ServerHandle.
		/// </summary>
		private void ReceiveFrameNotification(object none)
		{
			WaitHandle[] waitHandles = new WaitHandle[2] { incommingDisplayFrameNotification, this.TargetClientTerminated };
			ResDisplayFrame dispFrame;
			while(this.alive) { 
				try {
					int waittimeout = WaitHandle.WaitAny(waitHandles);

					while (true) {
						// ok query display notification
						displayNotificationMutex.WaitOne();
						if (NotifyDisplayFrames.Count>0) {
							// get the first frame in the list
							dispFrame = NotifyDisplayFrames.Dequeue();

						} else {
							// no more frames: release mutex and break out
							displayNotificationMutex.ReleaseMutex();
							break;
						}
						displayNotificationMutex.ReleaseMutex();

						// create a readable ADs Stream
						AdsStream notifyStream = new AdsStream(dispFrame.DataBuffer);
						try {
							// find the receive group of the incomming frame
							ReceiveSingleGroup rGroup = receiveGroups.Find(delegate(ReceiveSingleGroup rg)
							{
								return rg.ServerHandle == dispFrame.Handle;
							});

							// eventually update TimeValues
							// we do this first to be able to display the frame with up to date time-values

							// first check status times. statustimes must fulfill these rules:
							// RunStartTime <= RecordStartTime <= EndTime 
							// WE ASSUME, THAT ONLY THE RESEND OF A SERVERSTATUS CHANGE (maybe AddActiveTrigger or AddRecord) on Rsponse received is older
							CheckStatusTimesOnDisplayEvent(dispFrame.ServerStatusTimes);

							// Unknown handles are dropped after the times check, so the status
							// times still advance for frames of removed groups.
							if (rGroup != null) {
								rGroup.ReceiveDisplayFrame(dispFrame);				// deliver the frame to the group
							}
						}
						finally {
							notifyStream.Close();
						}
					}
				}
				catch (Exception ex) {
					Errorhandler(ex);
				}
			}
		}


		/// <summary>
		/// Sends the frame requests queued by OrderData to the server one at a time and hands each
		/// response to the receive group named in its handle. The ADS round trip runs on this
		/// thread, not on the caller's.
		/// </summary>
		private void OrderServerDataCallback(object none)
		{
			WaitHandle[] waitHandles = new WaitHandle[2] { orderDataRequest, this.TargetClientTerminated };
			ReqDisplayFrame requestFrame = null;
			while (this.alive) {
				try {
					int waittimeout = WaitHandle.WaitAny(waitHandles);

					while (true) {
						// ok query display notification
						requestNotificationMutex.WaitOne();
						if (ReqFrames.Count>0) {
							// get the first frame in the list
							requestFrame = ReqFrames.Dequeue();

						} else {
							// no more frames: release mutex and break out
							requestNotificationMutex.ReleaseMutex();
							break;
						}
						requestNotificationMutex.ReleaseMutex();

					
						AdsStream		requestStream = requestFrame.ToAdsStream();
						// The timeout grows by one millisecond per KiB of expected response. For
						// example 5000 ms and a ReadBufferSize of 65536 give 5064 ms; the finally
						// block restores the old value.
						int				timeout = adsClient.Timeout;
						adsClient.Timeout = timeout + (int)(requestFrame.ReadBufferSize/1024);
						AdsStream readBuffer = new AdsStream((int)requestFrame.ReadBufferSize);

						try {
							// The read buffer is sized exactly to ReadBufferSize, and
							// ResDisplayFrame parses it as a whole.
							adsClient.ReadWrite(ADSIGRP_ORDERDATA, 0x00000000, readBuffer, requestStream);
							ResDisplayFrame response = new ResDisplayFrame(readBuffer);
							// find the receive group of the incomming frame
							ReceiveSingleGroup rGroup = receiveGroups.Find(delegate(ReceiveSingleGroup rg)
							{
								return rg.ServerHandle == response.Handle;
							});

							// reading behind bufferlength will return a wrong buffer!!!!!!!!!!!
							rGroup.ReceiveOrderedFrame(response);
						}
						finally {
							requestStream.Close();
							requestStream.Dispose();

							readBuffer.Close();
							readBuffer.Dispose();
							// Restored in finally so that neither a failed nor a successful
							// request leaves the longer timeout on the shared client.
							adsClient.Timeout = timeout;
						}

					}
				}
				catch (Exception ex) {
					// Failures are only traced outside the init, router-stop, reset and power-on
					// states. In those states they are dropped without output, and the loop
					// returns to waiting.
					if ( state != ScopeClientStates.INIT &&
						 state != ScopeClientStates.ROUTERSTOP &&
						 state != ScopeClientStates.SERVERRESET &&
						 state != ScopeClientStates.SERVERROUTERSTOP &&
						 serverState != ScopeServerState.POWERON &&
						 serverState != ScopeServerState.SERVERRESET)
						Trace.WriteLine(ex);
				}
			}
		} // end OrderServerData
		


		/// <summary>
		/// Runs the recovery after an ADS router stop. It reports ROUTERSTOP with the releaser
		/// "Local", blocks in Reconnect, then reports the state Reconnect mapped from the server,
		/// with the target net id as releaser.
		/// </summary>
		private void RouterStopCallback(object none)
		{
			// wait for the router stop event and try to reconnect, if event is received
			WaitHandle[] waitHandles = new WaitHandle[2] { routerStopEvent, this.TargetClientTerminated };
			while(this.alive) { 
				try {

					int waittimeout = WaitHandle.WaitAny(waitHandles);
					// WaitAny also returns when TargetClientTerminated is set, so alive is checked
					// to keep shutdown from being taken for a router stop.
					if(this.alive) { 
						ChangeState(ScopeClientStates.ROUTERSTOP, "Local");
						ScopeClientStates		newState = Reconnect();
						ChangeState(newState, targetNetId);	
					}
				}
				catch (Exception ex) {
					Errorhandler(ex);
				}
			}
		} 
		/// <summary>
		/// Passes queued trigger notifications to the SingleTriggerGroup whose key matches the
		/// header's trigger group handle. Headers for unknown groups are dropped.
		/// </summary>
		private void TriggerNotificationCallback(object none)
		{
			// wait for the trigger event and give it to the rigth trigger group
			WaitHandle[] waitHandles = new WaitHandle[2] { incommingTriggerNotification, this.TargetClientTerminated };
			while(this.alive) { 
				try {

					int waittimeout = WaitHandle.WaitAny(waitHandles);
					if(this.alive) { 
						// This thread is also woken by the router-stop handler without a queued
						// header. The count check then finds nothing and the thread goes back to
						// waiting.
						while(incommingTriggerHeader.Count>0)
						{
							TriggerNotificationHeader trigHeader = null;
							triggerNotificationMutex.WaitOne();
							try
							{
								trigHeader = incommingTriggerHeader.Dequeue();
								// The mutex is released right after Dequeue, so
								// OnTriggerNotification runs without holding it.
								triggerNotificationMutex.ReleaseMutex();
								if(trigHeader!=null)
								{
									if(this.triggerGroups.ContainsKey(trigHeader.triggerGroupHandle))
									{
										SingleTriggerGroup trigGroup = triggerGroups[trigHeader.triggerGroupHandle];
										if(trigGroup!=null)
										{
											trigGroup.OnTriggerNotification(trigHeader.triggerSamples);
										}
									}
								}
							}
							catch (Exception)
							{
								triggerNotificationMutex.ReleaseMutex();
							}
						}
					}
				}
				catch (Exception ex) {
					Errorhandler(ex);
				}
			}
		} 
		/// <summary>
		/// Timer callback that writes ClientLiveCycleData to the server every cycle. After more
		/// than MaxMissingCycles failures in a row, it stops the timer, switches to SERVERRESET and
		/// disconnects. With the values from InitClientLiveCycle that happens on the 11th
		/// consecutive failure, roughly 22 s at a 2 s period.
		/// </summary>
		private void SendLiveCycleCallback(object liveCycleData)
		{
			// A tick that overlaps a running one counts as a missed cycle rather than sending a
			// second write at the same time.
			if (this.isLiveCycling)
			{
				this.liveCycleErrors++;
			}
			else
			{
				this.isLiveCycling = true;
				AdsStream adsStream = new AdsStream(12);
				int maxMissingCycles = 20;
				try
				{
					if (!this.alive)
					{
						StopLiveCycleTimer();
						return;
					}

					// MaxMissingCycles comes from the timer state object. The default of 20 above
					// only applies when that object is not reached, for example when alive is
					// false.
					ClientLiveCycleData client = (ClientLiveCycleData)liveCycleData;
					maxMissingCycles = client.MaxMissingCycles;
					client.ToAdsStream(adsStream);
					this.adsClient.Write(ADSIGRP_CLIENTLIVECYCLE, 0, adsStream);
					this.liveCycleErrors = 0;
				}
				catch(Exception ex)
				{
					System.Diagnostics.Debug.WriteLine(ex.Message, ex.ToString());
					if (ex is AdsErrorException)
					{
						AdsErrorException adsEx = (AdsErrorException)ex;

						// This error code disables reconnect handling and stops the timer without
						// counting a failure. Every other ADS error counts toward the limit, while
						// non-ADS exceptions are only logged.
						if ((int)adsEx.ErrorCode == 0xA3)
						{
							this.serverCanHandleReconnect = false;
							this.StopLiveCycleTimer();
						}
						else
						{
							this.liveCycleErrors++;
							// Moving to SERVERRESET first means DisconnectServer skips the
							// device-notification delete and the disconnect write to the
							// unreachable server.
							if (this.liveCycleErrors > maxMissingCycles)
							{
								// server die
								this.StopLiveCycleTimer();
								this.State = ScopeClientStates.SERVERRESET;
								this.DisconnectServer();
							}
						}
					}
				}
				finally
				{
					adsStream.Dispose();
					this.isLiveCycling = false;
				}
			}
		}

		/// <summary>
		/// Logs the exception and raises a debug assertion. In release builds Debug calls are
		/// compiled out, so worker errors are then swallowed.
		/// </summary>
		private void Errorhandler(Exception err)
		{
			Debug.WriteLine(err.Message, err.ToString());
			Debug.Fail(err.Message, err.ToString());
		}

		#endregion

		#region search routines
		//--------------------------------------------------------------------------------------

		// find methods

		public ReceiveSingleGroup FindGroup(Predicate<ReceiveSingleGroup> match)
		{
			return receiveGroups.Find(match);
		}

		internal ClientChannel FindChannel(Predicate<ClientChannel> match)
		{
			return channels.Find(match);
		}

		/// <summary>
		/// Unlike the State setter, this raises StateChanged even when newState equals the current
		/// state, and passes the releaser, the source of the change, to listeners.
		/// </summary>
		internal void ChangeState(ScopeClientStates newState, object releaser)
		{
			ScopeClientStates oldstate = state;

			state = newState;
				
			EventHandler<StateEventArgs> statechangeHandler = StateChanged;
			if (statechangeHandler != null)
			{
				statechangeHandler(this, new StateEventArgs(oldstate, newState, releaser));
			}
		}
		#endregion

		#region public client interface functions
		//--------------------------------------------------------------------------------------

		// public functions are interface to client

		// state progression ok
		public void ConnectServer(long statusNotificationCycleTime, RunMode runMode, StopMode stopMode, string workFolder, bool storeOnDisk) {
			// The state check is inside the try, so a wrong state also passes through the catch
			// below and is rethrown there unchanged.
			try {
			if (state != ScopeClientStates.CONFIG)
				throw new ScopeClientException(ScopeClientErrorCode.ClientStateInvalid, state);

				this.adsClient = new TcAdsClient();
				adsClient.Synchronize = false;
				if (useLocalServer) {
					// The connection is to the scope server port on the target, or on the local
					// router when useLocalServer is set.
					adsClient.Connect(AmsNetId.Local, 14001);
				}
				else {
					adsClient.Connect(targetNetId, 14001);
				}

				// add router state listener
				adsClient.AmsRouterNotification += new AmsRouterNotificationEventHandler(adsClient_AmsRouterNotification);

				// Connection setup uses a 60 s timeout. Later calls change it: SetRecordMode sets
				// 8000 ms and then 5000 ms.
				adsClient.Timeout = 60000;
				ConnectScopeWriteData connectData = new ConnectScopeWriteData(runMode, stopMode, workFolder, storeOnDisk, 
					this.useLocalServer, this.targetNetId.ToString());
				AdsStream writeStream = connectData.ToAdsStream();
				try {
					adsClient.Write(ADSIGRP_CONNECT, 0x00000000, writeStream);
					// The times are reset only after the server accepted the connect write. On
					// failure, the previous values and modes stay as they were.
					runStartTime = 0;
					recordStartTime = 0;
					endTime = 0;

					this.workfolder = workFolder;
					this.runMode = runMode;
					this.stopMode = stopMode;
					this.storeOnDisk = storeOnDisk;
				}
				finally {
					writeStream.Close();
					writeStream.Dispose();
				}
			}
			catch (Exception ex) {
				// Transport errors are turned into client error codes. Port not found becomes
				// LocalScopeServerNotFound or ScopeServerNotFound depending on whether the client
				// is local.
				if (ex is AdsErrorException) {
					AdsErrorException adsEx = (AdsErrorException)ex;
					if (adsEx.ErrorCode == AdsErrorCode.TargetPortNotFound) {
						if (adsClient.IsLocal)
							throw new ScopeClientException(ScopeClientErrorCode.LocalScopeServerNotFound, adsClient.ClientNetID);
						else	
							throw new ScopeClientException(ScopeClientErrorCode.ScopeServerNotFound, targetNetId);
					}
					else if ((int)adsEx.ErrorCode == 10061) {		// refused
						throw new ScopeClientException(ScopeClientErrorCode.TargetNotConnected, targetNetId);
					}
					else if (adsEx.ErrorCode == AdsErrorCode.TargetMachineNotFound) {						// not known
						throw new ScopeClientException(ScopeClientErrorCode.TargetNotConnected, targetNetId);
					}
					else if (adsEx.ErrorCode == AdsErrorCode.PortDisabled) {					// first request system then scope
						throw new ScopeClientException(ScopeClientErrorCode.SystemStateInvalid, "");
					}
					else if ((int)adsEx.ErrorCode >= 0x000000A0) {
						// Server errors carry the error number in the low byte and a parameter in
						// the upper 16 bits. For example 0x000312A5 gives param 0x0003 and
						// serverError 0xA5; bits 8 to 15 are dropped.
						uint param = ((uint)adsEx.ErrorCode & 0xFFFFFF00) >> 16;
						ScopeServerErrorCode serverError = (ScopeServerErrorCode)((int)adsEx.ErrorCode & 0xFF);
						if (serverError == ScopeServerErrorCode.ConnectNotSupported) {
							ScopeServerProductLevel productLevel = (ScopeServerProductLevel) ((ushort)param);
							throw new ScopeClientException(ScopeClientErrorCode.ServerInvalidProductLevel, productLevel);
						}
					}
					throw ex;
				}
				throw ex;
			}
			// Status notification setup comes after the connect write because the server must
			// already know this client. CONNECTED is only set once that setup has succeeded.
			this.statusNotificationCycleTime = statusNotificationCycleTime;
			// make connection to status change notification
			AddStatusNotification();

			// connection succeeded, change to connected
			State = ScopeClientStates.CONNECTED;
		}

		/// <summary>
		/// Polls the server state with doubling delays until RestoreConnection returns a nonzero
		/// state. With five tries the waits are 500, 1000, 2000, 4000 and 8000 ms, 15.5 s in total.
		/// The live-cycle timer restarts only after success, and the server state is then mapped to
		/// a client state, with SERVERRESET as the fallback.
		/// </summary>
		private ScopeClientStates Reconnect(){
			ScopeServerState servState = (ScopeServerState)0;
			if(this.serverCanHandleReconnect) { 
				try {
					this.waitRestore = 500;
					// waitRestore is reset to 500 ms on each call, so the back-off does not carry
					// over from an earlier reconnect.
					for(int i = 0; i < this.maxTryRestore; i++){
						Thread.Sleep(waitRestore);
						servState = RestoreConnection();
						if(servState!=(ScopeServerState)0) {
							break;
						}
						else {
							this.waitRestore = this.waitRestore * 2;
						}					
					}
					// If any exception escapes the loop, the catch returns SERVERRESET at once,
					// without the mapping below.
					if(servState != (ScopeServerState)0){
						this.InitClientLiveCycle();
					}
				}
				catch(Exception ex) {
					Debug.Fail(ex.Message, ex.ToString());
					return ScopeClientStates.SERVERRESET;
				}
			}
			// POWERON, UNEXPECTEDSTOP and any unlisted value all map to SERVERRESET. A server that
			// lost the session therefore sends the client back through reset handling.
			switch(servState){
				case ScopeServerState.POWERON:
					return ScopeClientStates.SERVERRESET;
				case ScopeServerState.CONNECTED:
					return ScopeClientStates.CONNECTED;
				case ScopeServerState.RUNNING:
					return ScopeClientStates.RUNNING;
				case ScopeServerState.RECORD:
					return ScopeClientStates.RECORD;
				case ScopeServerState.REPLY:
					return ScopeClientStates.REPLY;
				case ScopeServerState.SERVERRESET:
					return ScopeClientStates.SERVERRESET;
				case ScopeServerState.OVERLOADSTOP:
					return ScopeClientStates.OVERLOADSTOP;
				case ScopeServerState.UNEXPECTEDSTOP:
					return ScopeClientStates.SERVERRESET;
				default:
					return ScopeClientStates.SERVERRESET;
			}
		}

		/// <summary>
		/// Returns POWERON while the ADS router is stopped or removed. Otherwise it reads the
		/// server's ADS device state and casts it to ScopeServerState.
		/// </summary>
		private ScopeServerState RestoreConnection()
		{
			//connection lost, we try to restore it.
			StateInfo stateInfo;
			stateInfo = new StateInfo();
			try{
				if (this.adsClient.RouterState == AmsRouterState.Stop)
					return ScopeServerState.POWERON;
				if (this.adsClient.RouterState == AmsRouterState.Removed)
					return ScopeServerState.POWERON;

				// checks internal whether another port has been opened and then tries to reconnect to that port.
				stateInfo = this.adsClient.ReadState();
			}
			catch(AdsErrorException ex){
				// If the port is disabled, a new client port is opened and the state is read
				// again. Exceptions from that second read propagate to Reconnect.
				if (ex.ErrorCode == AdsErrorCode.PortDisabled) {	// no connection to ads port, maybe port is set back to internal 2000 range
					this.NewClientPort();
					stateInfo = this.adsClient.ReadState();
				}
				else {
					throw ex;
				}
			}
			ScopeServerState retState = (ScopeServerState)stateInfo.DeviceState;
			return retState;
		}

		/// <summary>
		/// Opens a fresh TcAdsClient to the same server and tells the server, through the reconnect
		/// request, to move this session from the old client port to the new one. It then registers
		/// the status and trigger notifications again. Returns false on any failure.
		/// </summary>
		private bool NewClientPort()
		{
			try
			{
				int oldClientPort = this.adsClient.ClientPort;

				// Handlers are detached from the old client so its late events no longer reach
				// this object. OnNotification also ignores any sender other than the current
				// adsClient.
				this.adsClient.AdsNotification -= new AdsNotificationEventHandler(this.OnNotification);
				this.adsClient.AmsRouterNotification -= new AmsRouterNotificationEventHandler(this.adsClient_AmsRouterNotification);
				this.adsClient = new TcAdsClient();
				this.adsClient.Synchronize = false;
				if (this.useLocalServer) 
				{
					this.adsClient.Connect(AmsNetId.Local, 14001);
				}
				else 
				{
					this.adsClient.Connect(this.targetNetId, 14001);
				}

				this.adsClient.AmsRouterNotification += new AmsRouterNotificationEventHandler(this.adsClient_AmsRouterNotification);

				adsClient.Timeout = 60000;
				using(AdsStream adsStream = new AdsStream(8)) {
					// The 8-byte request holds the old and the new client port. The old port has
					// to be read before adsClient is replaced.
					ReconnectClientData reconnectData = new ReconnectClientData(oldClientPort, adsClient.ClientPort);
					reconnectData.ToAdsStream(adsStream);
					adsClient.Write(ADSIGRP_RECCONNECT, 0x00000000, adsStream);
				}
				// AddStatusNotification reads the full server status again and throws if the
				// server is back in POWERON; the catch then turns that into a false return.
				AddStatusNotification();
				AddTriggerNotification();
				return true;
			}
			catch(Exception ex) {
				Debug.Fail(ex.Message, ex.ToString());
				return false;
			}
		}

		/// <summary>
		/// Starts or restarts the live-cycle timer. 20,000,000 in 100 ns units is 2 s, and dividing
		/// by 10000 gives the 2000 ms period and first delay. An existing timer keeps its original
		/// state object and only gets its period reset.
		/// </summary>
		internal void InitClientLiveCycle()
		{
			// client cycle = 2 seconds in 100 ns units
			long clientCycleTime = 20000000;

			// numbers of Second's missing live cycle's before declaring dead connection
			int maxMissingCycles = 10;

			ClientLiveCycleData clientCycleData = new ClientLiveCycleData(clientCycleTime, maxMissingCycles);

			int liveCycleMs = (int)(clientCycleTime / ((long)10000));
			if (this.LiveCycleTimer == null)
				this.LiveCycleTimer = new Timer(new TimerCallback(this.SendLiveCycleCallback), clientCycleData, liveCycleMs, liveCycleMs);
			else
				this.LiveCycleTimer.Change(liveCycleMs, liveCycleMs);
		}

		/// <summary>
		/// The timer is disarmed before disposal, then nulled so InitClientLiveCycle creates a new
		/// one next time.
		/// </summary>
		internal void StopLiveCycleTimer()
		{
			if (this.LiveCycleTimer != null)
			{
				this.LiveCycleTimer.Change(-1, -1);
				this.LiveCycleTimer.Dispose();
				this.LiveCycleTimer = null;
			}
		}

		// state progression ok
		public void DisconnectServer()
		{
			// Each group's bindings are released one by one. Failures are ignored, so a group is
			// removed from the list even if the server could not be reached.
			lock(this)
			{
				// delete receive groups and bindings
				while (this.receiveGroups.Count>0)
				{
					try
					{
						this.receiveGroups[0].ReleaseBindings();
					}
					catch(Exception)
					{
					}
					finally
					{
						// The count is checked again so RemoveAt never runs on an empty list,
						// whatever ReleaseBindings did.
						if (this.receiveGroups.Count > 0)
							this.receiveGroups.RemoveAt(0);
					}
				}
			}

			// OnNotification is detached first, so no further status or frame notifications are
			// queued for this session.
			if (this.adsClient != null &&
				this.adsClient.IsConnected)
			{
				// free notification
				try
				{
					this.adsClient.AdsNotification -= new AdsNotificationEventHandler(this.OnNotification);

					// disconnect
					if (state != ScopeClientStates.INIT &&
						state != ScopeClientStates.SERVERRESET &&
						serverState != ScopeServerState.POWERON)
					{
						// The server is only told to disconnect when it is still expected to hold
						// the session; after a reset or power-on both calls are skipped. Errors
						// are swallowed, so DisconnectServer always finishes the local cleanup.
						adsClient.DeleteDeviceNotification(statusNotificationHandle);
						adsClient.Write(ADSIGRP_DISCONNECT, 0x00000000);
					}
				}
				catch (Exception)
				{
				}
				
			}

			// Local cleanup runs even when the client is not connected: the live-cycle timer
			// stops, channels are cleared, the server state returns to POWERON and the client to
			// CONFIG. adsClient itself stays open until Dispose.
			this.StopLiveCycleTimer();

			channels.Clear();

			serverState = ScopeServerState.POWERON;
			State = ScopeClientStates.CONFIG;
		}
		

		/// <summary>
		/// Registers OnNotification, subscribes to on-change server status samples and reads the
		/// full status once. A server still in POWERON cannot be used, so the connection is dropped
		/// and an exception thrown.
		/// </summary>
		private void AddStatusNotification()
		{
			this.adsClient.AdsNotification += new AdsNotificationEventHandler(this.OnNotification);

			// The cycle time is converted to milliseconds for AddDeviceNotification. For example
			// 5,000,000 becomes 500 ms.
			int cycleTime = (int)(statusNotificationCycleTime/10000);
			this.serverStatusChanged.Reset();
			// CONNECTED is marked as requested so the first status sample after subscribing only
			// signals serverStatusChanged and does not trigger the unsolicited-change handling.
			this.requestedServerState = ScopeServerState.CONNECTED;
			this.statusNotificationHandle = adsClient.AddDeviceNotification(ADSIGRP_SERVERSTATUS, 0x00000000,
				new AdsStream(28), AdsTransMode.OnChange, cycleTime, 0, null);

			// fetch server status change
			AdsStream statusStream = new AdsStream(28);
			StatusNotificationSample status = null;
			try {
				// The direct 28-byte read gives the current state at once, without waiting for the
				// first notification.
				adsClient.Read(ADSIGRP_SERVERSTATUSFULL, 0x00000000, statusStream);
				status = new StatusNotificationSample(statusStream);
			}
			finally {
				statusStream.Close();
			}
			serverState = status.state;
			// serverState was set just before, so DisconnectServer skips the disconnect write; it
			// resets the client to CONFIG before the exception is thrown.
			if (serverState == ScopeServerState.POWERON) {
				DisconnectServer();
				throw new ScopeClientException(ScopeClientErrorCode.ServerStateInvalid, serverState);
			}


		}

		/// <summary>
		/// Subscribes to trigger notifications with a buffer large enough for the biggest trigger
		/// group. For example, groups with 2 and 5 trigger sets use GetBufferSize(5). Without
		/// groups, or when every group has zero sets, nothing is registered and
		/// triggerNotificationHandle keeps its old value.
		/// </summary>
		internal void AddTriggerNotification()
		{
			if (this.triggerGroups.Count == 0)
				return;
			// the receive buffer must have the size for the maximum count of triggersamples in all groups
			int maxSamples = 0;
			foreach (SingleTriggerGroup trigGroup in this.triggerGroups.Values) 
			{
				if (trigGroup.SingleTriggerSets.Count > maxSamples)
					maxSamples = trigGroup.SingleTriggerSets.Count;
			}

			int resSize = TriggerNotificationHeader.GetBufferSize(maxSamples);
			// only if one ore TriggerGroups exist, then the notification is added to the server
			if(maxSamples>0)
			{
				this.triggerNotificationHandle = this.adsClient.AddDeviceNotification(ADSIGRP_TRIGGERNOTIFY, 0x00000000,
					new AdsStream(resSize), AdsTransMode.OnChange, 0, 0, null);
			}
		}

		// state progression ok
		public ClientChannel AddChannel(string channelName, ChannelDescription description, long sampleTime)
		{
			if (state != ScopeClientStates.CONNECTED)
				throw new ScopeClientException(ScopeClientErrorCode.ClientStateInvalid, state);

			// Everything from here to the end is inside the try whose catch calls
			// DisconnectServer, so any failure, including a wrong server state, drops the whole
			// connection and clears every channel.
			try {
				if (serverState != ScopeServerState.CONNECTED)
					throw new ScopeClientException(ScopeClientErrorCode.ServerStateInvalid, serverState);

				ClientChannel newChannel = null;

				switch (description.DataType) 
				{
					// BIT and BOOLEAN both become Boolean channels. DUMMY is rejected explicitly,
					// and any other type leaves newChannel null and is rejected below.
					case Scope2DataType.BIT:
						newChannel = new ClientChannel<Boolean>	(channelName, targetNetId, useLocalServer, description, sampleTime);
						break;
					case Scope2DataType.BOOLEAN:
						newChannel = new ClientChannel<Boolean>	(channelName, targetNetId, useLocalServer, description, sampleTime);
						break;
					case Scope2DataType.INT16:
						newChannel = new ClientChannel<Int16>	(channelName, targetNetId, useLocalServer, description, sampleTime);
						break;
					case Scope2DataType.INT32:
						newChannel = new ClientChannel<Int32>	(channelName, targetNetId, useLocalServer, description, sampleTime);
						break;
					case Scope2DataType.INT64:
						newChannel = new ClientChannel<Int64>	(channelName, targetNetId, useLocalServer, description, sampleTime);
						break;
					case Scope2DataType.SBYTE:
						newChannel = new ClientChannel<SByte>	(channelName, targetNetId, useLocalServer, description, sampleTime);
						break;
					case Scope2DataType.SINGLE:
						newChannel = new ClientChannel<Single>	(channelName, targetNetId, useLocalServer, description, sampleTime);
						break;
					case Scope2DataType.DOUBLE:
						newChannel = new ClientChannel<Double>	(channelName, targetNetId, useLocalServer, description, sampleTime);
						break;
					case Scope2DataType.UINT16:
						newChannel = new ClientChannel<UInt16>	(channelName, targetNetId, useLocalServer, description, sampleTime);
						break;
					case Scope2DataType.UINT32:
						newChannel = new ClientChannel<UInt32>	(channelName, targetNetId, useLocalServer, description, sampleTime);
						break;
					case Scope2DataType.UINT64:
						newChannel = new ClientChannel<UInt64>	(channelName, targetNetId, useLocalServer, description, sampleTime);
						break;
					case Scope2DataType.BYTE:
						newChannel = new ClientChannel<Byte>	(channelName, targetNetId, useLocalServer, description, sampleTime);
						break;
					case Scope2DataType.DUMMY:
						throw new ScopeClientException(ScopeClientErrorCode.DataTypeNotSupported, description.DataType);
				}

				if (newChannel == null)
					throw new ScopeClientException(ScopeClientErrorCode.ChannelInvalidDatatype, channelName);

				// add channel to client, server must be initialized first!
				channels.Add(newChannel);

				// add channel to server and receive index
				AdsStream writeStream = newChannel.Description.ToAdsStream();
				// The server answers with a 4-byte channel handle. Its value is later compared
				// with the handles embedded in server error codes and is written into bind and
				// release requests.
				AdsStream readStream = new AdsStream(4);
				try {
					adsClient.ReadWrite(ADSIGRP_ADDCHANNEL, 0x00000000, readStream, writeStream);
					newChannel.ServerHandle = BitConverter.ToInt32(((System.IO.MemoryStream)readStream).GetBuffer(), 0);
				}
				finally {
					readStream.Close();
					readStream.Dispose();
					writeStream.Close();
					writeStream.Dispose();
				}

				// maxSampleTime only grows. A channel with a smaller sample time leaves it
				// unchanged, and the first channel always sets it, since 0 counts as unset.
				if ((maxSampleTime <= 0) || (newChannel.RecordTimes.TargetSampleTime > maxSampleTime))
					maxSampleTime = newChannel.RecordTimes.TargetSampleTime;
				return newChannel;
			}
			catch(Exception ex) {
				// destroy server connection
				DisconnectServer();

				// Only the server errors for an unconnected target port and an unsupported data
				// type are mapped. Any other exception is rethrown as is after the disconnect.
				if (ex is AdsErrorException) {
	
					#region error evaluation
					AdsErrorException adsEx = (AdsErrorException)ex;
					// A nonzero parameter on a data type error is the ADS data type id, reported
					// through the exception. The parameter is extracted as in ConnectServer.
					if ((int)adsEx.ErrorCode >= 0x000000A0) {
						uint param = ((uint)adsEx.ErrorCode & 0xFFFFFF00) >> 16;
						ScopeServerErrorCode serverError = (ScopeServerErrorCode)((int)adsEx.ErrorCode & 0xFF);
						if (serverError == ScopeServerErrorCode.TargetPortNotConnected)
							throw new ScopeClientException(ScopeClientErrorCode.TargetNotConnected, 
								(targetNetId.ToString() + " Port: " + description.TargetPort.ToString()));
						else if (serverError == ScopeServerErrorCode.DataTypeNotSupported)
						{
							if (param != 0)
							{
								throw new ScopeClientException(ScopeClientErrorCode.DataTypeNotSupported, (AdsDatatypeId)(int)param);
							}
							else
							{
								throw new ScopeClientException(ScopeClientErrorCode.DataTypeNotSupported, "");
							}
						}
					}
					#endregion
				}

				throw ex;
			}
		}

		// state progression ok
		public void SetRecordMode(long recordTime)
		{
			// Sends the record times of all channels and the record length, switching the server
			// to RUNNING, or to REPLY in triggered single-shot mode. The call returns after the
			// matching status notification has arrived; a timeout or a different state drops the
			// connection.
			if (state != ScopeClientStates.CONNECTED)
				throw new ScopeClientException(ScopeClientErrorCode.ClientStateInvalid, state);
			if (serverState != ScopeServerState.CONNECTED)
				throw new ScopeClientException(ScopeClientErrorCode.ServerStateInvalid, serverState);

			if (channels.Count == 0)
				throw new ScopeClientException(ScopeClientErrorCode.NoElementConnected, "Channel");

			// The channels' RecordTimes are sent in the order of the channels list.
			List<ChannelRecordTimes> serverChannels = new List<ChannelRecordTimes>();
			foreach(ClientChannel channel in channels) {
				serverChannels.Add(channel.RecordTimes);
			}
			RunModeDescription runModeData = new RunModeDescription(recordTime, serverChannels.ToArray());
			AdsStream writeStream = runModeData.ToAdsStream();
			// The server returns the run start, record start and end times as three 8-byte values,
			// which are stored right away.
			byte[] readBuffer = new byte[24];	// 3*Int64
			AdsStream readStream = new AdsStream(readBuffer);

			// The event is reset and the requested state set before the write. A notification that
			// arrives while ReadWrite is still running then signals the AutoResetEvent, and the
			// later WaitOne sees it.
			serverStatusChanged.Reset();
			this.requestedServerState = (runMode == RunMode.TriggeredSingleShot) ? ScopeServerState.REPLY : ScopeServerState.RUNNING;

			try {
				// 8 s for the mode switch. The timeout drops to 5 s only on success; if ReadWrite
				// throws, 8000 ms stays set.
				adsClient.Timeout = 8000;
				adsClient.ReadWrite(ADSIGRP_RUNMODE, 0x00000000, readStream, writeStream);											
				adsClient.Timeout = 5000;
				ServerStatusTimes statusTimes = new ServerStatusTimes(readBuffer);

				runStartTime	= statusTimes.RunStartTime;
				recordStartTime = statusTimes.RecordStartTime;
				endTime			= statusTimes.EndTime;

			}
			catch (Exception ex) {
				if (ex is AdsErrorException) {
					
					#region error evaluation
					AdsErrorException adsEx = (AdsErrorException)ex;
					if ((int)adsEx.ErrorCode >= 0x000000A0) {
						uint param = ((uint)adsEx.ErrorCode & 0xFFFFFF00) >> 16;
						ScopeServerErrorCode serverError = (ScopeServerErrorCode)((int)adsEx.ErrorCode & 0xFF);
						// A nonzero parameter is a channel's server handle. The message names that
						// channel by symbol name or, for address-based channels, by index group
						// and offset in hex, e.g. "\"Speed\" (IdxGrp: 4020, IdxOff: 0010)".
						// ConnectNotSupported is the exception: there the parameter is a product
						// level.
						if (param != 0){
							if (serverError == ScopeServerErrorCode.ConnectNotSupported) {
								ScopeServerProductLevel productLevel = (ScopeServerProductLevel) ((ushort)param);
								throw new ScopeClientException(ScopeClientErrorCode.ServerInvalidProductLevel, productLevel);
							}
							ClientChannel channel = this.channels.Find(delegate(ClientChannel c)
							{
								return (c.ServerHandle == (long)param);
							});
							string infoMessage = "\"" + channel.Name + "\" (";
							if (channel.Description.SymbolBased == true) {
								infoMessage += channel.Description.AdsSymbolName + ")";
							}
							else {
								infoMessage += String.Format("IdxGrp: {0:X4}, IdxOff: {1:X4})",channel.Description.IndexGroup, channel.Description.IndexOffset);
							}
							switch(serverError){
								case ScopeServerErrorCode.SymbolnameNotFound:
									throw new ScopeClientException(ScopeClientErrorCode.SymbolnameNotFound, infoMessage);
								case ScopeServerErrorCode.InvalidaSampletime:
									throw new ScopeClientException(ScopeClientErrorCode.ChannelInvalidSampleTime, infoMessage);
								case ScopeServerErrorCode.AdsPortCommunicationError:
									throw new ScopeClientException(ScopeClientErrorCode.ChannelNotReachable, infoMessage);
								case ScopeServerErrorCode.ArrayTypeIsNotSupported:
									throw new ScopeClientException(ScopeClientErrorCode.ArrayTypeIsNotSupported, infoMessage);
								default:
									throw new ScopeClientException(ScopeClientErrorCode.ChannelInvalidParameter, infoMessage);
							}
						}
						// All server errors without a parameter that are not listed here end as
						// TimeOut "Unknown". Non-ADS exceptions, and ADS errors below 0xA0, are
						// rethrown unchanged by the throw below.
						if (serverError == ScopeServerErrorCode.FileSizeIsOverflow) {
							if(storeOnDisk)
								throw new ScopeClientException(ScopeClientErrorCode.ServerWorkfolderToSmall, this.workfolder);
							else
								throw new ScopeClientException(ScopeClientErrorCode.ServerOutOffMemory, "");
						}
						if (serverError == ScopeServerErrorCode.NoValidWorkfolder)
							throw new ScopeClientException(ScopeClientErrorCode.ServerWorkfolderNotFound, this.workfolder);
						if (serverError == ScopeServerErrorCode.TimeOut)
							throw new ScopeClientException(ScopeClientErrorCode.TimeOut, "Start running server!");
						// unknown timeout eg. pc or server reaktivation
						throw new ScopeClientException(ScopeClientErrorCode.TimeOut, "Unknown");
					}
					#endregion	
				}
				throw;
			}
			finally {
				readStream.Close();
				readStream.Dispose();
				writeStream.Close();
				writeStream.Dispose();
			}

			// The wait is 3000 ms plus the largest channel sample time in milliseconds. For
			// example, a maxSampleTime of 10,000,000 gives 3000 + 1000 = 4000 ms, so slow channels
			// get time for their first sample.
			if (!serverStatusChanged.WaitOne((serverStatusChangeTimeout + (int)(this.maxSampleTime/10000)),true)) {
				// destroy server connection
				DisconnectServer();
				throw new ScopeClientException(ScopeClientErrorCode.TimeOutOnServerStatus,"SetRecordMode");
			}
			// A signal only shows that the requested state was reported. The state is still
			// compared here, in case a later notification changed it before this check.
			if (serverState != this.requestedServerState) { // Trigerred singleshot needs no out of memory check
				// destroy server connection
				DisconnectServer();
				throw new ScopeClientException(ScopeClientErrorCode.ServerStateInvalid, serverState);
			}

			// recordLength is stored only after the server confirmed the new mode.
			recordLength = recordTime;
			this.State = (this.runMode == RunMode.TriggeredSingleShot) ?
				ScopeClientStates.REPLY : ScopeClientStates.RUNNING;
		}

		// state progression ok
		public void StartRecord(long starttime)
		{
			// Requires the client and server to be in RUNNING, with starttime between runStartTime
			// and endTime. For example, run start 1000 and end 5000 reject a start of 6000. The
			// local recordStartTime is set before the request is written.
			if (state != ScopeClientStates.RUNNING)
				throw new ScopeClientException(ScopeClientErrorCode.ClientInvalidParameter, state);
			if (serverState != ScopeServerState.RUNNING)
				throw new ScopeClientException(ScopeClientErrorCode.ServerStateInvalid, serverState);

			if (starttime < runStartTime || starttime > endTime)
				throw new ScopeClientException(ScopeClientErrorCode.TimeValueOutOffRange, String.Format("RunStartTime ({0}) > startRecord ({1}) > EndTime ({2})",runStartTime,starttime,EndTime));

			recordStartTime = starttime;
			// The request is the raw 8-byte start time in the machine's byte order.
			AdsStream writeStream = new AdsStream(BitConverter.GetBytes(starttime));
			serverStatusChanged.Reset();
			this.requestedServerState = ScopeServerState.RECORD;
			
			try {
				adsClient.Write(ADSIGRP_STARTRECORD, 0x00000000, writeStream);
			}
			finally {
				writeStream.Close();
				writeStream.Dispose();
			}

			// A missing RECORD confirmation leads to StopRecord at the current end time before the
			// timeout is reported.
			if (!serverStatusChanged.WaitOne(serverStatusChangeTimeout,true)) {
				StopRecord(endTime);
				throw new ScopeClientException(ScopeClientErrorCode.TimeOutOnServerStatus,"StartRecord");
			}
			if (serverState != this.requestedServerState) {
				// destroy server connection
				DisconnectServer();
				throw new ScopeClientException(ScopeClientErrorCode.ServerStateInvalid, serverState);
			}

			State = ScopeClientStates.RECORD;
		}

		// state progression ok
		public void StopRecord(long stopTime)
		{
			// If the server already ended the recording (auto stop, trigger stop or overload), no
			// stop request is sent. The client only moves to REPLY and, if the requested stop time
			// differs from the stored end time, runs a REPLY status sample with that stop time
			// through OnStatusNotification, which updates endTime and raises StatusTimesChanged.
			if (state == ScopeClientStates.AUTOSTOP || 
				state == ScopeClientStates.SERVERTRIGGERSTOP ||
				state == ScopeClientStates.OVERLOADSTOP)
			{
				// the server has already stopped the measurement for us
				State = ScopeClientStates.REPLY;
				if(stopTime != this.endTime)
				{
					// sync our status with the server
					this.OnStatusNotification(new StatusNotificationSample(ScopeServerState.REPLY,
						new ServerStatusTimes(this.runStartTime,this.recordStartTime,stopTime)));
				}
			}
			else if (state != ScopeClientStates.RECORD)
				throw new ScopeClientException(ScopeClientErrorCode.ClientStateInvalid, state);
			else if (serverState != ScopeServerState.RECORD)
				throw new ScopeClientException(ScopeClientErrorCode.ServerStateInvalid, serverState);
			else
			{
				// The normal stop: write the stop time, wait for the REPLY notification, and drop
				// the connection if the server reports another state. A timeout throws without
				// disconnecting.
				requestedServerState = ScopeServerState.REPLY;
				AdsStream writeStream = new AdsStream(BitConverter.GetBytes(stopTime));
				serverStatusChanged.Reset();
			
				try {
					adsClient.Write(ADSIGRP_STOPRECORD, 0x00000000, writeStream);
				}
				finally {
					writeStream.Close();
					writeStream.Dispose();
				}

				if (!serverStatusChanged.WaitOne(serverStatusChangeTimeout,true)) {
					throw new ScopeClientException(ScopeClientErrorCode.TimeOutOnServerStatus,"StopRecord");
				}

				if (serverState != this.requestedServerState) {
					// destroy server connection
					DisconnectServer();
					throw new ScopeClientException(ScopeClientErrorCode.ServerStateInvalid, serverState);
				}

				State = ScopeClientStates.REPLY;
			}
		}

		// state progression ok
		internal bool SaveData(FileStream fileStream, BackgroundWorker worker, DoWorkEventArgs e, ref float progress, float progressPerChannel)
		{
			// Copies every channel's recorded data from the server into fileStream. The file must
			// already start with a DataConfigFileHeader; its entries get their start offset and
			// size filled in and the header is written back at the end. Returns false, with
			// e.Cancel set, when the worker is cancelled, in which case the header is not
			// rewritten.
			if (state != ScopeClientStates.REPLY && 
				state != ScopeClientStates.AUTOSTOP)
				throw new ScopeClientException(ScopeClientErrorCode.ClientStateInvalid, state);
			if (serverState != ScopeServerState.REPLY) 
				throw new ScopeClientException(ScopeClientErrorCode.ServerStateInvalid, serverState);


			try {
				BinaryWriter channelWriter = new BinaryWriter(fileStream);
				fileStream.Position = 0;
				DataConfigFileHeader header = new DataConfigFileHeader(fileStream);
				// Data is appended after the header area, so writing the header back at position 0
				// later does not overwrite channel data.
				fileStream.Position = header.BufferSize;

				AdsStream adsStream = new AdsStream(SaveDataResponse.MaxBlockSize);
				AdsStream requestStream = new AdsStream(SaveDataRequest.BufferSize);
				foreach(ClientChannel channel in this.channels) {
					// check if cancelation pending, abort if yes
					if (worker.CancellationPending) {
						e.Cancel = true;
						return false;
					}

					// find channel info
					int info = -1;
					// The header entry is found by FileHandle. info stays -1 if no entry matches.
					for (int index = 0; index < header.Channels; index++) {
						if (header.ChannelInfos[index].Handle == channel.FileHandle) {
							info = index;
							break;
						}
					}

					adsStream.Position = 0;
					requestStream.Position = 0;
					SaveDataRequest	request = new SaveDataRequest(channel.ServerHandle, 0);
					request.ToStream(requestStream);
					try {
						adsClient.ReadWrite(ADSIGRP_FETCHDATA, 0x00000000, adsStream, requestStream);
					}
					catch (Exception){
						//adsClient.ReadWrite must echo AdsErrorCode.DeviceTimeOut
						//catching just for debugging purpose
						throw;
					}

					// Seeking to the end before taking the position records where this channel's
					// blocks start.
					fileStream.Seek(0, SeekOrigin.End);
					header.ChannelInfos[info].ChannelStart = channelWriter.BaseStream.Position;

					SaveDataResponse response = new SaveDataResponse(adsStream);
					channelWriter.Write(response.Data);
					// The first response tells how many blocks the channel has. Block 0 is already
					// written and blocks 1 to frameCount-1 are fetched in the loop.
					int frameCount = response.FrameCount;

					if (worker.CancellationPending) {
						e.Cancel = true;
						return false;
					}

					// Each block adds an equal share of this channel's progress. For example, a
					// progressPerChannel of 25 and 5 blocks add 5 per block, so the channel adds
					// 25 in total.
					float progressPerBlock = progressPerChannel / frameCount;
					progress += progressPerBlock;
					worker.ReportProgress((int)progress);

					for(int index = 1; index < frameCount; index++) {

						requestStream.Position = 0;
						adsStream.Position = 0;
						request = new SaveDataRequest(channel.ServerHandle, index);
						request.ToStream(requestStream);
						adsClient.ReadWrite(ADSIGRP_FETCHDATA, 0x00000000, adsStream, requestStream);
						response = new SaveDataResponse(adsStream);
						channelWriter.Write(response.Data);
						if (worker.CancellationPending) {
							e.Cancel = true;
							return false;
						}

						progress += progressPerBlock;
						worker.ReportProgress((int)progress);
					}

					// After the appends the position is at the end of the file, so the difference
					// is the number of bytes written for this channel.
					header.ChannelInfos[info].ChannelSize = fileStream.Position - header.ChannelInfos[info].ChannelStart;

					fileStream.Flush();
					adsStream.Flush();
					requestStream.Flush();
					GC.Collect();
				}

				// The header is written last, once every ChannelStart and ChannelSize is known.
				fileStream.Position = 0;
				header.ToStream(channelWriter);

				return true;
			}
			catch (Exception ex) {
				if (ex is AdsErrorException) {
					AdsErrorException adsEx = (AdsErrorException)ex;
					// If the parameter names a channel, a SaveDataError for that channel is
					// thrown; a parameterless internal error becomes ServerResponseError.
					// Everything else is rethrown unchanged.
					if ((int)adsEx.ErrorCode >= 0x000000A0) {
						uint param = ((uint)adsEx.ErrorCode & 0xFFFFFF00) >> 16;
						ScopeServerErrorCode serverError = (ScopeServerErrorCode)((int)adsEx.ErrorCode & 0xFF);
						if (param != 0) {
							ClientChannel channel = this.channels.Find(delegate(ClientChannel c)
							{
								return (c.ServerHandle == (long)param);
							});
							string infoMessage = "\"" + channel.Name + "\" (";
							throw new ScopeClientException(ScopeClientErrorCode.SaveDataError, channel);
						}
						if (serverError == ScopeServerErrorCode.InternError)
							throw new ScopeClientException(ScopeClientErrorCode.ServerResponseError, targetNetId);
					}
				}
				throw ex;
			}
		}
		/// <summary>
		/// Like SaveData, but for a sub-recording while the client is at least in RECORD. Every
		/// request is prefixed with the AdditionalRecordOutput, and there is no progress reporting
		/// or cancellation. SubsaveMutex serializes concurrent calls.
		/// </summary>
		internal bool SaveSubData(FileStream fileStream, AdditionalRecordOutput additionalRecOut)
		{
			SubsaveMutex.WaitOne();
			// The mutex is released by hand before these throws because the finally that releases
			// it only covers the try further down.
			if (state < ScopeClientStates.RECORD)
			{
				SubsaveMutex.ReleaseMutex();
				throw new ScopeClientException(ScopeClientErrorCode.ClientStateInvalid, state);
			}
			if (serverState < ScopeServerState.RECORD)
			{
				SubsaveMutex.ReleaseMutex();
				throw new ScopeClientException(ScopeClientErrorCode.ServerStateInvalid, serverState);
			}


			BinaryWriter channelWriter = new BinaryWriter(fileStream);
			fileStream.Position = 0;
			DataConfigFileHeader header = new DataConfigFileHeader(fileStream);
			fileStream.Position = header.BufferSize;

			AdsStream adsStream = new AdsStream(SaveDataResponse.MaxBlockSize);
			// 28 bytes for the AdditionalRecordOutput, the same size StartSubSave writes, followed
			// by the fetch request.
			AdsStream requestStream = new AdsStream(28 + SaveDataRequest.BufferSize);
			int storeTimeout = adsClient.Timeout;

			try {
				foreach(ClientChannel channel in this.channels) {
					// find channel info
					int info = -1;
					for (int index = 0; index < header.Channels; index++) {
						if (header.ChannelInfos[index].Handle == channel.FileHandle) {
							info = index;
							break;
						}
					}

					adsStream.Position = 0;
					requestStream.Position = 0;
					// The request is rebuilt from position 0 for each block, so the prefix is
					// always at the start.
					additionalRecOut.ToAdsStream(requestStream);
					SaveDataRequest request = new SaveDataRequest(channel.ServerHandle, 0);
					request.ToStream(requestStream);
					try {
						adsClient.ReadWrite(ADSIGRP_SUBFETCHDATA, 0x00000000, adsStream, requestStream);
					}
					catch(AdsErrorException ex)
					{
						// A client-side timeout doubles the timeout and retries the block once.
						// Doubling carries over within one call, so 5000 ms can become 10000 and
						// then 20000 ms; the finally restores the stored value.
						if(ex.ErrorCode == AdsErrorCode.ClientSyncTimeOut)
						{
							this.adsClient.Timeout = this.adsClient.Timeout*2;
							requestStream.Position = 0;
							adsStream.Position = 0;
							this.adsClient.ReadWrite(ADSIGRP_SUBFETCHDATA, 0x00000000, adsStream, requestStream);
						}
						else
							throw ex;
					}

					fileStream.Seek(0, SeekOrigin.End);
					header.ChannelInfos[info].ChannelStart = channelWriter.BaseStream.Position;

					SaveDataResponse response = new SaveDataResponse(adsStream);
					channelWriter.Write(response.Data);
					int frameCount = response.FrameCount;

					for(int index = 1; index < frameCount; index++) {

						requestStream.Position = 0;
						adsStream.Position = 0;
						additionalRecOut.ToAdsStream(requestStream);
						request = new SaveDataRequest(channel.ServerHandle, index);
						request.ToStream(requestStream);

						try {
							adsClient.ReadWrite(ADSIGRP_SUBFETCHDATA, 0x00000000, adsStream, requestStream);
						}
						catch(AdsErrorException ex)
						{
							if(ex.ErrorCode == AdsErrorCode.ClientSyncTimeOut)
							{
								this.adsClient.Timeout = this.adsClient.Timeout*2;
								adsStream.Position = 0;
								requestStream.Position = 0;
								this.adsClient.ReadWrite(ADSIGRP_SUBFETCHDATA, 0x00000000, adsStream, requestStream);
							}
							else
								throw ex;
						}
						response = new SaveDataResponse(adsStream);
						channelWriter.Write(response.Data);
					}

					header.ChannelInfos[info].ChannelSize = fileStream.Position - header.ChannelInfos[info].ChannelStart;

					fileStream.Flush();
					adsStream.Flush();
					requestStream.Flush();
					GC.Collect();
				}

				fileStream.Position = 0;
				header.ToStream(channelWriter);
			}
			catch (Exception ex) 
			{
				if (ex is AdsErrorException) 
				{
					AdsErrorException adsEx = (AdsErrorException)ex;
					if ((int)adsEx.ErrorCode >= 0x000000A0) 
					{
						uint param = ((uint)adsEx.ErrorCode & 0xFFFFFF00) >> 16;
						ScopeServerErrorCode serverError = (ScopeServerErrorCode)((int)adsEx.ErrorCode & 0xFF);
						if (param != 0) 
						{
							ClientChannel channel = this.channels.Find(delegate(ClientChannel c)
							{
								return (c.ServerHandle == (long)param);
							});
							string infoMessage = "\"" + channel.Name + "\" (";
							throw new ScopeClientException(ScopeClientErrorCode.SaveDataError, channel);
						}
						if (serverError == ScopeServerErrorCode.InternError)
							throw new ScopeClientException(ScopeClientErrorCode.ServerResponseError, targetNetId);
					}
				}
				throw ex;
			}
			finally
			{
				// Runs on success and failure alike: releases SubsaveMutex and the buffers and
				// restores the timeout changed by retries.
				this.SubsaveMutex.ReleaseMutex();
				requestStream.Dispose();
				adsStream.Dispose();
				if(this.adsClient != null)
					this.adsClient.Timeout = storeTimeout;
			}
			return true;
		}

		// state progression ok
		public int AddGroup(long ClientDataFrameTime, long ClientInfoFrameTime, long ClientSampleTime, long ClientSamplesPerFrame) {
			// Creates a client receive group and its server counterpart and returns the client
			// handle. The server handle is kept on the group to match incoming frames. The ordered
			// comparisons mean any state from RUNNING upward is accepted.
			if (state < ScopeClientStates.RUNNING)
				throw new ScopeClientException(ScopeClientErrorCode.ClientStateInvalid, state);
			if (serverState < ScopeServerState.RUNNING)
				throw new ScopeClientException(ScopeClientErrorCode.ServerStateInvalid, serverState);

			// The group enters receiveGroups before the server call.
			ReceiveSingleGroup receiveGroup = new ReceiveSingleGroup(this, ClientDataFrameTime, ClientSampleTime, ClientSamplesPerFrame, maxResolution);
			receiveGroups.Add(receiveGroup);

			// create send group description; the group's own handle is returned
			SendGroupDescription description = new SendGroupDescription(new SendFrameTimes(receiveGroup.Handle, ClientSampleTime, ClientSamplesPerFrame, ClientDataFrameTime, ClientInfoFrameTime));
			AdsStream writeStream = description.ToAdsStream();
			AdsStream readStream = new AdsStream(4);
			try {
				adsClient.ReadWrite(ADSIGRP_ADDGROUP, 0x00000000, readStream, writeStream);
				// The 4-byte reply is the server's group handle. The frame threads look groups up
				// by this value, not by the client handle.
				receiveGroup.ServerHandle = BitConverter.ToInt32(((System.IO.MemoryStream)readStream).GetBuffer(), 0);
			}
			finally {
				readStream.Close();
				readStream.Dispose();
				writeStream.Close();
				writeStream.Dispose();
			}
			// Callers get the client-side handle, which RemoveGroup(int) expects.
			return receiveGroup.Handle;
		}

		/// <summary>
		/// Releases the group's channel bindings, deletes the group on the server and then removes
		/// it locally. After a server reset it returns without doing anything, because the server
		/// no longer holds the group.
		/// </summary>
		internal void RemoveGroup(ReceiveSingleGroup delGroup) {
			if (state == ScopeClientStates.SERVERRESET)
				return;
				
			// The non-short-circuit & evaluates every comparison; the result is the same as with
			// &&.
			if ((state != ScopeClientStates.RUNNING) &
				(state != ScopeClientStates.RECORD) &
				(state != ScopeClientStates.AUTOSTOP) &
				(state != ScopeClientStates.REPLY))
				throw new ScopeClientException(ScopeClientErrorCode.ClientStateInvalid, state);

			if ((serverState != ScopeServerState.RUNNING) &
				(serverState != ScopeServerState.RECORD) &
				(serverState != ScopeServerState.REPLY)) 
				throw new ScopeClientException(ScopeClientErrorCode.ServerStateInvalid, serverState);

			// release all channel bindings first
			delGroup.ReleaseBindings();

			// then destroy group on server
			AdsStream writeStream = new AdsStream(4);
			// The request is the group's server handle alone.
			AdsBinaryWriter writer = new AdsBinaryWriter(writeStream);
			writer.Write(delGroup.ServerHandle);

			try {
				adsClient.Write(ADSIGRP_REMOVEGROUP, 0x00000000, writeStream);
			}
			finally {
				writeStream.Close();
				writer.Close();
				writeStream.Dispose();
			}

			// all done: remove group from list
			receiveGroups.Remove(delGroup);
		}

		/// <summary>
		/// Looks the group up by its client handle, the value AddGroup returned.
		/// </summary>
		public void RemoveGroup(int hGroup) {
			ReceiveSingleGroup delGroup = receiveGroups.Find(delegate(ReceiveSingleGroup rg)
			{
				return rg.Handle == hGroup;
			});
			RemoveGroup (delGroup);
		}

		/// <summary>
		/// The 8-byte request is the group's server handle followed by the channel's server handle,
		/// both as UInt32. Any state from RUNNING upward is accepted.
		/// </summary>
		internal void BindChannelToReceiveGroup(ReceiveSingleGroup rGroup, ClientChannel channel) {
			if (state < ScopeClientStates.RUNNING)
				throw new ScopeClientException(ScopeClientErrorCode.ClientStateInvalid, state);
			if (serverState < ScopeServerState.RUNNING)
				throw new ScopeClientException(ScopeClientErrorCode.ServerStateInvalid, serverState);

			AdsStream writeStream = new AdsStream(8);
			AdsBinaryWriter writer = new AdsBinaryWriter(writeStream);
			writer.Write((UInt32)rGroup.ServerHandle);
			writer.Write((UInt32)channel.ServerHandle);

			try {
				adsClient.Write(ADSIGRP_BINDCHANNELTOGROUP, 0x00000000, writeStream);
			}
			finally {
				writer.Close();
				writeStream.Close();
				writeStream.Dispose();
			}
			return;
		}

		/// <summary>
		/// Same 8-byte layout as the bind request. Silently returns after a server reset, like
		/// RemoveGroup.
		/// </summary>
		internal void ReleaseChannelFromReceiveGroup(ReceiveSingleGroup rgroup, ClientChannel channel) {
			if (state == ScopeClientStates.SERVERRESET)
				return;
				
			if ((state != ScopeClientStates.RUNNING) &
				(state != ScopeClientStates.RECORD) &
				(state != ScopeClientStates.AUTOSTOP) &
				(state != ScopeClientStates.REPLY))
				throw new ScopeClientException(ScopeClientErrorCode.ClientStateInvalid, state);

			if ((serverState != ScopeServerState.RUNNING) &
				(serverState != ScopeServerState.RECORD) &
				(serverState != ScopeServerState.REPLY)) 
				throw new ScopeClientException(ScopeClientErrorCode.ServerStateInvalid, serverState);


			AdsStream writeStream = new AdsStream(8);
			AdsBinaryWriter writer = new AdsBinaryWriter(writeStream);
			writer.Write((UInt32)rgroup.ServerHandle);
			writer.Write((UInt32)channel.ServerHandle);

			try {
				adsClient.Write(ADSIGRP_RELEASECHANNELFROMGROUP, 0x00000000, writeStream);
			}
			finally {
				writer.Close();
				writeStream.Close();
				writeStream.Dispose();
			}

			return;
		}

		// state progression ok
		internal void OrderData(ReqDisplayFrame requestFrame) {
			// Only queues the request and wakes OrderServerDataCallback, which does the ADS
			// exchange and delivers the response to the group. The caller therefore never waits on
			// the network.
			if (state < ScopeClientStates.RECORD)
				throw new ScopeClientException(ScopeClientErrorCode.ClientStateInvalid, state);

			if (serverState != ScopeServerState.RECORD && serverState != ScopeServerState.REPLY)
				throw new ScopeClientException(ScopeClientErrorCode.ServerStateInvalid, serverState);

			requestNotificationMutex.WaitOne();	// make it synchonised  mutex is not a resource
			ReqFrames.Enqueue(requestFrame);
			requestNotificationMutex.ReleaseMutex();
			orderDataRequest.Set();				// new request fires orderData
		}

		// state progression ok
		internal int AddDisplayNotification(int handle, long length) {
			if (state < ScopeClientStates.RUNNING)
				throw new ScopeClientException(ScopeClientErrorCode.ClientStateInvalid, state);
			if (serverState < ScopeServerState.RUNNING)
				throw new ScopeClientException(ScopeClientErrorCode.ServerStateInvalid, serverState);

			int index = handle;
			long bufferLength = length;
			// The group handle is passed as the index offset. OnNotification routes by comparing
			// against each group's DisplayNotificationHandle, so the returned handle is the value
			// that property has to hold.
			int notificationHandle = adsClient.AddDeviceNotification(ADSIGRP_ADDNOTIFICATION, index, 
				new AdsStream((int)bufferLength), AdsTransMode.Cyclic, 0, 0, null);

			return notificationHandle;
		}

		// state progression ok
		internal void DelDisplayNotification(int notificationHandle) {

			// Besides the states accepted by RemoveGroup, SERVERTRIGGERSTOP is allowed here, so
			// notifications can be removed after a server-side trigger stop.
			if (state == ScopeClientStates.SERVERRESET)
				return;

			if ((state != ScopeClientStates.RUNNING) &
				(state != ScopeClientStates.RECORD) &
				(state != ScopeClientStates.REPLY) &
				(state != ScopeClientStates.AUTOSTOP) &
				(state != ScopeClientStates.SERVERTRIGGERSTOP))
				throw new ScopeClientException(ScopeClientErrorCode.ClientStateInvalid, state);

			if ((serverState != ScopeServerState.RUNNING) &
				(serverState != ScopeServerState.RECORD) &
				(serverState != ScopeServerState.REPLY))
				throw new ScopeClientException(ScopeClientErrorCode.ServerStateInvalid, serverState);

			int handle = notificationHandle;
			// delete notification
			adsClient.DeleteDeviceNotification(handle);
		}

		// state progression ok
		internal void StartDisplay(DisplayModeDescription displayDescription) {
			// Sends the display settings as given. Accepted in RECORD or REPLY on the server, and
			// in any client state from RECORD upward.
			if (state < ScopeClientStates.RECORD)
				throw new ScopeClientException(ScopeClientErrorCode.ClientStateInvalid, state);
			
			if (serverState != ScopeServerState.RECORD && serverState != ScopeServerState.REPLY) 
				throw new ScopeClientException(ScopeClientErrorCode.ServerStateInvalid, serverState);

			AdsStream writeStream = displayDescription.ToAdsStream();
			try {
				adsClient.Write(ADSIGRP_STARTDISPLAY, 0x00000000, writeStream);
			}
			finally {
				writeStream.Close();
				writeStream.Dispose();
			}
		}

		// state progression ok
		public void StopDisplay(byte[] data) {
			// Unlike StartDisplay, this requires the server to be in RECORD; the caller's bytes
			// are sent unchanged.
			if (state < ScopeClientStates.RECORD)
				throw new ScopeClientException(ScopeClientErrorCode.ClientStateInvalid, state);
			if (serverState != ScopeServerState.RECORD)
				throw new ScopeClientException(ScopeClientErrorCode.ServerStateInvalid, serverState);

			AdsStream writeStream = new AdsStream(data);
			try {
				adsClient.Write(ADSIGRP_STOPDISPLAY, 0x00000000, writeStream);
			}
			finally {
				writeStream.Close();
				writeStream.Dispose();
			}
		}

		/// <summary>
		/// Runs for every ADS notification. It only parses and queues: status samples, trigger
		/// headers, info sets for non-live groups or info-sized samples, and full display frames
		/// for live groups. Each goes to its own queue and event. Any exception, including the
		/// unknown-handle one, is swallowed and the sample dropped.
		/// </summary>
		private void OnNotification(object sender, AdsNotificationEventArgs e)
		{
			try {
				if (sender != this.adsClient)	// sometimes old client events are also handled
					return;

				// A) notification of server status
				if (e.NotificationHandle == this.statusNotificationHandle) {
					// The sample is parsed from the stream's whole internal buffer, not from the
					// current position.
					StatusNotificationSample status = new StatusNotificationSample(((System.IO.MemoryStream)e.DataStream).GetBuffer());

					statusNotificationMutex.WaitOne();
					incommingStatusNotification.Enqueue(status);
					statusNotificationMutex.ReleaseMutex();
					statusNotification.Set();
				} else if (e.NotificationHandle == this.triggerNotificationHandle)
				{
					TriggerNotificationHeader trigHeader = new TriggerNotificationHeader(e.DataStream);
					if (trigHeader != null)
					{
						triggerNotificationMutex.WaitOne();
						incommingTriggerHeader.Enqueue(trigHeader);
						triggerNotificationMutex.ReleaseMutex();
						this.incommingTriggerNotification.Set();
					}
				}
				else {
	
					// find the receivegroup of the incomming frame
					ReceiveSingleGroup rGroup = receiveGroups.Find(delegate(ReceiveSingleGroup rg)
					{
						return rg.DisplayNotificationHandle == e.NotificationHandle;
					});
					if (rGroup == null)
						throw new ScopeClientException(ScopeClientErrorCode.UnkownNotification, e.NotificationHandle);
					// A live group can also get an info-sized sample; the length check sends that
					// to the info queue rather than parsing it as a display frame.
					if(!rGroup.Live || (e.Length == DisplayInfoSet.Size)) {
						infoNotificationMutex.WaitOne();
						NotifyInfos.Enqueue(new DisplayInfoSet(e.DataStream));
						infoNotificationMutex.ReleaseMutex();
						incommingDisplayInfoNotification.Set();
					}
					else {
						displayNotificationMutex.WaitOne();
						NotifyDisplayFrames.Enqueue(new ResDisplayFrame(e.DataStream));
						displayNotificationMutex.ReleaseMutex();
						incommingDisplayFrameNotification.Set();	
					}
				}
			}
			catch (Exception){
				// nothing to do: group is no more available, just discard the frame
			}
		}

		// helper function for checking and correcting time bounderies on receiving display frames
		//		RunStartTime <= RecordStartTime <= EndTime  
		private void CheckStatusTimesOnDisplayEvent(ServerStatusTimes statusTimes)
		{
			// Applies the same forward-only time rules as OnStatusNotification but raises no
			// event. For example, with recordStartTime 100, an incoming end time of 90 is ignored
			// and 150 is taken.
			bool change = false;			// stausnotification may occur
			// RunStartTime can be set once after a recording mode is initialized
			if (this.runStartTime < statusTimes.RunStartTime)
			{
				change = true;
				this.runStartTime = statusTimes.RunStartTime;
			}

			// RecordStartTime can be set during running measurement by calling addActiveTrigger or addRecord
			// it is possible to receive old status data: e.g. trigger reset after the addActiveTrigger response,
			// dont check again > tolerance cylce time error
			if (this.recordStartTime < statusTimes.RecordStartTime)
			{
				change = true;
				this.recordStartTime = statusTimes.RecordStartTime;
			}

			// EndTime is not available during running measurement. First received sample may update 
			if (this.endTime != statusTimes.EndTime && statusTimes.EndTime >= this.recordStartTime)
			{
				change = true;
				this.endTime = statusTimes.EndTime;
			}
		}

		// notification: server is changing status
		private void OnStatusNotification(StatusNotificationSample statusNotify) 
		{

			// rise a server state change event (e.g. to notify change on offline display buttons)
			bool change = false;			// stausnotification may occur
			// RunStartTime can be set once after a recording mode is initialized
			if (this.runStartTime < statusNotify.Times.RunStartTime)
			{
				// The time updates happen before the state handling so any state change listener
				// sees the new times.
				change = true;
				this.runStartTime = statusNotify.Times.RunStartTime;
			}

			// RecordStartTime can be set during running measurement by calling addActiveTrigger or addRecord
			if (this.recordStartTime < statusNotify.Times.RecordStartTime)
			{
				change = true;
				this.recordStartTime = statusNotify.Times.RecordStartTime;
			}

			// EndTime is not available during running measurement. First received sample may update 
			if (this.endTime != statusNotify.Times.EndTime && statusNotify.Times.EndTime >= this.recordStartTime)
			{
				change = true;
				this.endTime = statusNotify.Times.EndTime;
			}

			// Only an actual state change is handled. A change to the requested state completes
			// the waiting command; any other change comes from the server itself and is mapped to
			// a client state, which may start a reconnect on this thread.
			if (serverState != statusNotify.state) {
				// okay, we receive the change server status we have requested
				if (statusNotify.state == requestedServerState) {
					// serverState is updated before Set so the woken command sees the new value in
					// its comparison.
					serverState = statusNotify.state;
					this.serverStatusChanged.Set();
				}

				// the server changes the state without that the client has requested it
				else {
					// For REPLY, SERVERRESET, OVERLOADSTOP and UNEXPECTEDSTOP, the server state is
					// stored before the client state changes; the REPLY branch can run Reconnect,
					// which blocks this status thread.
					ScopeClientStates		oldstate = this.State;
					serverState = statusNotify.state;
					ScopeClientStates		newState;
					switch (serverState) {
						case ScopeServerState.CONNECTED:
							State = ScopeClientStates.CONNECTED;
							break;
						case ScopeServerState.POWERON:
							ChangeState(ScopeClientStates.SERVERRESET, targetNetId);
							break;
						case ScopeServerState.RECORD:
							State = ScopeClientStates.RECORD;
							break;
						case ScopeServerState.REPLY:
							// problem if event is received while expecting record event: command order is ousted
							// state machine cannot behave correctly
							// from now: let the command request method, which caused the server change, handle the change and sync the times

							// rise an event for the startTimeChanged
							if (change)
							{
								// The times event is raised before the state change to AUTOSTOP or
								// SERVERTRIGGERSTOP, and change is cleared so the check at the end
								// does not raise it twice.
								EventHandler<StatusTimesEventArgs> h = this.StatusTimesChanged;
								if (h != null)
								{
									change = false;
									h(this, new StatusTimesEventArgs(this.runStartTime, this.recordStartTime,this.endTime));
								}
							}

								// else autostop or server disconnect occured
								if (this.stopMode == StopMode.AutoStop)
									State = ScopeClientStates.AUTOSTOP;
								else
									State = ScopeClientStates.SERVERTRIGGERSTOP;

							break;
						case ScopeServerState.RUNNING:
							State = ScopeClientStates.RUNNING;
							break;
						case ScopeServerState.SERVERRESET:
							// If the client was already in REPLY, a reconnect that ends in REPLY
							// changes no state; otherwise listeners see SERVERROUTERSTOP followed
							// by the mapped state.
							if (oldstate == ScopeClientStates.REPLY)
							{
								newState = this.Reconnect();
								if (newState != ScopeClientStates.REPLY)
								{
									ChangeState(ScopeClientStates.SERVERROUTERSTOP, targetNetId);
									ChangeState(newState, targetNetId);	
								}
							}
							else
							{
								ChangeState(ScopeClientStates.SERVERROUTERSTOP, targetNetId);
								newState = Reconnect();
								ChangeState(newState, targetNetId);	
							}
							break;
						case ScopeServerState.OVERLOADSTOP:
							ChangeState(ScopeClientStates.OVERLOADSTOP, targetNetId);
							newState = Reconnect();
							ChangeState(newState, targetNetId);	
							break;
						case ScopeServerState.UNEXPECTEDSTOP:
							ChangeState(ScopeClientStates.UNEXPECTEDSTOP, targetNetId);
							newState = Reconnect();
							ChangeState(newState, targetNetId);	
							break;
						default:
							break;
					}
				}
			}
			// Times that changed without a matching state branch are reported here, for example an
			// end time update while still recording.
			if (change)
			{
				EventHandler<StatusTimesEventArgs> h = this.StatusTimesChanged;
				if (h != null)
				{
					h(this, new StatusTimesEventArgs(this.runStartTime, this.recordStartTime,this.endTime));
				}
			}

		}
	
		/// <summary>
		/// Only a router stop is acted on, and only once the client is connected. The recovery runs
		/// on the router-stop thread so this callback returns at once.
		/// </summary>
		private void adsClient_AmsRouterNotification(object sender, AmsRouterNotificationEventArgs e)
		{
			try
			{
				switch(e.State)
				{
					case AmsRouterState.Removed:
						break;

					case AmsRouterState.Start:
						// connection restored
						break;

					case AmsRouterState.Stop:
						// connection lost
						if ((state >= ScopeClientStates.CONNECTED))
						{
							// routerStopEvent starts Reconnect on RouterStopCallback's thread.
							routerStopEvent.Set();

							// if waiting for parameters then waiting master lock has to be released
							// because server confirmation will not appear because connection was lost
							incommingTriggerNotification.Set();
						}
						break;

					default:
						break;
				}
			}
			catch (Exception){
				// do nothing	
			}
		}
		#endregion

		#region Trigger Part
		//--------------------------------------------------------------------------------------

		internal void AddSingleTriggerGroup(SingleTriggerGroup singleTriggerGroup)
		{
			// Dictionary.Add throws on a duplicate SingleGroupHandle, so each trigger group can
			// only be registered once.
			this.triggerGroups.Add(singleTriggerGroup.SingleGroupHandle, singleTriggerGroup);
		}

		/// <summary>
		/// Sends every registered trigger group to the server in a fixed order by action: OnLeave,
		/// OnEnter, SingleOnEnter, ExtendedOnEnter, SequencePartOnEnter, SequenceFinalOnEnter,
		/// OnRestart. Groups with any other action are not sent. The first failed write drops the
		/// whole connection and rethrows.
		/// </summary>
		internal void SetTriggerMode()
		{
			if (this.triggerGroups.Count > 0)
			{
				List<SingleTriggerGroup> onLeaveEvents = new List<SingleTriggerGroup>();
				List<SingleTriggerGroup> onEnterEvents = new List<SingleTriggerGroup>();
				List<SingleTriggerGroup> singleEnterEvents = new List<SingleTriggerGroup>();
				List<SingleTriggerGroup> extendedEnterEvents = new List<SingleTriggerGroup>();
				List<SingleTriggerGroup> sequencePartEnterEvents = new List<SingleTriggerGroup>();
				List<SingleTriggerGroup> sequenceFinalEnterEvents = new List<SingleTriggerGroup>();
				List<SingleTriggerGroup> restartGroups = new List<SingleTriggerGroup>();

				List<SingleTriggerGroup> sortendGroups = new List<SingleTriggerGroup>();

				// sortymg the trigger according the the event action
				foreach(SingleTriggerGroup single in this.triggerGroups.Values) 
				{
					SingleTriggerGroup tgroup = (SingleTriggerGroup)single;

					// The action comes from the parent trigger group, so all single groups of one
					// parent land in the same bucket.
					switch (tgroup.ParentTriggerGroup.TriggerAction)
					{
						case TriggerEventAction.OnLeave:
							onLeaveEvents.Add(single);
							break;
						case TriggerEventAction.OnEnter:
							onEnterEvents.Add(single);
							break;
						case TriggerEventAction.OnRestart:
							restartGroups.Add(single);
							break;
						case TriggerEventAction.SingleOnEnter:
							singleEnterEvents.Add(single);
							break;
						case TriggerEventAction.ExtendedOnEnter:
							extendedEnterEvents.Add(single);
							break;
						case TriggerEventAction.SequencePartOnEnter:
							sequencePartEnterEvents.Add(single);
							break;
						case TriggerEventAction.SequenceFinalOnEnter:
							sequenceFinalEnterEvents.Add(single);
							break;


					}
				}
				// sorting the trigger for correct order in communication
				sortendGroups.AddRange(onLeaveEvents);
				// Within one bucket the groups keep the dictionary's enumeration order.
				sortendGroups.AddRange(onEnterEvents);
				sortendGroups.AddRange(singleEnterEvents);
				sortendGroups.AddRange(extendedEnterEvents);
				sortendGroups.AddRange(sequencePartEnterEvents);
				sortendGroups.AddRange(sequenceFinalEnterEvents);
				sortendGroups.AddRange(restartGroups);
				// bind the trigger
				foreach(SingleTriggerGroup single in sortendGroups) 
				{
					SingleTriggerGroup tgroup = (SingleTriggerGroup)single;
					// BindTriggerGroup
					try
					{
						// BindTrigger params: TGroup handle, 
						BindTriggerGroupSettings settings = new BindTriggerGroupSettings(tgroup.SingleGroupHandle, tgroup.SingleSettings);
						AdsStream stream = settings.ToAdsStream();
						this.adsClient.Write(ADSIGRP_SETTRIGGER,0x00000000, stream);
					}
					catch(Exception ex)
					{
						// Groups already sent are not removed on the server before disconnecting;
						// DisconnectServer handles the session as a whole.
						this.DisconnectServer();
						throw ex;

					}
				}
			}
		}


		/// <summary>
		/// Sends the trigger stop time to a server in RECORD. The client may be in any state from
		/// RECORD upward.
		/// </summary>
		internal void SetTriggerStopTime(TriggerActionTime trigActTime)
		{
			if (this.state < ScopeClientStates.RECORD)
				throw new ScopeClientException(ScopeClientErrorCode.ClientStateInvalid, this.state);
			if (this.serverState != ScopeServerState.RECORD)
				throw new ScopeClientException(ScopeClientErrorCode.ServerStateInvalid, serverState);

			AdsStream writeStream = trigActTime.ToAdsStream();
			try {
				this.adsClient.Write(ADSIGRP_SETTRIGGERSTOPTIME, 0x00000000, writeStream);
			}
			finally {
				writeStream.Close();
				writeStream.Dispose();
			}
		}
		#endregion

		#region subsave
		//--------------------------------------------------------------------------------------

		internal void StartSubSave(AdditionalRecordOutput additionalRecordOutput)
		{
			// Starts a sub-recording on the server. Client and server must both be exactly in
			// RECORD, unlike stop and remove, which accept later states too.
			if (state != ScopeClientStates.RECORD)
				throw new ScopeClientException(ScopeClientErrorCode.ClientStateInvalid, state);
			if (serverState != ScopeServerState.RECORD)
				throw new ScopeClientException(ScopeClientErrorCode.ServerStateInvalid, serverState);

			AdsStream writeStream = new AdsStream(28);
			additionalRecordOutput.ToAdsStream(writeStream);
			this.adsClient.Write(ADSIGRP_STARTSUBSAVE, 0x00000000, writeStream);
			writeStream.Close();
			writeStream.Dispose();
		}

		internal void StopSubSave(AdditionalRecordOutput additionalRecordOutput)
		{
			// Writes the same 28-byte AdditionalRecordOutput layout as StartSubSave. Any state
			// from RECORD upward is accepted.
			if (state < ScopeClientStates.RECORD)
				throw new ScopeClientException(ScopeClientErrorCode.ClientStateInvalid, state);
			if (serverState < ScopeServerState.RECORD)
				throw new ScopeClientException(ScopeClientErrorCode.ServerStateInvalid, serverState);

			AdsStream writeStream = new AdsStream(28);
			additionalRecordOutput.ToAdsStream(writeStream);
			this.adsClient.Write(ADSIGRP_STOPSUBSAVE, 0x00000000, writeStream);
			writeStream.Close();
			writeStream.Dispose();
		}

		/// <summary>
		/// Uses the same 28-byte request and state rules as StopSubSave.
		/// </summary>
		internal void RemoveSubSave(AdditionalRecordOutput additionalRecordOutput)
		{
			if (state < ScopeClientStates.RECORD)
				throw new ScopeClientException(ScopeClientErrorCode.ClientStateInvalid, state);
			if (serverState < ScopeServerState.RECORD)
				throw new ScopeClientException(ScopeClientErrorCode.ServerStateInvalid, serverState);

			AdsStream writeStream = new AdsStream(28);
			additionalRecordOutput.ToAdsStream(writeStream);
			this.adsClient.Write(ADSIGRP_REMOVESUBSAVE, 0x00000000, writeStream);
			writeStream.Close();
			writeStream.Dispose();
		}
		#endregion
	}
}
