/*
 * Combines trigger conditions from several channels into one trigger decision, then carries out
 * one configured action on the parent scope client. AddSingleTriggerSet sends each channel to a
 * per-client SingleTriggerGroup, subscribes to the new set's released event and appends the set to
 * an ordered list. When a set in that list fires, the handler folds the Released flags of all sets
 * in list order. If the result is true, RaiseEvent dispatches on triggerAction and then raises
 * TriggerReleasedEvent with the time the action returns. Several actions clear every set's
 * Released flag so the group can fire again.
 */
#region Using
using System;
using System.Collections.Generic;
using TwinCAT.Ads;
using TwinCAT.Scope2.Communications;
using TwinCAT.Scope2.Tools;
using System.Diagnostics;
#endregion

namespace TwinCAT.Scope2.ScopeClient
{
	public class TriggerGroup
	{
        #region Members
	    TcAdsScopeClient parentClient;
	    /// <summary>
	    /// One entry per target single client; AddSingleTriggerSet looks an entry up by its
	    /// TargetClient before creating a new one.
	    /// </summary>
	    List<SingleTriggerGroup> singleTriggerGroups;
		/// <summary>
		/// Flat list of all sets in the order they were added. Order matters because the combine
		/// fold uses the first entry as its seed and ignores that entry's CombineOption.
		/// </summary>
		List<TcAdsScopeClientSingleTriggerSet> singleTriggerSets;
		TriggerEventAction triggerAction;
		/// <summary>
		/// Used as a guard in StopClientTriggered and passed on to StopSubSave in
		/// ClientStopSubSave.
		/// </summary>
		long pretriggerTime = 0;
		/// <summary>
		/// Added to the stop time in StopClientTriggered and StopSubSaveTriggerd unless
		/// ChopPostTrigger is set.
		/// </summary>
		long posttriggerTime = 0;
		/// <summary>
		/// StopDisplayTriggered places the stop at trigger + DisplayWidth * (100 - percent) / 100.
		/// For example, a width of 1000 with 20 percent puts the stop 800 after the trigger.
		/// </summary>
		int preTriggerPercent = 20; // only used in dislay mode
		bool chopPostTrigger = false;
        bool chopPreTrigger;
        /// <summary>
        /// StartRecordTriggered starts recording only while this is true.
        /// </summary>
        bool starByTriggerArmed = false;
		long subSaveLength;
        AdditionalRecordOutput additionalRecordSet;
        ExecuteReportSettings reportSettings;
		public event System.EventHandler<TriggerReleasedEventArgs> TriggerReleasedEvent;
        #endregion Members

