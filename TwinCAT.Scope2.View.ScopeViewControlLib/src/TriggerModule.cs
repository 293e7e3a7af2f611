namespace TwinCAT.Scope2.View.ScopeViewControlLib
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows.Forms;
    using System.Xml.Serialization;
    using TwinCAT.Scope2.Communications;
    using TwinCAT.Scope2.Tools;

    /// <summary>
    /// Contains the trigger configuration
    /// </summary>
    public class TriggerModule : ITriggerModule
    {
        private ScopeViewControl parentScope;
        private List<ScopeViewControlTriggerGroup> triggerGroups;

        /// <summary>
        /// For Serialization
        /// </summary>
        internal TriggerModule()
        {
            this.triggerGroups = new List<ScopeViewControlTriggerGroup>();
        }
        /// <summary>
        /// For creating a trigger module based on another. Used when converting between scope modes
        /// </summary>
        /// <param name="imodule"></param>
        internal TriggerModule(ITriggerModule imodule)
            : this()
        {
            ((ITriggerModule)this).TriggerGroups = imodule.TriggerGroups;
        }
        /// <summary>
        /// For Initialize of Trigger framework in EventConfigDlg so that the GUI is able to read name from ParentScope.
        /// </summary>
        /// <param name="parent">The Scope that performs the parent-procedure</param>
        internal TriggerModule(ScopeViewControl parent)
            : this()
        {
            this.ParentScope = parent;
        }

        /// <summary>
        /// gets/sets the Scope that will be parent to the TriggerModule
        /// </summary>
        [XmlIgnore()]
        public ScopeViewControl ParentScope
        {
            get { return parentScope; }
            internal set
            {
                if (parentScope != value)
                {
                    // Only the old parent is unsubscribed here; subscribing the new one happens in
                    // OnParentScopeChanged, which runs after the field is updated.
                    if (parentScope != null)
                        parentScope.ScopeStateChanged -= new EventHandler<ScopeViewControlStateChangedEventArgs>(parentScope_ScopeStateChanged);

                    this.parentScope = value;

                    this.OnParentScopeChanged();
                }
            }
        }
        /// <summary>
        /// Eventhandler that does the trigger reset as it should happen in all trigger modules
        /// </summary>
        /// <param name="sender">The scope that raised the event</param>
        /// <param name="e">The state changed argument</param>
        private void parentScope_ScopeStateChanged(object sender, ScopeViewControlStateChangedEventArgs e)
        {
            try
            {
                // Resets on every state at or below CONNECTED, so this relies on the enum order of
                // ScopeViewControlStates; reordering its members changes which transitions clear
                // the trigger states.
                if (e.NewState <= ScopeViewControlStates.CONNECTED)
                {
                    foreach (ScopeViewControlTriggerGroup t in triggerGroups)
                        t.ResetTriggerStates();
                }
            }
            catch (Exception err)
            {
                // The exception is not rethrown, so a failing group leaves the groups after it in
                // the list unreset.
                Errorhandler(err);
            }
        }
        /// <summary>
        /// called when the parent changes
        /// </summary>
        protected internal virtual void OnParentScopeChanged()
        {
            if (this.parentScope != null)
            {
                // Each new parent gains one subscription here. Setting the same parent again is
                // filtered out by the setter, so no duplicate handler is added that way.
                this.parentScope.ScopeStateChanged += new EventHandler<ScopeViewControlStateChangedEventArgs>(parentScope_ScopeStateChanged);
                // Groups added before a parent existed, such as through the serialization
                // constructor or the interface setter, get their back reference here.
                foreach (ScopeViewControlTriggerGroup t in this.triggerGroups)
                    t.ParentTriggerModule = this;
            }
            if (this.ParentScopeChanged != null)
                this.ParentScopeChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// occurs whe the ParentScope property changes
        /// </summary>
        public event EventHandler ParentScopeChanged;


        bool unsavedChanges;
        /// <summary>
        /// Gets / sets if it has unsaved changes
        /// </summary>
        [XmlIgnore()]
        public bool UnsavedChanges
        {
            get { return this.unsavedChanges; }
            set
            {
                if (this.unsavedChanges != value)
                {
                    this.unsavedChanges = value;

                    OnUnsavedChangesChanged();
                }
            }
        }
        /// <summary>
        /// occurs when the UnsavedChanges property changes
        /// </summary>
        public event EventHandler UnsavedChangesChanged;
        /// <summary>
        /// called when the UnsavedChanges property changes
        /// </summary>
        protected internal virtual void OnUnsavedChangesChanged()
        {
            if (this.parentScope != null)
            {
                // Only a true value is pushed to the scope; clearing the flag here never clears
                // the scope's own flag.
                if (this.unsavedChanges)
                    parentScope.UnsafedChanges = true;
            }

            // The flag is copied down to every group in both directions, so saving the module also
            // marks its groups as saved.
            foreach (ScopeViewControlTriggerGroup g in this.triggerGroups)
                g.UnsavedChanges = unsavedChanges;

            if (this.UnsavedChangesChanged != null)
                UnsavedChangesChanged(this, EventArgs.Empty);
        }

        #region ITriggerModule Members
        /// <summary>
        /// returns a copy of the TriggerGroups List which cannot be changed
        /// </summary>
        /// <remarks>
        /// It returns TriggerGroups from a copy of the internal TriggerModules. This list cannot be changed. 
        /// This makes sure the internal lists are only changed by ScopeViewControl
        /// through method phase 2 and on.
        /// </remarks>
        public ReadOnlyCollection<ScopeViewControlTriggerGroup> TriggerGroups
        {
            // The wrapper is read-only but still sees later adds and removes on the internal list.
            get { return triggerGroups.AsReadOnly(); }
        }

        /// <summary>
        /// for creating a new TriggerGroup
        /// </summary>
        /// <returns></returns>
        public ScopeViewControlTriggerGroup NewTriggerGroup()
        {
            try
            {
                // parentScope is not checked for null, so calling this on a module without a
                // parent raises an exception that goes to Errorhandler, and the method returns
                // null.
                if (parentScope.State != ScopeViewControlStates.CONFIG)
                    throw new ScopeStateException(parentScope.State, ScopeViewControlStates.CONFIG);

                ScopeViewControlTriggerGroup triggergroup = new ScopeViewControlTriggerGroup(this);
                triggerGroups.Add(triggergroup);
                this.UnsavedChanges = true;
                return triggergroup;
            }
            catch (Exception err)
            {
                Errorhandler(err);
                // Callers get null instead of an exception when the scope is not in CONFIG or
                // creation fails.
                return null;
            }
        }
        /// <summary>
        /// for creating a new TriggerGroup
        /// </summary>
        /// <returns></returns>
        public ScopeViewControlTriggerGroup NewTriggerGroup(ITriggerGroup iTriggerGroup)
        {
            try
            {
                if (parentScope.State != ScopeViewControlStates.CONFIG)
                    throw new ScopeStateException(parentScope.State, ScopeViewControlStates.CONFIG);

                ScopeViewControlTriggerGroup triggergroup = new ScopeViewControlTriggerGroup(iTriggerGroup);
                triggerGroups.Add(triggergroup);
                this.UnsavedChanges = true;
                // The parent link is set after the add and the unsaved flag, so anything
                // UnsavedChanges triggers reaches the new group before its ParentTriggerModule
                // points here.
                triggergroup.ParentTriggerModule = this;
                return triggergroup;
            }
            catch (Exception err)
            {
                Errorhandler(err);
                return null;
            }
        }
        /// <summary>
        /// Removes a triggergroup
        /// </summary>
        /// <param name="removeGroup">the triggergroup to be removed</param>
        public void DeleteTriggerGroup(ScopeViewControlTriggerGroup removeGroup)
        {
            // Unlike NewTriggerGroup, this throws to the caller instead of showing a message, and
            // it does not set UnsavedChanges.
            if (parentScope.State != ScopeViewControlStates.CONFIG)
                throw new ScopeStateException(parentScope.State, ScopeViewControlStates.CONFIG);

            // A group that is not in the list is ignored, and its ParentTriggerModule is left
            // unchanged.
            if (triggerGroups.Contains(removeGroup))
            {
                triggerGroups.Remove(removeGroup);
                removeGroup.ParentTriggerModule = null;
            }
        }



        /// <summary>
        /// Gets the TriggerGroup list. readonly
        /// </summary>
        List<ITriggerGroup> ITriggerModule.TriggerGroups
        {
            get
            {
                // Returns a new list on each call, so adding to it never changes this module.
                List<ITriggerGroup> list = new List<ITriggerGroup>();
                foreach (ITriggerGroup g in this.triggerGroups)
                    list.Add(g);
                return list;
            }
            set
            {
                // The setter appends copies and never clears the list first. Assigning twice gives
                // duplicate groups, and the copies have no ParentTriggerModule until a parent
                // scope is set.
                foreach (ITriggerGroup g in value)
                {
                    this.triggerGroups.Add(new ScopeViewControlTriggerGroup(g));
                }
            }
        }
        #endregion


        internal void BindTrigger()
        {
            foreach (ScopeViewControlTriggerGroup g in this.triggerGroups)
            {
                g.BindToGroup();
            }
        }



        private void Errorhandler(Exception err)
        {
            ScopeControlModule.ScopeControlTrace.TraceError("Error in TriggerModule: ", err);
            // With a null ParentScope the message box has no owner window.
            MessageBox.Show(ParentScope, err.Message, Properties.Resources.Message_Caption_TriggerModuleError, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
