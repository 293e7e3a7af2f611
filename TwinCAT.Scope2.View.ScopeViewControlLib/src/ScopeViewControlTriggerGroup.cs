/*
 * Keeps the editable settings of one scope trigger group and mirrors them onto a client-side
 * TriggerGroup once BindToGroup has created it. Each property setter stores the value, raises its
 * own changed event and, for the timing and chop settings, also writes the value to the bound
 * client group. Pre/post trigger times and the sub-save length are checked by CheckPrePostSum
 * against the record time or against the other groups of the same parent module, and are rejected
 * with ScopeViewException. When the client group reports a trigger release, a SUBDISK action
 * writes a timestamped data file through the parent scope, and IsReleased pulses true and then
 * false. Trigger sets can only be added or removed while the parent scope is in CONFIG state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using TwinCAT.Ads;
using TwinCAT.PlugInFramework;
using TwinCAT.Scope2.ScopeClient;
using TwinCAT.Scope2.Communications;
using TwinCAT.Scope2.Tools;
using TwinCAT.Services;
using TwinCAT.Scope2.View.ScopeViewControlLib.Properties;

namespace TwinCAT.Scope2.View.ScopeViewControlLib
{
	/// <summary>
	/// Model representing one triggergroup
	/// </summary>
	public class ScopeViewControlTriggerGroup : ITriggerGroup, ICloneable
	{
		#region MemberVariables

		/// <summary>
		/// Client-side group created by BindToGroup; it stays null until then, so the On...Changed
		/// handlers only forward values to it when it is non-null.
		/// </summary>
		TriggerGroup	clientTriggerGroup;
		/// <summary>
		/// Shared by all instances and incremented by every constructor, including copies, to build
		/// the default title.
		/// </summary>
		static int		TriggerGroupCounter;
		/// <summary>
		/// Incremented before each sub-save and written as a four-digit number into its file name,
		/// so two files from the same second still get different names.
		/// </summary>
		uint			SubsaveCounter;

		TriggerModule	parentTriggerModule;


		List<ScopeViewControlSingleTriggerSet>	triggerSets;

		TriggerEventAction						triggerAction = TriggerEventAction.DISK;

		string title;

		bool isReleased;

		int triggerPrePercent = 0;

		long pretriggerTime = 0;

		long posttriggerTime = 0;

		bool unsavedChanges;

		private string comment;

		bool chopPostTrigger = true;

		bool chopPreTrigger = true;

		long subSaveLength = 600000000;

		/// <summary>
		/// Default target folder for StoreSubsave; the path is used here and is not pushed to the
		/// client group.
		/// </summary>
		string	subSavePath = ApplicationInfoService.Instance.CommonAppDataPath;

		bool enabled = true;

		int sortPriority;

		ExecuteReportSettings	reportSettings;

		#endregion

		#region Constructors
		internal ScopeViewControlTriggerGroup()
		{
			//Create TriggerSets list
			triggerSets	= new List<ScopeViewControlSingleTriggerSet>();
            
			//Create Titlestring
			TriggerGroupCounter ++;
			// Example: the third group created in the process gets the title "TriggerGroup 3"
			// unless a copy constructor overwrites it.
			title = "TriggerGroup " + TriggerGroupCounter.ToString();
			// -1 is the default priority for new groups; the copy constructor overwrites it with
			// the source's value.
			sortPriority = -1;
		}

		/// <summary>
		/// Copyconstructor
		/// </summary>
		/// <param name="igroup"></param>
		internal ScopeViewControlTriggerGroup(ITriggerGroup igroup)
			: this()
		{
			//Copy all values from interface
			title = igroup.Title;
			// Copied into the fields directly, so no changed events fire and no validation runs
			// for these values.
			this.triggerAction = igroup.TriggerAction;
			this.triggerPrePercent = igroup.TriggerPrePercent;
			this.pretriggerTime = igroup.PretriggerTime;
			this.posttriggerTime = igroup.PosttriggerTime;
			((ITriggerGroup)this).TriggerSets = igroup.TriggerSets;

			// These go through the property setters. With no parent module yet, CheckPrePostSum
			// always passes. A comment different from the current null value marks the copy as
			// UnsavedChanges.
			Comment = igroup.Comment;
			ChopPostTrigger = igroup.ChopPostTrigger;
			ChopPreTrigger = igroup.ChopPreTrigger;

			// The client group is not bound yet, so these fields are only read later, by
			// BindToGroup and StoreSubsave.
			subSavePath = igroup.SubSavePath;
			subSaveLength = igroup.SubSaveLength;

			enabled = igroup.Enabled;

			sortPriority = igroup.SortPriority;

			// The report settings reference is copied, not cloned.
			reportSettings = igroup.ReportSettings;
		}

		/// <summary>
		/// Create a new triggergroup 
		/// </summary>
		/// <param name="parentTriggerModule"></param>
		internal ScopeViewControlTriggerGroup(TriggerModule parentTriggerModule) : this()
		{
            // Goes through the setter so the RecordTimeChanged subscription and the trigger-set
            // parent links get set up.
            ParentTriggerModule = parentTriggerModule;
		}
		#endregion

		#region Properties

        /// <summary>
        /// Gets the ParentTriggerModule which stores this triggergroup
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public TriggerModule ParentTriggerModule
        {
            // XML-ignored, so a deserialized group has no parent until one is assigned here.
            get { return parentTriggerModule; }
            internal set
            {
                // Removes the handler from the old module's Operating before switching, so the old
                // scope no longer validates this group.
                if (parentTriggerModule != null)
                {
                    parentTriggerModule.ParentScope.Operating.RecordTimeChanged -= new EventHandler(Operating_RecordTimeChanged);
                }
                if (parentTriggerModule != value)
                {
                    parentTriggerModule = value;
                    // Subscribes to the new parent and re-links the trigger sets; a group with no
                    // parent has no record-time check.
                    OnParentTriggerModuleChanged();
                }
            }
        }
        public event EventHandler ParentTriggerModuleChanged;
        protected internal virtual void OnParentTriggerModuleChanged()
        {
            if (parentTriggerModule != null)
            {
                // From now on, every record-time change of the parent scope re-runs
                // CheckPrePostSum for this group.
                parentTriggerModule.ParentScope.Operating.RecordTimeChanged += new EventHandler(Operating_RecordTimeChanged);

                // make sure BindTriggerset changes the tigger-sets parent-triggergroup
                foreach (ScopeViewControlSingleTriggerSet ts in triggerSets)
                {
                    // Trigger sets added while the group had no parent (for example by the copy
                    // constructor) get their parent group here.
                    ts.ParentTriggerGroup = this;
                }
            }

            if (ParentTriggerModuleChanged != null)
            {
                ParentTriggerModuleChanged(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// The exception thrown here goes back to the code that raised RecordTimeChanged. This is
        /// how a record-time change that would be too short for this group's pre/post trigger is
        /// rejected.
        /// </summary>
        private void Operating_RecordTimeChanged(object sender, EventArgs e)
        {
            if (!CheckPrePostSum(pretriggerTime, chopPreTrigger, posttriggerTime, chopPostTrigger))
            {
                string errmsg = string.Format(TwinCAT.Scope2.View.ScopeViewControlLib.Properties.Resources.Exception_Message_InvalidPrePostTrigger, Title);
                // "\r" puts the hint on a new line of the same message.
                errmsg += "\rDisable or decrease Pre- and Post-trigger to set a smaller recordtime.";
                throw new ScopeViewException(errmsg);
            }
        }

        /// <summary>
        /// Gets the TriggerSets
        /// </summary>
        public ReadOnlyCollection<ScopeViewControlSingleTriggerSet> TriggerSets
        {
            // A read-only wrapper over the live list; callers cannot add or remove sets through it
            // and must use NewTriggerSet or DeleteTriggerSet.
            get { return triggerSets.AsReadOnly(); }
        }

        /// <summary>
        /// Set the desired triggeraction
        /// </summary>
        public TriggerEventAction TriggerAction
        {
            get { return triggerAction; }
            set
            {
                if (triggerAction != value)
                {
                    triggerAction = value;
                    // The new action is stored before the handler may ask the user questions, so
                    // the action changes whatever the user answers.
                    OnTriggerActionChanged();
                }
            }
        }
        public event EventHandler TriggerActionChanged;
        protected internal virtual void OnTriggerActionChanged()
        {
            // RING needs the scope's stop mode to be RING as well; the user is asked whether to
            // switch it.
            if (parentTriggerModule != null && triggerAction == TriggerEventAction.RING)
            {
                if (parentTriggerModule.ParentScope.Operating.StopMode != StopMode.RING)
                {
                    if (DialogResult.Yes == MessageBox.Show(
                        Properties.Resources.Message_Text_TriggerNeedRingbuffer,
                        Properties.Resources.Message_Caption_TriggerNeedRingbuffer,
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                    {
                        parentTriggerModule.ParentScope.Operating.StopMode = StopMode.RING;
                    }
                }
            }
            // REPORT needs run mode REQUEST; again the user decides whether to switch it, and the
            // action stays REPORT either way.
            if (parentTriggerModule != null && triggerAction == TriggerEventAction.REPORT)
            {
                if (parentTriggerModule.ParentScope.Operating.RunMode != RunMode.REQUEST)
                {
                    if (DialogResult.Yes == MessageBox.Show(
                        Properties.Resources.Message_Text_TriggerNeedTriggerStart,
                        Properties.Resources.Message_Caption_TriggerNeedTriggerStart,
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                    {
                        parentTriggerModule.ParentScope.Operating.RunMode = RunMode.REQUEST;
                    }
                }
            }

            if (TriggerActionChanged != null)
            {
                TriggerActionChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Set the desired  triggergroup title
        /// </summary>
        public string Title
        {
            get { return title; }
            set
            {
                if (title != value)
                {
                    title = value;
                    OnTitleChanged();
                }
            }
        }
        public event EventHandler TitleChanged;
        protected internal virtual void OnTitleChanged()
        {
            if (TitleChanged != null)
            {
                TitleChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Release the triggergroup manually when in triggerstate
        /// </summary>
        /// <remarks>Use property IsReleased to ask for release state</remarks>
        [System.Xml.Serialization.XmlIgnore]
        public bool IsReleased
        {
            // A momentary pulse: the setter raises the event and the handler resets the flag right
            // away, so readers outside the event almost always see false.
            get { return isReleased; }
            set
            {
                if (isReleased != value)
                {
                    isReleased = value;
                    OnIsReleasedChanged();
                }
            }
        }
        public event EventHandler IsReleasedChanged;
        protected internal virtual void OnIsReleasedChanged()
        {
            if (IsReleasedChanged != null)
            {
                // Subscribers see the true state here. The reset below re-enters the setter, which
                // raises IsReleasedChanged a second time with false. That nested call sets false
                // again, which equals the stored value, so the chain ends.
                IsReleasedChanged(this, EventArgs.Empty);
            }
            // immediately reset.
            IsReleased = false;
        }

        /// <summary>
        /// Set the desired pretrigger percent
        /// </summary>
        public int TriggerPrePercent
        {
            get { return triggerPrePercent; }
            set
            {
                if (triggerPrePercent != value)
                {
                    // Clamping happens after the inequality check. Example: with the value at 100,
                    // setting 150 passes the check, is clamped to 100, and the changed event still
                    // fires.
                    if (value < 0) value = 0;
                    if (value > 100) value = 100;
                    triggerPrePercent = value;
                    OnTriggerPrePercentChanged();
                }
            }
        }
        public event EventHandler TriggerPrePercentChanged;
        protected internal virtual void OnTriggerPrePercentChanged()
        {
            // Handle pre trigger percent change
            if (clientTriggerGroup != null) clientTriggerGroup.PreTriggerPercent = triggerPrePercent;

            if (TriggerPrePercentChanged != null)
            {
                TriggerPrePercentChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Set the numbero of 100ns racks used when pretrigger data is requested with TriggerAction=REPORT
        /// </summary>
        public long PretriggerTime
        {
            get { return pretriggerTime; }
            set
            {

				// Validation comes before the equality check and uses the current action and chop
				// flags. Even assigning the unchanged value can throw if another setting has since
				// made the combination invalid.
				if (!CheckPrePostSum(value, chopPreTrigger,posttriggerTime, chopPostTrigger))
					throw new ScopeViewException(string.Format(TwinCAT.Scope2.View.ScopeViewControlLib.Properties.Resources.Exception_Message_InvalidPrePostTrigger,title));

                if (pretriggerTime != value)
                {
                    pretriggerTime = value;
                    OnPretriggerTimeChanged();
                }
            }
        }
        public event EventHandler PretriggerTimeChanged;
        protected internal virtual void OnPretriggerTimeChanged()
        {
            if (clientTriggerGroup != null)
            {
                clientTriggerGroup.PretriggerTime = pretriggerTime;
            }

            if (PretriggerTimeChanged != null)
            {
                PretriggerTimeChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Set the numbero of 100ns racks used when posttrigger data is requested with TriggerAction=REPORT
        /// </summary>
        /// <remarks>
        /// </remarks>
        public long PosttriggerTime
        {
            get { return posttriggerTime; }
            set
            {
				// Checks the new post-trigger time against the stored pre-trigger time; see
				// CheckPrePostSum for the rule of each action.
				if (!CheckPrePostSum(pretriggerTime, chopPreTrigger,value, chopPostTrigger))
					throw new ScopeViewException(string.Format(TwinCAT.Scope2.View.ScopeViewControlLib.Properties.Resources.Exception_Message_InvalidPrePostTrigger,title));
        
				if (posttriggerTime != value)
                {
                    posttriggerTime = value;
                    OnPosttriggerTimeChanged();
                }
            }
        }
        public event EventHandler PosttriggerTimeChanged;
        protected internal virtual void OnPosttriggerTimeChanged()
        {

            if (clientTriggerGroup != null)
            {
                clientTriggerGroup.PosttriggerTime = posttriggerTime;
            }

            if (PosttriggerTimeChanged != null)
            {
                PosttriggerTimeChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the image of the current configuration is different from what is present in the client
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool UnsavedChanges
        {
            get { return unsavedChanges; }
            set
            {
                // Only real transitions raise the event, so setting true repeatedly notifies once.
                if (unsavedChanges != value)
                {
                    unsavedChanges = value;
                    OnUnsavedChangesChanged();
                }
            }
        }
        public event EventHandler UnsavedChangesChanged;
        protected internal virtual void OnUnsavedChangesChanged()
        {
            if (parentTriggerModule != null)
            {
               // Only the dirty state is passed up. Clearing the flag here never clears the parent
               // module's flag.
               if (unsavedChanges) parentTriggerModule.UnsavedChanges = true;
            }

            if (UnsavedChangesChanged != null)
            {
                UnsavedChangesChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the Comment
        /// </summary>
        public string Comment
        {
            get { return comment; }
            set
            {
                if (comment != value)
                {
                    comment = value;
                    OnCommentChanged();
                }
            }
        }
        public event EventHandler CommentChanged ;
        protected internal virtual void OnCommentChanged()
        {
            // A comment change alone marks the group as dirty, which in turn marks a parent module
            // as dirty.
            UnsavedChanges = true;
            if (CommentChanged != null)
            {
                CommentChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the ChopPostTrigger switch
        /// </summary>
        public bool ChopPostTrigger
        {
            get { return chopPostTrigger; }
            set
            {
				// The chop flags take part in the check because a chopped part adds nothing to the
				// duration. Clearing a chop flag can therefore make an otherwise valid setting
				// fail.
				if (!CheckPrePostSum(pretriggerTime, chopPreTrigger,posttriggerTime, value))
					throw new ScopeViewException(string.Format(TwinCAT.Scope2.View.ScopeViewControlLib.Properties.Resources.Exception_Message_InvalidPrePostTrigger,title));

				if (chopPostTrigger != value)
                {
                    chopPostTrigger = value;
                    OnChopPostTriggerChanged();
                }
            }
        }
        public event EventHandler ChopPostTriggerChanged;
        protected internal virtual void OnChopPostTriggerChanged()
        {
            // Handle chopposttrigger change
            if (clientTriggerGroup != null)
            {
                clientTriggerGroup.ChopPostTrigger = chopPostTrigger;
            }

            if (ChopPostTriggerChanged != null)
            {
                ChopPostTriggerChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the ChopPreTrigger switch
        /// </summary>
        public bool ChopPreTrigger
        {
            get { return chopPreTrigger; }
            set
            {
                if (!CheckPrePostSum(pretriggerTime, value, posttriggerTime, chopPostTrigger))
					throw new ScopeViewException(string.Format(TwinCAT.Scope2.View.ScopeViewControlLib.Properties.Resources.Exception_Message_InvalidPrePostTrigger, title));
        
				if (chopPreTrigger != value)
                {
                    chopPreTrigger = value;
                    OnChopPreTriggerChanged();
                }
            }
        }
        public event EventHandler ChopPreTriggerChanged;
        protected internal virtual void OnChopPreTriggerChanged()
        {
            if (clientTriggerGroup != null)
            {
                // Reads the property rather than the field; both hold the same value here.
                clientTriggerGroup.ChopPreTrigger = ChopPreTrigger;
            }

            if (ChopPreTriggerChanged != null)
            {
                ChopPreTriggerChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the length of the sub save chunks
        /// </summary>
        public long SubSaveLength
        {
            get { return subSaveLength; }
            set
            {
                // Passes the new length as the record-time limit of the five-argument check. For a
                // NOTIFY group this is compared against the shortest SUBDISK duration in the
                // module. The four-argument overload passes Int64.MaxValue, which never fails that
                // NOTIFY comparison.
                if (!CheckPrePostSum(pretriggerTime, chopPreTrigger, posttriggerTime, chopPostTrigger, value))
                    throw new ScopeViewException(string.Format(
                        TwinCAT.Scope2.View.ScopeViewControlLib.Properties.Resources.Exception_Message_InvalidPrePostTrigger,
                        title
                    ));
                if (subSaveLength != value)
                {
                    subSaveLength = value;
                    OnSubSaveLengthChanged();
                }
            }
        }
        public event EventHandler SubSaveLengthChanged;
        protected internal virtual void OnSubSaveLengthChanged()
        {
            if (clientTriggerGroup != null)
            {
                clientTriggerGroup.SubSaveLength = subSaveLength;
            }

            if (SubSaveLengthChanged != null)
            {
                SubSaveLengthChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the path for SubSaves
        /// </summary>
        public string SubSavePath
        {
            get { return subSavePath; }
            set
            {
                // Changing the path does not touch the client group; only StoreSubsave reads it,
                // when the next release happens.
                if (subSavePath != value)
                {
                    subSavePath = value;
                    OnSubSavePathChanged();
                }
            }
        }
        public event EventHandler SubSavePathChanged;
        protected internal virtual void OnSubSavePathChanged()
        {
            if (SubSavePathChanged != null)
            {
                SubSavePathChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the Enabled
        /// </summary>
        public bool Enabled
        {
            get { return enabled; }
            set
            {
                if (enabled != value)
                {
                    enabled = value;
                    OnEnabledChanged();
                }
            }
        }
        public event EventHandler EnabledChanged;
        protected internal virtual void OnEnabledChanged()
        {
            if (EnabledChanged != null)
            {
                EnabledChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the SortPriority
        /// </summary>
        public int SortPriority
        {
            get
            {
                return this.sortPriority;
            }
            set
            {
                // Plain stored value with no changed event; it is copied by the copy constructor.
                this.sortPriority = value;
            }
        }

        public ExecuteReportSettings ReportSettings
        {
            get
            {
                return this.reportSettings;
            }
            set
            {
                this.reportSettings = value;
            }
        }

        #endregion

        #region ClientTriggerGroupHandler
        /// <summary>
        /// Handler for the client group's release notification. Exceptions from tracing, the action
        /// switch or sub-saving are all caught and dropped, so they never reach the client's event
        /// source.
        /// </summary>
        void clientTriggerGroup_TriggerReleasedEvent(object sender, TriggerReleasedEventArgs e)
        {
            try
            {
                // Trace source
                ScopeControlModule.ScopeControlTrace.TraceVerbose(String.Format("Triggergroup '{0}' released a '{1}'-Event at '{2}'!", title, triggerAction, DateTime.FromFileTime(e.Timestamp).ToString("hh:mm:ss.ff")));

                switch (triggerAction)
                {
                    case TriggerEventAction.DISK:
                        // Noop
                        break;
                    case TriggerEventAction.RING:
                        // Noop
                        break;
                    case TriggerEventAction.REPORT:
                        // Noop
                        break;
                    case TriggerEventAction.NOTIFY:
                        // Noop
                        break;
                    // Of the actions listed, only SUBDISK does work here: it writes the recorded
                    // data to a new file.
                    case TriggerEventAction.SUBDISK:
                        StoreSubsave(e.Timestamp);
                        break;
                    default:
                        break;
                }

                // Republishes the release through IsReleased only when the event comes from this
                // group's own bound client group.
                if (sender == clientTriggerGroup) { IsReleased = true; } // helps publishing
            }
            catch (Exception) { };
        }

        // Executes a subsave
        void StoreSubsave(long releaseTime)
        {
            // Counting before building the name makes the first file use (0001).
            SubsaveCounter++;

            // Convert timestamp into a date
            DateTime triggertime = DateTime.FromFileTime(releaseTime);

            String date = triggertime.ToShortDateString();
            // Overwrites the short-date string above with a fixed yyyyMMdd layout, so the name
            // does not depend on culture.
            date = String.Format("{0:d4}{1:d2}{2:d2}", triggertime.Year, triggertime.Month, triggertime.Day);
            String time = String.Format("{0:d2}h{1:d2}m{2:d2}s", triggertime.Hour, triggertime.Minute,triggertime.Second);

            // The name is built as path\ScopeTitle(NNNN)_yyyyMMdd_HHhMMmSSs plus the data-file
            // extension. Example: counter 7 and scope title "Scope" give "Scope(0007)_" followed
            // by the date and time parts. The path is joined with a backslash without checking for
            // a trailing one.
            String filename = subSavePath + String.Format("\\{0}({4:D4})_{1}_{2}{3}",
                parentTriggerModule.ParentScope.Title,
                date, time, ScopeViewControl.ScopeDataFileExtension, SubsaveCounter);

            // start async disk-saving
            parentTriggerModule.ParentScope.Operating.SaveSubDataAsync(filename);
        }

        #endregion

        #region Trigger set handling

        /// <summary>
        /// Creates new triggerset in this triggergroup
        /// </summary>
        /// <returns></returns>
        public ScopeViewControlSingleTriggerSet NewTriggerSet()
        {
            // Needs a parent module, and the root scope must be in CONFIG state; otherwise
            // ScopeStateException is thrown before anything is created.
            if (parentTriggerModule.ParentScope.State != ScopeViewControlStates.CONFIG) // root scope check
                throw new ScopeStateException(parentTriggerModule.ParentScope.State, ScopeViewControlStates.CONFIG);

            try
            {
                ScopeViewControlSingleTriggerSet triggerSet = new ScopeViewControlSingleTriggerSet();
                // The parent is set before adding, so the new set is linked to this group as soon
                // as it is in the list.
                triggerSet.ParentTriggerGroup = this;

                triggerSets.Add(triggerSet);

                UnsavedChanges = true;

                return triggerSet;
            }
            catch (Exception exc)
            {
                // Failures inside the try are shown to the user in a message box, and the caller
                // gets null instead of an exception.
                Errorhandler(exc);
            }

            return null;
        }

        /// <summary>
        /// Creates a new Set when there already is one as Interface
        /// </summary>
        /// <param name="triggerSet"></param>
        public ScopeViewControlSingleTriggerSet NewTriggerSet(ITriggerSet triggerSet)
        {
            if (parentTriggerModule.ParentScope.State != ScopeViewControlStates.CONFIG) // root scope check
                throw new ScopeStateException(parentTriggerModule.ParentScope.State, ScopeViewControlStates.CONFIG);

            try
            {
                // The new set is built from the ITriggerSet passed in; that object itself is not
                // stored in the list.
                ScopeViewControlSingleTriggerSet triggerSetTemp = new ScopeViewControlSingleTriggerSet(triggerSet);
                triggerSetTemp.ParentTriggerGroup = this;
                triggerSets.Add(triggerSetTemp);

                UnsavedChanges = true;

                return triggerSetTemp;
            }
            catch (Exception exc)
            {
                Errorhandler(exc);
            }

            return null;
        }

        /// <summary>
        /// Deletes a triggerset
        /// </summary>
        /// <param name="triggerSet"></param>
        /// <returns></returns>
        public bool DeleteTriggerSet(ScopeViewControlSingleTriggerSet triggerSet)
        {
            // Same CONFIG-state precondition as creation. Returns false when the set is not in
            // this group or when an error was shown.
            if (parentTriggerModule.ParentScope.State != ScopeViewControlStates.CONFIG) // root scope check
                throw new ScopeStateException(parentTriggerModule.ParentScope.State, ScopeViewControlStates.CONFIG);

            try
            {
                if (triggerSets.Contains(triggerSet))
                {
                    triggerSets.Remove(triggerSet);
                    return true;
                }
            }
            catch (Exception exc)
            {
                Errorhandler(exc);
                return false;
            }
            return false;
        }

        #endregion

        #region internal functions

        /// <summary>
        /// Bind to client triggergroup
        /// </summary>
		internal void BindToGroup()
		{
		    // A disabled group creates no client group, so its setting changes are never forwarded
		    // and it never gets release events.
		    if (enabled)
		    {
		        // The client group is created with the current action. Changing TriggerAction
		        // later does not change the client group created here.
		        clientTriggerGroup = parentTriggerModule.ParentScope.ScopeClient.AddTriggerGroup(this.triggerAction);

		        // The handler is attached before the settings are pushed, so a release during
		        // setup is already handled.
		        clientTriggerGroup.TriggerReleasedEvent += clientTriggerGroup_TriggerReleasedEvent;

		        clientTriggerGroup.PreTriggerPercent = triggerPrePercent;
		        clientTriggerGroup.PretriggerTime = pretriggerTime;
		        clientTriggerGroup.PosttriggerTime = posttriggerTime;

		        clientTriggerGroup.ChopPostTrigger = chopPostTrigger;
		        clientTriggerGroup.ChopPreTrigger = ChopPreTrigger;
		        clientTriggerGroup.SubSaveLength = subSaveLength;

		        foreach (ScopeViewControlSingleTriggerSet ts in triggerSets)
		        {
		            // Each trigger set binds its own conditions to the client group just created;
		            // this needs the sets to have this group as their parent.
		            ts.BindTriggerSet(clientTriggerGroup);
		        }
		    }
		}


		/// <summary>
		/// Resets the state of the triggersets
		/// </summary>
		internal void ResetTriggerStates()
		{
			// Clears only the release flags of the trigger sets; the group's own IsReleased resets
			// itself.
			foreach (ScopeViewControlSingleTriggerSet ts in triggerSets)
			{
				ts.IsReleased = false;
			}
		}


		/// <summary>
		/// Convenience overload with no record-time limit. For NOTIFY groups this overload
		/// therefore never fails, because no duration exceeds Int64.MaxValue.
		/// </summary>
		private bool CheckPrePostSum(long pretriggerTime, bool chopPreTrigger, long posttriggerTime, bool chopPostTrigger)
		{
            return CheckPrePostSum(pretriggerTime, chopPreTrigger, posttriggerTime, chopPostTrigger, Int64.MaxValue);
        }

        /// <summary>
        /// The rule depends on this group's current action and always passes when there is no
        /// parent module. Only the non-chopped parts count toward the duration. Example: pre 10
        /// unchopped, post 20 chopped gives a duration of 10.
        /// </summary>
        private bool CheckPrePostSum(long pretriggerTime, bool chopPreTrigger, long posttriggerTime, bool chopPostTrigger, long recordTime)
        {
            // some triggertypes need a additional check
            if ((parentTriggerModule != null)
                && (triggerAction == TriggerEventAction.RING))
            {
                // RING: the unchopped part must fit into the scope's record time. Example: a
                // duration of 10 passes with record time 10 and fails with record time 9.
                long duration = (chopPostTrigger) ? 0 : posttriggerTime;
                duration += (chopPreTrigger) ? 0 : pretriggerTime;

                // duration must be smaller than recordlength
                if (parentTriggerModule.ParentScope.Operating.RecordTime < duration) return false;
            }
            else if ((parentTriggerModule != null)
                && (triggerAction == TriggerEventAction.SUBDISK))
            {
                // SUBDISK: the duration must fit into the smallest SubSaveLength of all NOTIFY
                // groups in the same module, and into the recordTime argument.
                long duration = (chopPostTrigger) ? 0 : posttriggerTime;
                duration += (chopPreTrigger) ? 0 : pretriggerTime;

                foreach (ScopeViewControlTriggerGroup tg in ParentTriggerModule.TriggerGroups)
                {
                    if (tg.TriggerAction == TriggerEventAction.NOTIFY)
                        recordTime = (tg.SubSaveLength < recordTime) ? tg.SubSaveLength : recordTime;
                }
                if (recordTime < duration) return false;
            }
            else if ((parentTriggerModule != null)
                && (triggerAction == TriggerEventAction.NOTIFY))
            {
                // NOTIFY: subsave ends up as the shortest duration of the SUBDISK groups in the
                // module. 0 means none found, and a group with duration 0 is replaced by the next
                // one found.
                long subsave = 0;
                foreach (ScopeViewControlTriggerGroup tg in ParentTriggerModule.TriggerGroups)
                {
                    if (tg.TriggerAction == TriggerEventAction.SUBDISK)
                    {
                        // calculate duration
                        long duration = (tg.chopPostTrigger) ? 0 : tg.posttriggerTime;
                        duration += (tg.chopPreTrigger) ? 0 : tg.pretriggerTime;

                        // Example: SUBDISK durations 30 and 20 give subsave 20, so a recordTime of
                        // 19 fails and one of 20 passes.
                        subsave = (subsave == 0 || subsave > duration) ? duration : subsave;
                    }
                }
                if (recordTime < subsave) return false;
            }
            return true;
        }

		#endregion

		#region Helper functions
		private void Errorhandler(Exception err)
		{
			// The parent scope is the owner window of the message box, so this needs a parent
			// module.
			MessageBox.Show(parentTriggerModule.ParentScope,err.Message, Properties.Resources.Message_Caption_TriggerGroupError,
				MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
		#endregion

		#region ITriggerGroup Members

		List<ITriggerSet> ITriggerGroup.TriggerSets
		{
			get
			{
				// Each read returns a new list holding the same set objects, so changing the list
				// does not change the group.
				List<ITriggerSet> list = new List<ITriggerSet>();
				foreach(ITriggerSet t in  triggerSets)
				{
					list.Add(t);
				}
				return list;
			}
			set
			{
				// Appends copies of the given sets without clearing the existing ones, and does
				// not set their parent group; OnParentTriggerModuleChanged does that later.
				foreach (ITriggerSet t in value)
				{
					triggerSets.Add(new ScopeViewControlSingleTriggerSet(t));
				}
			}
		}


		#endregion



		#region ICloneable Members

		public object Clone()
		{
			// The copy gets new trigger-set objects but no parent module and no client binding,
			// and creating it raises TriggerGroupCounter.
			ScopeViewControlTriggerGroup triggerGroup = new ScopeViewControlTriggerGroup(this);
			return triggerGroup;
		}



		#endregion
	}
}
