/*
 * A trigger condition on the view side, later turned into a trigger set on the scope client. Each
 * settable property raises its own change event only when the new value differs. The channel is
 * tracked two ways, as a channel object and as an integer ident handle, and each keeps the other
 * in step: connecting a channel copies its handle and follows its handle changes, while setting a
 * handle looks up the matching channel in the parent scope. Once a parent group is assigned, the
 * trigger picks a default channel and drops a channel removed from the enabled list.
 * BindTriggerSet creates the client trigger set, and its Released state is then mirrored into
 * IsReleased.
 */
using System;

using System.Xml.Serialization;

using TwinCAT.Scope2.Communications;
using TwinCAT.Scope2.Tools;
using TwinCAT.Scope2.ScopeClient;

namespace TwinCAT.Scope2.View.ScopeViewControlLib
{
    public class ScopeViewControlSingleTriggerSet : ITriggerSet
    {
        /// <summary>
        /// Stays null until BindTriggerSet runs with the trigger enabled and a channel connected;
        /// ManualSetReleased does nothing before that.
        /// </summary>
        private TcAdsScopeClientSingleTriggerSet clientTriggerSet;


        private ScopeViewControlTriggerGroup parentTriggerGroup;
        [XmlIgnore]
        public ScopeViewControlTriggerGroup ParentTriggerGroup
        {
            get { return parentTriggerGroup; }
            internal set
            {
                if (parentTriggerGroup != value)
                {
                    parentTriggerGroup = value;
                    OnParentTriggerGroupChanged();
                }
            }
        }
        public event EventHandler ParentTriggerGroupChanged;
        protected internal virtual void OnParentTriggerGroupChanged()
        {
            if (parentTriggerGroup != null)
            {
                // The subscription lets a channel removed from the enabled list clear
                // ConnectedChannel.
                parentTriggerGroup.ParentTriggerModule.ParentScope.EnabledChannels.ContentChanged += new EventHandler<EventList<ScopeViewControlChannel>.TCollection_Changed_EventArgs<ScopeViewControlChannel>>(EnabledChannels_ContentChanged);

                // A channel is chosen only when none is connected and the scope has at least one
                // enabled channel.
                if (connectedChannel == null &&
                    parentTriggerGroup.ParentTriggerModule.ParentScope.EnabledChannels.Count > 0)
                {
                    // no connected channel yet

                    if (connectedChannelHandle == 0)
                    {
                        // A handle of 0 means no channel is remembered, so the first enabled
                        // channel becomes the default.
                        ConnectedChannel = parentTriggerGroup.ParentTriggerModule.ParentScope.EnabledChannels[0];
                    }
                    else
                    {
                        // A nonzero handle, for example one copied in by the copy constructor
                        // while no parent existed, is matched against all channels, not only
                        // enabled ones; if none matches, ConnectedChannel stays null.
                        foreach (ScopeViewControlChannel c in parentTriggerGroup.ParentTriggerModule.ParentScope.Channels)
                        {
                            if (c.IdentHandle == connectedChannelHandle)
                            {
                                ConnectedChannel = c;
                                break;
                            }
                        }

                    }

                }
            }

            if (ParentTriggerGroupChanged != null)
            {
                ParentTriggerGroupChanged(this, EventArgs.Empty);
            }
        }

        private void EnabledChannels_ContentChanged(object sender, EventList<ScopeViewControlChannel>.TCollection_Changed_EventArgs<ScopeViewControlChannel> e)
        {
            foreach (ScopeViewControlChannel c in e.Removed)
            {
                // Setting null releases the handle subscription, but connectedChannelHandle keeps
                // the old value, because OnConnectedChannelChanged copies a handle only from a
                // non-null channel.
                if (c == connectedChannel) // It doesn't make sense anymore
                    ConnectedChannel = null;
            }
        }

        [XmlIgnore]
        public object Tag
        {
            get { return tag; }
            set
            {
                if (tag != value)
                {
                    tag = value;
                    OnTagChanged();
                }
            }
        }
        public event EventHandler TagChanged;
        object tag;
        protected internal virtual void OnTagChanged()
        {
            if (TagChanged != null)
            {
                TagChanged(this, EventArgs.Empty);
            }
        }

