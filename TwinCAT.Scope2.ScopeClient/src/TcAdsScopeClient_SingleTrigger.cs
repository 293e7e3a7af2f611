using System;

using TwinCAT.Ads;
using TwinCAT.Scope2.Communications;

using TwinCAT.Ads.TypeSystem;
using TwinCAT.Scope2.Communications.Client;
using TwinCAT.Scope2.Communications.Scope;
using TwinCAT.Scope2.Tools;
using TwinCAT.Scope2.Communications.Client.Session;


namespace TwinCAT.Scope2.ScopeClient
{
    public class TcAdsScopeClientSingleTriggerSet
    {

        #region Static Member

        /// <summary>
        /// The static counter gives every trigger in the process its own handle, counting from 1
        /// upward; the increment has no lock.
        /// </summary>
        static uint SingleTriggerHandleCounter = 0;

        #endregion

        public event EventHandler<SingleTriggerReleasedEventArgs> SingleTriggerReleasedEvent;

        /// <summary>
        /// Kept so that the group can tell when the triggers have been released and recording can
        /// be stopped.
        /// </summary>
        private SingleTriggerGroup parentTriggerGroup;             //Need this value to automatic detect stop, for example if all trigger released automatic stop recording

        private ClientChannel targetChannel;
        private uint handle;

        //Settings
        private double threshold;
        private TriggerCombineOptions combineOption;
        private TriggerReleaseOptions releaseOption;

        private bool released;

        //GUI programing
        public event EventHandler ReleasedChanged;


        private BindSingleTriggerSettings bindTriggerSettings;
        private long releaseTime;
        #region Constructor


        internal TcAdsScopeClientSingleTriggerSet(
            SingleTriggerGroup parent,
            ClientChannel targetChannel,
            TriggerCombineOptions combineOption,
            TriggerReleaseOptions releaseOption,
            double threshold
            )
        {
            this.parentTriggerGroup = parent;
            this.targetChannel = targetChannel;

            this.combineOption = combineOption;
            this.releaseOption = releaseOption;
            this.threshold = threshold;

            this.releaseTime = 0;


            // The handle is taken before the bind settings are built, because they carry it
            // together with the channel's server handle.
            handle = ++SingleTriggerHandleCounter;

            this.bindTriggerSettings = new BindSingleTriggerSettings(
                this.handle,
                targetChannel.ServerHandle,
                releaseOption,
                threshold);

        }

        #endregion

        #region Properies

        /// <summary>
        /// The Parent(Manager) of this group instance
        /// </summary>
        internal SingleTriggerGroup ParentTriggerGroup { get { return parentTriggerGroup; } }


        public ClientChannel TargetChannel
        {
            get { return targetChannel; }
            internal set { targetChannel = value; }
        }

        public uint Handle { get { return handle; } }

        public double Threshold
        {
            get { return threshold; }
            internal set { threshold = value; }
        }

        public TriggerCombineOptions CombineOption
        {
            get { return combineOption; }
            internal set { combineOption = value; }
        }

        public TriggerReleaseOptions ReleaseOption
        {
            get { return releaseOption; }
            internal set { releaseOption = value; }
        }


        public bool Released
        {
            get { return released; }
            internal set
            {
                // Events fire only when the value really changes, so setting the same value again
                // raises nothing.
                if (this.released != value)
                {
                    released = value;
                    this.OnReleasedChanged();
                }
            }
        }

        /// <summary>
        /// This Event is for GUI used, 
        /// the Use of this method is supposed to 
        /// In InvokeRequired return value is false
        /// and runs on the same thread as Client's client data callback.
        /// </summary>
        protected internal virtual void OnReleasedChanged()
        {
            if (ReleasedChanged != null)
            {
                ReleasedChanged(this, EventArgs.Empty);
            }

            if (SingleTriggerReleasedEvent != null)
            {
                // The event carries the releaseTime that is stored when the event fires, so
                // ReleaseTime must be set before Released.
                SingleTriggerReleasedEvent(this, new SingleTriggerReleasedEventArgs(this, releaseTime));
            }
        }

        /// <summary>
        /// Internal Property which is called to 
        /// Acquire triggerSettings excute server binding
        /// </summary>
        internal BindSingleTriggerSettings BindTriggerSettings { get { return this.bindTriggerSettings; } }

        /// <summary>
        /// Internal Property which is called to 
        /// Get the release time passed by Scope Server
        /// </summary>
        internal long ReleaseTime { get { return releaseTime; } set { releaseTime = value; } }

        /// <summary>
        /// Manuelly select trigger , Scope will not check if the trigger
        /// is triggered
        /// </summary>
        /// <param name="released"></param>
        public void ManualSetReleased(bool released)
        {
            // The release time is taken from the client's EndTime when the chain of parent groups
            // reaches a client; otherwise the earlier ReleaseTime is kept.
            if (this.Released != released)
            {
                //Set the release Time
                if (this.ParentTriggerGroup != null)
                    if (this.ParentTriggerGroup.ParentTriggerGroup != null)
                        if (this.ParentTriggerGroup.ParentTriggerGroup.ParentClient != null)
                            this.ReleaseTime = this.ParentTriggerGroup.ParentTriggerGroup.ParentClient.EndTime;

                this.Released = released;
            }
        }

        #endregion
    }

    /// <summary>
    /// Carries the trigger that fired and the time at which it was released.
    /// </summary>
    public class SingleTriggerReleasedEventArgs : EventArgs
    {
        public TcAdsScopeClientSingleTriggerSet Releaser;
        public long Timestamp;

        public SingleTriggerReleasedEventArgs(TcAdsScopeClientSingleTriggerSet releaser, long timestamp)
        {
            Releaser = releaser;
            Timestamp = timestamp;
        }
    }

}