        #region ctor
		internal TriggerGroup(TcAdsScopeClient parentClient, TriggerEventAction triggerAction)
		{
			this.parentClient = parentClient;
			this.singleTriggerGroups = new List<SingleTriggerGroup>();
			this.singleTriggerSets = new List<TcAdsScopeClientSingleTriggerSet>();
			this.triggerAction = triggerAction;
		}
        #endregion ctor
        #region Properties
        internal TcAdsScopeClient ParentClient
        {
            get { return this.parentClient; }
        }
        internal List<SingleTriggerGroup> SingleTriggerGroups
        {
            get { return singleTriggerGroups; }
        }
        internal List<TcAdsScopeClientSingleTriggerSet> SingleTriggerSets
        {
            get { return singleTriggerSets; }
        }
        public TriggerEventAction TriggerAction
        {
            get { return triggerAction; }
        }
        public int PreTriggerPercent
        {
            get { return preTriggerPercent; }
            set { preTriggerPercent = value; }
        }
        /// <summary>
        /// Time before a trigger
        /// </summary>
        public long PretriggerTime
        {
            get { return pretriggerTime; }
            set { pretriggerTime = value; }
        }
        /// <summary>
        /// Time after Trigger
        /// </summary>
        public long PosttriggerTime
        {
            get { return posttriggerTime; }
            set { posttriggerTime = value; }
        }
        internal bool StartByTriggerArmed
        {
            get { return starByTriggerArmed; }
            set { starByTriggerArmed = value; }
        }
        public bool ChopPostTrigger
        {
            get { return chopPostTrigger; }
            set { chopPostTrigger = value; }
        }
        public bool ChopPreTrigger
        {
            get { return chopPreTrigger; }
            set { chopPreTrigger = value; }
        }
        /// <summary>
        /// [ms]
        /// </summary>
        public long SubSaveLength
        {
            get { return subSaveLength; }
            set { subSaveLength = value; }
        }
        public AdditionalRecordOutput AdditionalRecordSet
        {
            get { return additionalRecordSet; }
            set { additionalRecordSet = value; }
        }
        public ExecuteReportSettings ReportSettings
        {
            get { return reportSettings; }
            set { reportSettings = value; }
        }
        #endregion Properties
        #region Methods
        /// <summary>
        /// Throws if the channel is null or has no single client. Creates the client's
        /// SingleTriggerGroup on first use and returns the set that group creates. Each returned
        /// set is subscribed and added to the combined list, so it takes part in the fold.
        /// </summary>
        public TcAdsScopeClientSingleTriggerSet AddSingleTriggerSet(ClientChannel targetChannel, TriggerCombineOptions combineOption, TriggerReleaseOptions releaseOption, double threshold)
        {
            if (targetChannel == null)
                throw new ScopeClientException(ScopeClientErrorCode.ArgumentNull, this);
            // find the client for this channel or create new one
            TcAdsSingleScopeClient targetClient = parentClient.GetSingleClient(targetChannel);
            if (targetClient == null)
                throw new ScopeClientException(ScopeClientErrorCode.ChannelNotConnected, targetChannel);
            // find the decicated single trigger group or create new one
            SingleTriggerGroup singleTriggerGroup = singleTriggerGroups.Find(delegate(SingleTriggerGroup stg) { return (stg.TargetClient == targetClient); });
            if (singleTriggerGroup == null)
            {
                singleTriggerGroup = new SingleTriggerGroup(this, targetClient);
                singleTriggerGroups.Add(singleTriggerGroup);
            }
            TcAdsScopeClientSingleTriggerSet singleTrigger = singleTriggerGroup.AddSingleTriggerSet(targetChannel, combineOption, releaseOption, threshold);
            singleTrigger.SingleTriggerReleasedEvent += new EventHandler<SingleTriggerReleasedEventArgs>(singleTrigger_SingleTriggerReleasedEvent);
            singleTriggerSets.Add(singleTrigger);
            return singleTrigger;
        }
        /// <summary>
        /// Events from sets that are no longer in this group's list are ignored.
        /// </summary>
        void singleTrigger_SingleTriggerReleasedEvent(object sender, SingleTriggerReleasedEventArgs e)
        {
            try
            {
                if (singleTriggerSets.Contains(e.Releaser))
                {
                    bool allReleased = true; // initialise to ANDing
                    // Folds left to right with no precedence. For example, take A released, then B
                    // (AND) not released, then C (OR) released. The result goes true after A,
                    // false after B, then true after C, so the group fires.
                    for (int index = 0; index < singleTriggerSets.Count; index++)
                    {
                        TcAdsScopeClientSingleTriggerSet singleSet = singleTriggerSets[index];
                        if (index == 0)
                        {
                            // The first set's CombineOption has no effect here; its Released flag
                            // only seeds the result.
                            allReleased = singleSet.Released;
                        }
                        else if (singleSet.CombineOption == TriggerCombineOptions.ANDING)
                        {
                            allReleased &= singleSet.Released;
                        }
                        else
                        {
                            // An OR against a result that is already true stays true, so this set
                            // is skipped. Later AND sets are still checked; A, OR B, AND C with A
                            // released fires only when C is also released.
                            if (allReleased) continue;
                            allReleased |= singleSet.Released;
                        }
                    }
                    if (allReleased)
                    {
                        // Uses the timestamp of the set whose release completed the condition, not
                        // the earliest release.
                        long releaseTime = e.Timestamp;
                        RaiseEvent(releaseTime);
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the releasing set is reset after a failure; the other sets keep their
                // flags.
                if (e.Releaser != null)
                    e.Releaser.Released = false;
                Errorhandler(ex);
            }
        }
        /// <summary>
        /// Some actions shift the time before the event is raised. StopSubSave suppresses the event
        /// here because ClientStopSubSave raises it itself after a stop succeeds, possibly later on
        /// a pool thread.
        /// </summary>
        private void RaiseEvent(long releaseTime)
        {
            bool doRaiseEvent = true;
            switch (triggerAction)
            {
                case TriggerEventAction.StartRecord:
                    releaseTime = StartRecordTriggered(releaseTime);
                    break;
                case TriggerEventAction.StopClient:
                    releaseTime = StopClientTriggered(releaseTime);
                    break;
                case TriggerEventAction.ExecuteReport:
                    ExecuteReportTriggered();
                    break;
                case TriggerEventAction.StopDisplay:
                    releaseTime = StopDisplayTriggered(releaseTime);
                    break;
                case TriggerEventAction.StartDisplay:
                    StartDisplayTriggered(releaseTime);
                    break;
                case TriggerEventAction.StartSubSave:
                    StartSubSaveTriggerd(releaseTime);
                    break;
                case TriggerEventAction.StopSubSave:
                    doRaiseEvent = false;
                    StopSubSaveTriggerd(releaseTime);
                    break;
            }
            if (doRaiseEvent)
            {
                if (TriggerReleasedEvent != null)
                {
                    // Raised even when the action rejected the trigger and reset the flags, for
                    // example StartRecord when it is not armed.
                    TriggerReleasedEvent(this, new TriggerReleasedEventArgs(this, releaseTime));
                }
            }
        }
        #region Trigger Actions
        /// <summary>
        /// Moves the trigger back by the largest TargetSampleTime among the sets. For example, a
        /// trigger at 10000 with sample times 10 and 50 gives 9950. Recording starts only if armed
        /// and the shifted time is not before RunStartTime. Otherwise the flags are reset. On
        /// success they are left as they are.
        /// </summary>
        private long StartRecordTriggered(long triggerTime)
        {
            long maxTargetTime = 0;
            foreach (TcAdsScopeClientSingleTriggerSet singleSet in singleTriggerSets)
            {
                if (singleSet.TargetChannel.TargetSampleTime > maxTargetTime)
                    maxTargetTime = singleSet.TargetChannel.TargetSampleTime;
            }
            triggerTime -= maxTargetTime;
            if (StartByTriggerArmed && triggerTime >= parentClient.RunStartTime)
            { // StartRecord() called before RunStart
                parentClient.SetTriggerStartRecord(triggerTime);
            }
            else
            {
                foreach (TcAdsScopeClientSingleTriggerSet singleTrigger in singleTriggerSets)
                {
                    singleTrigger.Released = false;
                }
            }
            return triggerTime;
        }
        private long StopClientTriggered(long triggerTime)
        {
            // A trigger counts only in RECORD state, and only if ChopPreTrigger is set or the
            // trigger lies beyond RecordStartTime + pretriggerTime. For example, with a start at
            // 1000 and a pretrigger of 500, a trigger at 1400 is rejected and the flags reset,
            // while 1600 is accepted.
            if ((parentClient.State == ScopeClientStates.RECORD) &&
              (this.chopPreTrigger || (triggerTime > pretriggerTime + parentClient.RecordStartTime)))
            {// OK ! avoid stopping directly after starting
                long stoptime = triggerTime;
                // With a posttrigger of 300, a trigger at 1600 gives a stop at 1900.
                if (!ChopPostTrigger) stoptime += this.posttriggerTime;
                parentClient.AddTriggeredStopTime(stoptime);
            }
            else
            {
                foreach (TcAdsScopeClientSingleTriggerSet singleTrigger in singleTriggerSets)
                {
                    singleTrigger.Released = false;
                }
            }
            return triggerTime;
        }
        private long StopDisplayTriggered(long triggerTime)
        {
            // Depends on the enum ordering of ScopeClientStates. The flags below are reset whether
            // or not any stop time was added.
            if (parentClient.State >= ScopeClientStates.DISPLAY && triggerTime > parentClient.StartTime)
            {
                long stoptime;
                foreach (DisplayGroup disp in parentClient.DisplayGroups)
                {
                    stoptime = triggerTime + (long)(disp.DisplayWidth * (100 - this.preTriggerPercent) / 100f);
                    disp.AddTriggerTime(stoptime);
                }
            }
            foreach (TcAdsScopeClientSingleTriggerSet singleTrigger in singleTriggerSets)
            {
                singleTrigger.Released = false;
            }
            return triggerTime;
        }
        /// <summary>
        /// No state check: every display group's trigger time is reset, then the flags are cleared.
        /// </summary>
        private void StartDisplayTriggered(long triggerTime)
        {
            foreach (DisplayGroup disp in parentClient.DisplayGroups)
            {
                disp.ResetTriggerTime(triggerTime);
            }
            foreach (TcAdsScopeClientSingleTriggerSet singleTrigger in singleTriggerSets)
            {
                singleTrigger.Released = false;
            }
        }
        private void StartSubSaveTriggerd(long triggerTime)
        {
            // SubSaveLength is passed unchanged. The flags are reset right after the call.
            parentClient.StartSubSave(triggerTime, SubSaveLength);
            foreach (TcAdsScopeClientSingleTriggerSet singleTrigger in singleTriggerSets)
            {
                singleTrigger.Released = false;
            }
        }
        private void StopSubSaveTriggerd(long triggerTime)
        {
            // Outside RECORD the trigger is dropped and the group is re-armed.
            if (parentClient.State == ScopeClientStates.RECORD)
            {
                long stoptime = triggerTime;
                if (!ChopPostTrigger)
                {
                    stoptime += posttriggerTime;
                    // With a posttrigger, the stop, the event and the flag reset all run later on
                    // a thread-pool thread. With ChopPostTrigger they run synchronously on the
                    // caller's thread.
                    System.Threading.ThreadPool.QueueUserWorkItem(delegate(object obj)
                    {
                        this.ClientStopSubSave(stoptime);
                    });
                }
                else
                {
                    ClientStopSubSave(stoptime);
                }
            }
            else
            {
                foreach (TcAdsScopeClientSingleTriggerSet singleTrigger in singleTriggerSets)
                {
                    singleTrigger.Released = false;
                }
            }
        }
        /// <summary>
        /// Raises TriggerReleasedEvent only when StopSubSave reports true, but clears the flags
        /// either way. If an exception occurs, it is reported through Debug.Fail, false is returned
        /// and the flags stay set.
        /// </summary>
        private bool ClientStopSubSave(long stopTime)
        {
            try
            {
                bool stoped = parentClient.StopSubSave(stopTime, this.ChopPreTrigger, this.PretriggerTime);
                if (stoped)
                    if (TriggerReleasedEvent != null)
                    {
                        TriggerReleasedEvent(this, new TriggerReleasedEventArgs(this, stopTime));
                    }
                foreach (TcAdsScopeClientSingleTriggerSet singleTrigger in singleTriggerSets)
                {
                    singleTrigger.Released = false;
                }
                return stoped;
            }
            catch (Exception ex)
            {
                Debug.Fail(ex.Message, ex.ToString());
                return false;
            }
        }
        /// <summary>
        /// Only re-arms the group. RaiseEvent still raises TriggerReleasedEvent with the unshifted
        /// time.
        /// </summary>
        private void ExecuteReportTriggered()
        {
            foreach (TcAdsScopeClientSingleTriggerSet singleTrigger in singleTriggerSets)
            {
                singleTrigger.Released = false;
            }
        }
        #endregion Trigger Actions
        #region intern
        /// <summary>
        /// Debug.Fail calls are compiled only when DEBUG is defined, so release builds ignore
        /// handler errors silently.
        /// </summary>
        private void Errorhandler(Exception err)
        {
            Debug.Fail(err.Message, err.ToString());
        }
        /// <summary>
        /// Runs the configured action and event path for the given time without evaluating any
        /// trigger set.
        /// </summary>
        internal void ForceRaise(long endtime)
        {
            RaiseEvent(endtime);
        }
        /// <summary>
        /// Raises the event only; no action runs and no flags are reset.
        /// </summary>
        internal void RaiseReleased(long endtime)
        {
            if (TriggerReleasedEvent != null)
            {
                TriggerReleasedEvent(this, new TriggerReleasedEventArgs(this, endtime));
            }
        }
        /// <summary>
        /// Stop a subsave which was stopped with trigger Option stop=true
        /// </summary>
        /// <param name="endtime"></param>
        internal void StopSubSaveImmediatly(long endtime)
        {
            // Throws unless the action is StopSubSave. The stop ignores the group's pretrigger
            // settings by passing true and 0. The event is raised even if StopSubSave returns
            // false.
            if (this.triggerAction != TriggerEventAction.StopSubSave) throw new ScopeClientException(ScopeClientErrorCode.NoError, this);
            parentClient.StopSubSave(endtime, true, 0);
            foreach (TcAdsScopeClientSingleTriggerSet singleTrigger in singleTriggerSets)
            {
                singleTrigger.Released = false;
            }
            if (TriggerReleasedEvent != null)
            {
                TriggerReleasedEvent(this, new TriggerReleasedEventArgs(this, endtime));
            }
        }
        #endregion intern
        #endregion Methods
    }
	/// <summary>
	/// Carries the group that fired and the time its action produced; both are public fields.
	/// </summary>
	public class TriggerReleasedEventArgs : EventArgs
	{
		public  TriggerGroup Releaser;
		public long Timestamp;

		public TriggerReleasedEventArgs(TriggerGroup releaser, long timestamp)
		{
			this.Releaser   = releaser;
			Timestamp         = timestamp;
		}
	}

}