        private TriggerCombineOptions combineOption;
        public TriggerCombineOptions CombineOption
        {
            get { return combineOption; }
            set
            {
                if (combineOption != value)
                {
                    combineOption = value;
                    OnCombineOptionChanged();
                }
            }
        }
        public event EventHandler CombineOptionChanged;
        protected internal virtual void OnCombineOptionChanged()
        {
            if (CombineOptionChanged != null)
            {
                CombineOptionChanged(this, EventArgs.Empty);
            }
        }

        private string name;
        public string Name
        {
            get { return name; }
            set
            {
                if (name != value)
                {
                    name = value;
                    OnNameChanged();
                }
            }
        }
        public event EventHandler NameChanged;
        protected internal virtual void OnNameChanged()
        {
            if (NameChanged != null)
            {
                NameChanged(this, EventArgs.Empty);
            }
        }

        private ScopeViewControlChannel connectedChannel;
        [XmlIgnore]
        public ScopeViewControlChannel ConnectedChannel
        {
            get { return connectedChannel; }
            set
            {
                // Bindings must be released while connectedChannel still points at the old
                // channel, because ReleaseChannelBindings reads the field.
                if (connectedChannel != value)
                {
                    if (connectedChannel != null)
                        ReleaseChannelBindings();

                    connectedChannel = value;
                    OnConnectedChannelChanged();
                }
            }
        }


        public event EventHandler ConnectedChannelChanged;
        protected internal virtual void OnConnectedChannelChanged()
        {
            if (connectedChannel != null)
            {
                // The handle is written to the field directly, bypassing the
                // ConnectedChannelHandle setter, so no handle event fires and no channel lookup
                // starts from here.
                connectedChannelHandle = connectedChannel.IdentHandle;
                connectedChannel.IdentHandleChanged += new EventHandler(connectedChannel_IdentHandleChanged);
            }


            if (ConnectedChannelChanged != null)
            {
                ConnectedChannelChanged(this, EventArgs.Empty);
            }
        }

        private void ReleaseChannelBindings()
        {
            if (connectedChannel != null)
            {
                // Removing with a new delegate instance works because delegates compare equal when
                // they have the same target and method.
                connectedChannel.IdentHandleChanged -= new EventHandler(connectedChannel_IdentHandleChanged);
            }
        }

        private void connectedChannel_IdentHandleChanged(object sender, EventArgs e)
        {
            // Events from a channel that is no longer connected are ignored.
            if (sender == connectedChannel)
            {
                // Goes through the setter so ConnectedChannelHandleChanged fires; the lookup there
                // is skipped because the connected channel already reports the new handle.
                ConnectedChannelHandle = connectedChannel.IdentHandle;
            }
        }

        private int connectedChannelHandle;
        public int ConnectedChannelHandle
        {
            get { return connectedChannelHandle; }
            set
            {
                if (connectedChannelHandle != value)
                {
                    connectedChannelHandle = value;
                    OnConnectedChannelHandleChanged();
                }
            }
        }
        public event EventHandler ConnectedChannelHandleChanged;
        protected internal virtual void OnConnectedChannelHandleChanged()
        {
            if (parentTriggerGroup != null)
            {
                // The lookup runs only when no channel is connected or the connected one has
                // another handle. If no channel matches, the current channel stays connected even
                // though its handle now differs.
                if (connectedChannel == null ||
                    connectedChannel.IdentHandle != connectedChannelHandle)
                {
                    // With no parent group assigned nothing is resolved here;
                    // OnParentTriggerGroupChanged resolves the handle later.
                    foreach (ScopeViewControlChannel c in parentTriggerGroup.ParentTriggerModule.ParentScope.Channels)
                    {
                        if (c.IdentHandle == connectedChannelHandle)
                        {
                            ConnectedChannel = c;
                            break;
                        }
                    }

                }
            }

            if (ConnectedChannelHandleChanged != null)
            {
                ConnectedChannelHandleChanged(this, EventArgs.Empty);
            }
        }

        private TriggerReleaseOptions releaseOption;
        public TriggerReleaseOptions ReleaseOption
        {
            get { return releaseOption; }
            set
            {
                if (releaseOption != value)
                {
                    releaseOption = value;
                    OnReleaseOptionChanged();
                }
            }
        }
        public event EventHandler ReleaseOptionChanged;
        protected internal virtual void OnReleaseOptionChanged()
        {
            if (ReleaseOptionChanged != null)
            {
                ReleaseOptionChanged(this, EventArgs.Empty);
            }
        }

        private double threshold;
        public double Threshold
        {
            get { return threshold; }
            set
            {
                // Exact double comparison: setting NaN again still raises ThresholdChanged,
                // because NaN never equals itself.
                if (threshold != value)
                {
                    threshold = value;
                    OnThresholdChanged();
                }
            }
        }
        public event EventHandler ThresholdChanged;
        protected internal virtual void OnThresholdChanged()
        {
            if (ThresholdChanged != null)
            {
                ThresholdChanged(this, EventArgs.Empty);
            }
        }

        bool isReleased = false;
        [XmlIgnore]
        public bool IsReleased
        {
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
                IsReleasedChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// New triggers start enabled; a disabled trigger is skipped by BindTriggerSet.
        /// </summary>
        bool enabled = true;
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
        /// SortPriority has no change event and defaults to -1 in the constructor.
        /// </summary>
        int sortPriority;
        public int SortPriority
        {
            get { return sortPriority; }
            set { sortPriority = value; }
        }

        internal ScopeViewControlSingleTriggerSet()
        {
            combineOption = TriggerCombineOptions.None;
            releaseOption = TriggerReleaseOptions.None;
            // The static counter counts every instance, copies included, so the third trigger
            // created is named "Trigger 3"; the copy constructor then replaces its name with the
            // source's.
            TriggerCounter++;
            name = "Trigger " + TriggerCounter.ToString();
            sortPriority = -1;

            if (parentTriggerGroup != null && parentTriggerGroup.ParentTriggerModule.ParentScope.EnabledChannels.Count > 0)
                ConnectedChannel = parentTriggerGroup.ParentTriggerModule.ParentScope.EnabledChannels[0];
        }

        internal ScopeViewControlSingleTriggerSet(ITriggerSet iset)
            : this()
        {
            // Values are copied through the setters, so change events fire, but nothing has
            // subscribed yet. The handle is set while no parent exists, so the channel is looked
            // up only when ParentTriggerGroup is assigned.
            CombineOption = iset.CombineOption;
            ConnectedChannelHandle = iset.ConnectedChannelHandle;
            Enabled = iset.Enabled;
            Name = iset.Name;
            ReleaseOption = iset.ReleaseOption;
            Threshold = iset.Threshold;
            // SortPriority is written to the field directly, skipping the property.
            sortPriority = iset.SortPriority;


        }


        private void clientTriggerSet_ReleasedChanged(object sender, EventArgs e)
        {
            try
            {
                // Any exception from reading Released is swallowed, and IsReleased keeps its last
                // value.
                IsReleased = clientTriggerSet.Released;
            }
            catch (Exception)
            {
            }
        }

        internal void BindTriggerSet(TriggerGroup clientTriggerGroup)
        {
            if (enabled)
            {
                // Without a connected channel no client trigger set is created, and
                // clientTriggerSet keeps whatever it held before.
                if (connectedChannel != null)
                {
                    // do we have to calculate the offset ?
                    double adjustedThreshold = threshold;
                    ChannelStyle style = connectedChannel.Style;

                    // The threshold is entered in the channel's scaled units and is converted back
                    // to raw units as (threshold - Offset) / ScaleFactor. For threshold 10, offset
                    // 2 and scale factor 4 the client gets (10 - 2) / 4 = 2. When only the bit
                    // mask differs, the formula with scale 1 and offset 0 returns the threshold
                    // unchanged.
                    if (style.ScaleFactor != 1.0d ||
                        style.Offset != 0.0d ||
                        (style.CanUseBitMask && style.BitMask != 0xFFFFFFFFFFFFFFFF))
                    {
                        adjustedThreshold = threshold - style.Offset;
                        adjustedThreshold /= style.ScaleFactor;
                    }
                    clientTriggerSet = clientTriggerGroup.AddSingleTriggerSet(connectedChannel.ScopeClientChannel, combineOption, releaseOption, adjustedThreshold);
                    // From here on, the client's Released state is mirrored into IsReleased.
                    clientTriggerSet.ReleasedChanged += new EventHandler(clientTriggerSet_ReleasedChanged);
                }
            }
        }

        /// <summary>
        /// Force the trigger to true/false so we can test the effect of digital triggers!
        /// </summary>
        public void ManualSetReleased(bool released)
        {
            // Only works after BindTriggerSet has created the client trigger set.
            if (clientTriggerSet != null)
                clientTriggerSet.ManualSetReleased(released);

        }

        /// <summary>
        /// Starts at 0 and is shared by all instances, so the first trigger ever created is
        /// "Trigger 1".
        /// </summary>
        static int TriggerCounter = 0;
    }
}
