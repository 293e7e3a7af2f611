/*
 * Holds the acquisition settings of one scope channel and turns them into a ChannelDescription
 * through Description. These settings are how samples are addressed on an ADS device (net id,
 * port, symbol name or index group and offset, file handle), plus data type, byte size, sample
 * time, oversampling, array scoping and task context mask. Most setters ignore an unchanged value;
 * when attached to a parent channel they may run a product feature check, require the owning scope
 * to be in CONFIG (some also accept CONNECTED), and often set UnsavedChanges before storing the
 * value and calling an overridable On...Changed method that raises the event. Several handlers
 * cascade: a data type change rebuilds the chart graph and recomputes the size, a symbol name with
 * a task marker sets Oversample and divides SampleTime, ForceOversampling and ArrayLength
 * recompute Oversample, and these plus IsArray recompute the size. Attaching a parent moves or
 * creates the channel's graph in the parent axis's chart.
 */
using System;
using System.Linq;
using TwinCAT.Ads;
using TwinCAT.Scope2.Communications;
using TwinCAT.Scope2.View.ScopeViewControlLib.Properties;
using System.Xml.Serialization;

namespace TwinCAT.Scope2.View.ScopeViewControlLib
{
    /// <summary>
    /// Acquisition of Channel (from TwinCAT.Base Ads or cached .ecs file)
    /// </summary>
    [Serializable]
    public class Acquisition : ICloneable, IScopeChannelAcquisition
    {
        /// <summary>
        /// Defaults for a fresh acquisition: the local AMS net id on port 801, local server,
        /// enabled, and a context mask of -1, which Description treats as no task context because
        /// it only applies masks above zero. Fields are written directly, so no change events fire
        /// and no state checks run; the field initializers also leave it symbol based with task
        /// sample time on and a sample time of 10000.
        /// </summary>
        public Acquisition()
        {
            this.amsNetId = AmsNetId.Local;
            this.targetPort = 801;
            this.useLocalServer = true;
            this.disabled = false;
            this.contextMask = -1;
        }

        /// <summary>
        /// Creates a new instance of this class with properties from a IScopeChannelAcquisition instance.
        /// </summary>
        public Acquisition(IScopeChannelAcquisition iaqi)
            : this()
        {
            // The net id goes through the string property, which builds a new AmsNetId from the
            // text; with no parent yet its state check is skipped. The remaining values are copied
            // straight into fields, so none of the change handlers run: a symbol name containing
            // "[T" is not reparsed here, and Oversample and SampleTime are taken as given.
            AmsNetIdString = iaqi.AmsNetIdString;
            isSymbolBased = iaqi.IsSymbolBased;            
            variableSize = iaqi.VariableSize;
            dataType = iaqi.DataType;
            fileHandle = iaqi.FileHandle;
            indexGroup = iaqi.IndexGroup;
            indexOffset = iaqi.IndexOffset;
            sampleTime = iaqi.SampleTime;
            symbolComment = iaqi.SymbolComment;
            oversample = iaqi.Oversample;
            symbolName = iaqi.SymbolName;
            targetPort = iaqi.TargetPort;            
            useLocalServer = iaqi.UseLocalServer;
            disabled = iaqi.Disabled;
            useTaskSampletime = iaqi.UseTaskSampletime;
            forceOversampling = iaqi.ForceOversampling;
            isArray = iaqi.IsArray;
            arrayLength = iaqi.ArrayLength;
            contextMask = iaqi.ContextMask;
            // Recomputes the size from the copied data type, array flag, forced oversampling and
            // array length and stores it through VariableSize, so the VariableSize copied above is
            // replaced by the derived value; an INT32 array of length 5 without forced
            // oversampling ends at 20 bytes whatever the source reported.
            SetVariableSize();
        }
        /// <summary>
        /// Attaching through the property rather than the field makes OnParentChannelChanged run,
        /// so the channel's graph is put into the parent's chart during construction, reinserting
        /// an existing graph or creating one for the current data type.
        /// </summary>
        internal Acquisition(ScopeViewControlChannel parent)
            : this()
        {
            ParentChannel = parent;
        }


        /// <summary>
        /// The current state of the ScopeView control.
        /// </summary>
        public ScopeViewControlStates ScopeState
        {
            // Walks channel, axis, chart and scope to read the owning scope's state; a detached
            // acquisition reports INVALID instead of failing on the null parent. The setters below
            // use the same chain to decide whether a change is allowed.
            get
            {
                if (this.parentChannel == null)
                    return ScopeViewControlStates.INVALID;
                return this.parentChannel.ParentAxis.ParentChart.ParentScope.State;
            }
        }

        /// <summary>
        /// Back-reference to the owning channel; while it is null every setter skips its scope
        /// state check, feature check and UnsavedChanges marking, though range and divisibility
        /// checks in SampleTime, ForceOversampling and ArrayLength still apply.
        /// </summary>
        private ScopeViewControlChannel parentChannel;
        /// <summary>
        /// The ScopeViewControlChannel object to which this acquisition instance belongs.
        /// </summary>
        /// <remarks>This is the parent of this current object. For internal use only.</remarks>
        [XmlIgnore]
        public ScopeViewControlChannel ParentChannel
        {
            get
            {
                return parentChannel;
            }
            internal set
            {
                // Only a real change reassigns and notifies; assigning the same channel again does
                // not rebuild the graph.
                if (parentChannel != value)
                {
                    parentChannel = value;
                    OnParentChannelChanged();
                }
            }
        }

        /// <summary>
        /// Internal notification raised after the parent changes and, when the new parent is
        /// non-null, after its graph has been rebuilt.
        /// </summary>
        internal event EventHandler ParentChannelChanged;

        /// <summary>
        /// On parent channel changed
        /// </summary>
        protected virtual void OnParentChannelChanged()
        {
            // A new non-null parent moves or creates the chart graph through NewGraph(false);
            // clearing the parent to null leaves the chart untouched and only raises the event.
            if (parentChannel != null)
            {
                NewGraph();
            }

            if (ParentChannelChanged != null)
            {
                ParentChannelChanged(this, EventArgs.Empty);
            }
        }

        private Scope2DataType dataType;
        /// <summary>
        /// The <see cref="TwinCAT.Scope2.Communications.Scope2DataType"/> of the symbol to scope.
        /// </summary>
        /// <remarks>This can be either set manually, or retrieved from an Ams device, by calling <see cref="ScopeViewControlChannel.UpdateByAmsSymbol"/></remarks>
        public Scope2DataType DataType
        {
            get
            {
                return dataType;
            }
            set
            {
                if (dataType != value)
                {
                    if (parentChannel != null)
                    {
                        // An attached acquisition accepts a type change only while the scope is in
                        // CONFIG or CONNECTED; in any other state ScopeStateException is thrown
                        // before the field is touched, so the old type stays in effect. The same
                        // two-state rule guards several setters below, while others accept only
                        // CONFIG.
                        if (parentChannel.ParentAxis.ParentChart.ParentScope.State != ScopeViewControlStates.CONFIG
                            && parentChannel.ParentAxis.ParentChart.ParentScope.State != ScopeViewControlStates.CONNECTED)
                            throw new ScopeStateException(
                                parentChannel.ParentAxis.ParentChart.ParentScope.State,
                                ScopeViewControlStates.CONFIG
                            );
                        // The owning channel is marked dirty before the new value is stored; a
                        // detached instance has nothing to mark.
                        parentChannel.UnsavedChanges = true;
                    }


                    dataType = value;
                    OnDataTypeChanged();
                }
            }
        }

        /// <summary>
        /// Occurs when this DataType property changes.
        /// </summary>
        public event EventHandler DataTypeChanged;

        /// <summary>
        /// On data type changed
        /// </summary>
        protected virtual void OnDataTypeChanged()
        {

            // A new data type needs a graph with a different value type, so NewGraph(true) drops
            // the existing graph and always creates a fresh one instead of reinserting the old
            // one. The size is recomputed afterwards through VariableSize, which raises
            // VariableSizeChanged when the size differs, before DataTypeChanged fires.
            if (parentChannel != null)
            {
                NewGraph(true);
            }

            SetVariableSize();

            if (DataTypeChanged != null)
            {
                DataTypeChanged(this, EventArgs.Empty);
            }
        }

        private uint indexGroup;

        /// <summary>
        /// The symbol IndexGroup (in case the TargetPort can also be accessed via AmsPort, instead of the NamedHandle <seealso cref="ScopeViewControlChannel.NamedHandle"/>).
        /// </summary>
        public uint IndexGroup
        {

            get
            {
                return indexGroup;
            }
            set
            {
                if (indexGroup != value)
                {
                    if (parentChannel != null)
                    {
                        // Addressing fields first go through the scope's feature check with the
                        // change name and the listed product levels, and only then through the
                        // state check, so either one can reject the change before the field is
                        // stored. IndexOffset, TargetPort and SymbolName use the same sequence.
                        parentChannel.ParentAxis.ParentChart.ParentScope.ValidateFeature(
                                "Change IndexGroup",
                                Scope2ProductLevel.Scope2_Base,
                                Scope2ProductLevel.Scope2_Standard,
                                Scope2ProductLevel.Scope2_Pro,
                                Scope2ProductLevel.Scope2_Server,
                                Scope2ProductLevel.Scope2_Developer
                                );
                        if (parentChannel.ParentAxis.ParentChart.ParentScope.State != ScopeViewControlStates.CONFIG
                            && parentChannel.ParentAxis.ParentChart.ParentScope.State != ScopeViewControlStates.CONNECTED)
                            throw new ScopeStateException(
                                parentChannel.ParentAxis.ParentChart.ParentScope.State,
                                ScopeViewControlStates.CONFIG
                                );
                        parentChannel.UnsavedChanges = true;
                    }
                    // Stored only after both checks pass; no size or graph work follows, only the
                    // event.
                    indexGroup = value;
                    OnIndexGroupChanged();
                }
            }
        }

        /// <summary>
        /// Occurs when the IndexGroup property changes.
        /// </summary>
        public event EventHandler IndexGroupChanged;

        /// <summary>
        /// On index group changed
        /// </summary>
        protected virtual void OnIndexGroupChanged()
        {
            if (IndexGroupChanged != null)
            {
                IndexGroupChanged(this, EventArgs.Empty);
            }
        }

        private uint indexOffset;

        /// <summary>
        /// The symbol IndexOffset (in case the TargetPort can also be accessed via AmsPort, instead of the NamedHandle <seealso cref="ScopeViewControlChannel.NamedHandle"/>).
        /// </summary>
        public uint IndexOffset
        {
            get
            {
                return indexOffset;
            }
            set
            {
                if (indexOffset != value)
                {
                    if (parentChannel != null)
                    {
                        // Same order as IndexGroup: feature check, then the CONFIG-or-CONNECTED
                        // state check, then the dirty flag.
                        parentChannel.ParentAxis.ParentChart.ParentScope.ValidateFeature(
                                "Change IndexOffset",
                                Scope2ProductLevel.Scope2_Base,
                                Scope2ProductLevel.Scope2_Standard,
                                Scope2ProductLevel.Scope2_Pro,
                                Scope2ProductLevel.Scope2_Server,
                                Scope2ProductLevel.Scope2_Developer
                                );
                        if (parentChannel.ParentAxis.ParentChart.ParentScope.State != ScopeViewControlStates.CONFIG
                            && parentChannel.ParentAxis.ParentChart.ParentScope.State != ScopeViewControlStates.CONNECTED)
                            throw new ScopeStateException(
                                parentChannel.ParentAxis.ParentChart.ParentScope.State,
                                ScopeViewControlStates.CONFIG
                                );
                        parentChannel.UnsavedChanges = true;
                    }

                    indexOffset = value;
                    OnIndexOffsetChanged();
                }
            }
        }

        /// <summary>
        /// Occurs when the IndexOffset property changes.
        /// </summary>
        public event EventHandler IndexOffsetChanged;

        /// <summary>
        /// On index offset changed
        /// </summary>
        protected virtual void OnIndexOffsetChanged()
        {
            if (IndexOffsetChanged != null)
            {
                IndexOffsetChanged(this, EventArgs.Empty);
            }
        }


        /// <summary>
        /// Set to 801 by the default constructor; Description passes it to all three
        /// ChannelDescription forms, symbol based or not.
        /// </summary>
        private int targetPort;

        /// <summary>
        /// Port of Ams target in case UseLocalServer is set to false.
        /// </summary>
        public int TargetPort
        {
            get
            {
                return targetPort;
            }
            set
            {
                if (targetPort != value)
                {
                    if (parentChannel != null)
                    {
                        parentChannel.ParentAxis.ParentChart.ParentScope.ValidateFeature(
                                "Change TargetPort",
                                Scope2ProductLevel.Scope2_Base,
                                Scope2ProductLevel.Scope2_Standard,
                                Scope2ProductLevel.Scope2_Pro,
                                Scope2ProductLevel.Scope2_Server,
                                Scope2ProductLevel.Scope2_Developer
                                );
                        if (parentChannel.ParentAxis.ParentChart.ParentScope.State != ScopeViewControlStates.CONFIG
                            && parentChannel.ParentAxis.ParentChart.ParentScope.State != ScopeViewControlStates.CONNECTED)
                            throw new ScopeStateException(
                                parentChannel.ParentAxis.ParentChart.ParentScope.State,
                                ScopeViewControlStates.CONFIG
                                );
                        parentChannel.UnsavedChanges = true;
                    }
                    targetPort = value;
                    OnTargetPortChanged();
                }
            }
        }

        /// <summary>
        /// Occurs when the TargetPort property changes.
        /// </summary>
        public event EventHandler TargetPortChanged;

        /// <summary>
        /// On target port changed
        /// </summary>
        protected virtual void OnTargetPortChanged()
        {
            if (TargetPortChanged != null)
            {
                TargetPortChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Byte size of one sample as sent in the channel description. It is normally derived by
        /// SetVariableSize, and Description overwrites the field for BIT8 from Oversample, so a
        /// value set by hand can be replaced on the next data type, array or oversampling change.
        /// </summary>
        private uint variableSize;

        /// <summary>
        /// The size of an instance of this symbol, in Bytes.
        /// </summary>
        public uint VariableSize
        {
            get
            {
                return variableSize;
            }
            set
            {
                if (variableSize != value)
                {
                    if (parentChannel != null)
                    {
                        // Same CONFIG-or-CONNECTED rule as DataType; because SetVariableSize
                        // writes through this setter, derived size changes also mark the channel
                        // dirty and raise VariableSizeChanged.
                        if (parentChannel.ParentAxis.ParentChart.ParentScope.State != ScopeViewControlStates.CONFIG
                            && parentChannel.ParentAxis.ParentChart.ParentScope.State != ScopeViewControlStates.CONNECTED)
                            throw new ScopeStateException(
                                parentChannel.ParentAxis.ParentChart.ParentScope.State,
                                ScopeViewControlStates.CONFIG
                                );
                        parentChannel.UnsavedChanges = true;
                    }
                    variableSize = value;
                    OnVariableSizeChanged();
                }
            }
        }

        /// <summary>
        /// Occurs when the VariableSize property changes.
        /// </summary>
        public event EventHandler VariableSizeChanged;

        /// <summary>
        /// On variable size changed
        /// </summary>
        protected virtual void OnVariableSizeChanged()
        {
            if (VariableSizeChanged != null)
            {
                VariableSizeChanged(this, EventArgs.Empty);
            }
        }

        private string symbolName;

        /// <summary>
        /// The NativeName of the scoped variable.
        /// </summary>
        public string SymbolName
        {
            get
            {
                return symbolName;
            }
            set
            {
                if (symbolName != value)
                {
                    if (parentChannel != null)
                    {
                        // Same feature-then-state sequence as IndexGroup. The new name is stored
                        // before OnSymbolNameChanged runs, since that handler parses the stored
                        // field.
                        parentChannel.ParentAxis.ParentChart.ParentScope.ValidateFeature(
                                "Change SymbolName",
                                Scope2ProductLevel.Scope2_Base,
                                Scope2ProductLevel.Scope2_Standard,
                                Scope2ProductLevel.Scope2_Pro,
                                Scope2ProductLevel.Scope2_Server,
                                Scope2ProductLevel.Scope2_Developer
                                );
                        if (parentChannel.ParentAxis.ParentChart.ParentScope.State != ScopeViewControlStates.CONFIG
                            && parentChannel.ParentAxis.ParentChart.ParentScope.State != ScopeViewControlStates.CONNECTED)
                            throw new ScopeStateException(
                                parentChannel.ParentAxis.ParentChart.ParentScope.State,
                                ScopeViewControlStates.CONFIG
                                );
                        parentChannel.UnsavedChanges = true;
                    }
                    symbolName = value;
                    OnSymbolNameChanged();
                }
            }
        }

        /// <summary>
        /// Occurs when the SymbolName property changes.
        /// </summary>
        public event EventHandler SymbolNameChanged;

        /// <summary>
        /// On symbol name changed.
        /// </summary>
        protected virtual void OnSymbolNameChanged()
        {
            // A name carrying a "[T" marker selects task sampling, and the text between the marker
            // and the next ']' is read as a task number. For "MAIN.x[T4]" the split on "[T" yields
            // "MAIN.x" and "4]", the split on ']' leaves "4", and TryParse gives 4; text that does
            // not parse leaves taskId at 0. A null name takes the else branch.
            if (symbolName != null && SymbolName.Contains("[T"))
            {
                string taskIdstring = symbolName.Split(new string[] { "[T" }, StringSplitOptions.RemoveEmptyEntries)[1];
                taskIdstring = taskIdstring.Split(new char[]{']'})[0];
                // The flag is written to the field directly, so UseTaskSampletime's state check,
                // dirty flag and event are bypassed here.
                useTaskSampletime = true;
                uint taskId;
                UInt32.TryParse(taskIdstring, out taskId);
                // The previous oversample value decides whether the sample time is divided: with
                // sampleTime 10000, Oversample 0 and task 4, Oversample becomes 4 and the sample
                // time 2500, while a channel already at a nonzero Oversample keeps its sample
                // time. Both are set through their properties, which on an attached acquisition
                // require CONFIG.
                uint origOversample = oversample;
                Oversample = taskId;
                // Integer division drops the remainder, so 10000 with task 3 becomes 3333.
                if (origOversample == 0 && taskId != 0) {
                    SampleTime = this.sampleTime / taskId;
                }

                // Task-marked names are always switched to symbol based, whatever the flag was
                // before.
                IsSymbolBased = true;
            }
            else
            {
                // A plain name undoes task oversampling unless oversampling is forced: the sample
                // time is multiplied back by the old factor and Oversample returns to 0. Tracing
                // the earlier example, 2500 times 4 restores 10000, while after a division with
                // remainder 3333 times 3 gives 9999. With ForceOversampling on, Oversample and
                // SampleTime are left as they are.
                if (!forceOversampling)
                {
                    if (oversample != 0)
                        SampleTime = SampleTime * oversample;
                    Oversample = 0;
                }
            }

            
            // The event fires after the derived properties have been updated, so handlers see the
            // final Oversample and SampleTime.
            if (SymbolNameChanged != null)
            {
                SymbolNameChanged(this, EventArgs.Empty);
            }
        }

        private string symbolComment;

        /// <summary>
        /// The comment for the scoped variable.
        /// </summary>
        public string SymbolComment
        {
            get
            {
                return symbolComment;
            }
            set
            {
                if (symbolComment != value)
                {
                    if (parentChannel != null)
                    {
                        // Guarded by the CONFIG-or-CONNECTED rule but without a feature check, and
                        // still marks the channel dirty.
                        if (parentChannel.ParentAxis.ParentChart.ParentScope.State != ScopeViewControlStates.CONFIG
                            && parentChannel.ParentAxis.ParentChart.ParentScope.State != ScopeViewControlStates.CONNECTED)
                            throw new ScopeStateException(
                                parentChannel.ParentAxis.ParentChart.ParentScope.State,
                                ScopeViewControlStates.CONFIG
                                );
                        parentChannel.UnsavedChanges = true;
                    }
                    symbolComment = value;
                    OnSymbolCommentChanged();
                }
            }
        }

        /// <summary>
        /// Occurs when the SymbolComment property changes.
        /// </summary>
        public event EventHandler SymbolCommentChanged;

        /// <summary>
        /// On symbol comment changed.
        /// </summary>
        protected virtual void OnSymbolCommentChanged()
        {
            if (SymbolCommentChanged != null)
            {
                SymbolCommentChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Starts true, so an instance that never sets this flag is read by symbol name;
        /// Description uses it to choose between the symbol name forms and the index group and
        /// offset form.
        /// </summary>
        private bool isSymbolBased = true;

        /// <summary>
        /// States if the channel is based upon a Symbol (must be true for Scopes created prior to ScopeView 2.5)
        /// </summary>
        public bool IsSymbolBased
        {
            get
            {
                return isSymbolBased;
            }
            set
            {
                if (isSymbolBased != value)
                {
                    if (parentChannel != null)
                    {
                        if (parentChannel.ParentAxis.ParentChart.ParentScope.State != ScopeViewControlStates.CONFIG
                            && parentChannel.ParentAxis.ParentChart.ParentScope.State != ScopeViewControlStates.CONNECTED)
                            throw new ScopeStateException(
                                parentChannel.ParentAxis.ParentChart.ParentScope.State,
                                ScopeViewControlStates.CONFIG
                            );
                        parentChannel.UnsavedChanges = true;
                    }
                 
                    isSymbolBased = value;
                    OnIsSymbolBasedChanged();
                }
            }
        }

        /// <summary>
        /// Occurs when the IsSymbolBased property changes.
        /// </summary>
        public event EventHandler IsSymbolBasedChanged;

        /// <summary>
        /// On is symbol based changed
        /// </summary>
        protected virtual void OnIsSymbolBasedChanged()
        {
            if (IsSymbolBasedChanged != null)
            {
                IsSymbolBasedChanged(this, EventArgs.Empty);
            }
        }

        private int fileHandle;
        /// <summary>
        /// File Handle of symbol from locally cached file.
        /// </summary>
        public int FileHandle
        {
            get
            {
                return fileHandle;
            }
            set
            {
                // Unlike the ADS addressing fields, the file handle has no state or feature check
                // and does not mark the channel dirty; it is passed to all three
                // ChannelDescription forms.
                if (fileHandle != value)
                {
                    fileHandle = value;
                    OnFileHandleChanged();
                }
            }
        }

        /// <summary>
        /// Occurs when the FileHandle property changes.
        /// </summary>
        public event EventHandler FileHandleChanged;

        /// <summary>
        /// On file handle changed
        /// </summary>
        protected virtual void OnFileHandleChanged()
        {
            if (FileHandleChanged != null)
            {
                FileHandleChanged(this, EventArgs.Empty);
            }
        }



        private bool useLocalServer;
        /// <summary>
        /// States if the symbol is on the local PC (true) or in comination with TargetPort/AmsNetId refering to a remote TwinCAT Base Ads device.
        /// </summary>
        public bool UseLocalServer
        {
            get
            {
                return useLocalServer;
            }
            set
            {
                if (useLocalServer != value)
                {
                    if (parentChannel != null)
                    {
                        // Guarded by the same CONFIG-or-CONNECTED rule as DataType.
                        if (parentChannel.ParentAxis.ParentChart.ParentScope.State != ScopeViewControlStates.CONFIG
                            && parentChannel.ParentAxis.ParentChart.ParentScope.State != ScopeViewControlStates.CONNECTED)
                            throw new ScopeStateException(
                                parentChannel.ParentAxis.ParentChart.ParentScope.State,
                                ScopeViewControlStates.CONFIG
                            );
                        if (parentChannel != null)
                            parentChannel.UnsavedChanges = true;
                    }
                    useLocalServer = value;
                    OnUseLocalServerChanged();
                }
            }
        }

        /// <summary>
        /// Occurs when the UseLocalServer property changes.
        /// </summary>
        public event EventHandler UseLocalServerChanged;

        /// <summary>
        /// On use local server changed
        /// </summary>
        protected virtual void OnUseLocalServerChanged()
        {
            if (UseLocalServerChanged != null)
            {
                UseLocalServerChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Builds the ChannelDescription for this channel, picking one of three constructor forms
        /// from IsSymbolBased and Oversample, and for BIT8 first rewrites the size field.
        /// </summary>
        internal ChannelDescription Description
        {
            get
            {
                // For BIT8 the size is Oversample divided by 8, rounded up: Oversample 10 gives 1
                // with a remainder of 2, hence 2 bytes, Oversample 16 gives exactly 2, and
                // Oversample 0 gives 0. The field is written directly, bypassing the VariableSize
                // setter, its state check and its event.
                if (dataType == Scope2DataType.BIT8)
                {
                    variableSize = oversample / 8;
                    if (oversample % 8 != 0)
                        variableSize++;
                }
                ChannelDescription des = null;


                // Index-based addressing uses IndexGroup and IndexOffset instead of the name, and
                // passes ForceOversampling and Oversample as given. The combined flag is true only
                // when oversampling is forced on an array, and the literal false sits where the
                // oversampled symbol form passes IsSymbolBased.
                if (!isSymbolBased)
                {
                    des = new ChannelDescription(
                         targetPort,
                         dataType,
                         indexGroup,
                         indexOffset,
                         variableSize,
                         fileHandle,
                         useTaskSampletime,
                         forceOversampling, 
                         oversample,
                         forceOversampling & isArray,
                         false,
                         isArray
                     );
                }
                else
                {
                    // Symbol-based without oversampling uses the short form with the name, size,
                    // file handle, task sample time flag and array flag.
                    if (oversample == 0)
                    {
                        des = new ChannelDescription(
                            targetPort,
                            dataType,
                            variableSize,
                            fileHandle,
                            useTaskSampletime,
                            symbolName,
                            isArray
                        );
                    }
                    else
                    {
                        // Oversampled symbols pass a literal true where the index form passes
                        // ForceOversampling, and pass IsSymbolBased, which is true on this branch.
                        des = new ChannelDescription(
                                targetPort,
                                dataType,
                                variableSize,
                                fileHandle,
                                useTaskSampletime,
                                symbolName,
                                true, // use task sample time,
                                oversample,
                                forceOversampling & isArray,
                                isSymbolBased,
                                isArray
                        );
                    }
                }
                

                // Only a positive mask switches task context on; the default -1 and 0 leave
                // UseTaskContext and ContextMask unset by this code.
                if (contextMask > 0)
                {
                    des.UseTaskContext = true;
                    des.ContextMask = contextMask;
                }
                return des;
            }
        }

        /// <summary>
        /// Holds the parsed address; the property below is excluded from XML, so XmlSerializer
        /// carries it through the public AmsNetIdString property instead.
        /// </summary>
        private AmsNetId amsNetId;

        /// <summary>
        /// The AmsNetId of the remote TwinCAT Base Ads device.
        /// </summary>
        [XmlIgnore]
        public AmsNetId AmsNetId
        {
            get
            {
                return amsNetId;
            }
            set
            {
                if (amsNetId != value)
                {
                    // An attached acquisition can change its address only in CONFIG, which is
                    // stricter than the CONFIG-or-CONNECTED rule on TargetPort and UseLocalServer.
                    if (parentChannel != null && parentChannel.ParentAxis.ParentChart.ParentScope.State != ScopeViewControlStates.CONFIG)
                        throw new ScopeStateException(
                                parentChannel.ParentAxis.ParentChart.ParentScope.State,
                                ScopeViewControlStates.CONFIG
                        );
                    if (parentChannel != null)
                        parentChannel.UnsavedChanges = true;
                    amsNetId = value;
                    OnAmsNetIdChanged();
                }
            }
        }

        /// <summary>
        /// Occurs when the AmsNetId property changes.
        /// </summary>
        public event EventHandler AmsNetIdChanged;

        /// <summary>
        /// On Ams Net Id changed
        /// </summary>
        protected virtual void OnAmsNetIdChanged()
        {
            if (AmsNetIdChanged != null)
            {
                AmsNetIdChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// AmsNetId as string.
        /// </summary>
        public string AmsNetIdString
        {
            get
            {
                // A null address reads back as a null string.
                if (amsNetId == null)
                    return null;
                return amsNetId.ToString();
            }
            set
            {
                // The CONFIG check runs before parsing, even when the text names the current
                // address; the new AmsNetId is then assigned through the AmsNetId property, which
                // repeats the check and makes its own comparison.
                if (parentChannel != null && parentChannel.ParentAxis.ParentChart.ParentScope.State != ScopeViewControlStates.CONFIG)
                    throw new ScopeStateException(
                            parentChannel.ParentAxis.ParentChart.ParentScope.State,
                            ScopeViewControlStates.CONFIG
                    );
                

                this.AmsNetId = new AmsNetId(value);
            }
        }



        /// <summary>
        /// The initial 10000 is one second on the 1/10000 s base.
        /// </summary>
        private uint sampleTime = 10000;
        /// <summary>
        /// Sampletime of Acquisition. The base is 1/10000 secs. The allowed range is 1 - 600000000
        /// 
        /// </summary>
        public uint SampleTime
        {
            get
            {
                return sampleTime;
            }
            set
            {
                // With task sample time on, 0 is replaced by 10000 instead of being stored;
                // without it, 0 is accepted as is.
                if (value == 0 && useTaskSampletime)
                    value = 10000;

                // The range check runs before the equality test and the state check. For 700000000
                // the message reports 70000 s against the 60000 s limit, while 600000000 itself is
                // allowed.
                if (((long)value) > (long)600000000) // 60000 secs =~ 16 hrs  = 10000 * 60000
                    throw new ScopeViewException(
                        String.Format(Resources.Exception_Message_InvalidSampletime_Overrange, ((long)value / 10000), 60000)
                    );
                if (sampleTime != value)
                {
                    // An attached acquisition changes its sample time only in CONFIG; this setter
                    // does not touch UnsavedChanges.
                    if (parentChannel != null && parentChannel.ParentAxis.ParentChart.ParentScope.State != ScopeViewControlStates.CONFIG)
                        throw new ScopeStateException(
                            parentChannel.ParentAxis.ParentChart.ParentScope.State,
                            ScopeViewControlStates.CONFIG
                        );
                    sampleTime = value;
                    OnSampleTimeChanged();
                }
            }
        }

        /// <summary>
        /// Occurs when the SampleTime property changes.
        /// </summary>
        public event EventHandler SampleTimeChanged;

        /// <summary>
        /// On sample time changed
        /// </summary>
        protected virtual void OnSampleTimeChanged()
        {
            if (SampleTimeChanged != null)
            {
                SampleTimeChanged(this, EventArgs.Empty);
            }
        }

        private bool useTaskSampletime = true;
        /// <summary>
        /// UseTaskSampletime property
        /// </summary>
        public bool UseTaskSampletime
        {
            get
            {
                return useTaskSampletime;
            }
            set
            {
                if (useTaskSampletime != value)
                {
                    // Only CONFIG is accepted when attached; the field is stored before the dirty
                    // flag is set, and the handler may then adjust the sample time.
                    if (parentChannel != null && parentChannel.ParentAxis.ParentChart.ParentScope.State != ScopeViewControlStates.CONFIG)
                        throw new ScopeStateException(
                            parentChannel.ParentAxis.ParentChart.ParentScope.State,
                            ScopeViewControlStates.CONFIG
                        );
                    useTaskSampletime = value;
                    if (parentChannel != null)
                        parentChannel.UnsavedChanges = true;
                    OnUseTaskSampletimeChanged();
                }
            }
        }

        /// <summary>
        /// Occurs when the UseTaskSampletime property changes.
        /// </summary>
        public event EventHandler UseTaskSampletimeChanged;

        /// <summary>
        /// On use task sampletime changed
        /// </summary>
        protected internal virtual void OnUseTaskSampletimeChanged()
        {
            // Turning task sample time on while the stored sample time is 0 restores 10000 through
            // the SampleTime setter; turning it off leaves the sample time alone.
            if (useTaskSampletime && sampleTime == 0)
                SampleTime = 10000;

            if (UseTaskSampletimeChanged != null)
            {
                UseTaskSampletimeChanged(this, EventArgs.Empty);
            }
        }

        private bool disabled;
        /// <summary>
        /// Disabled property. When a channel is disabled it does not beong to a scope and hence is not scoped.
        /// </summary>
        public bool Disabled
        {
            get
            {
                return disabled;
            }
            set
            {
                if (disabled != value)
                {
                    if (parentChannel != null)
                    {
                        // Enabling or disabling an attached channel needs CONFIG exactly, not
                        // CONNECTED.
                        if (parentChannel.ParentAxis.ParentChart.ParentScope.State != ScopeViewControlStates.CONFIG)
                            throw new ScopeStateException(
                                parentChannel.ParentAxis.ParentChart.ParentScope.State,
                                ScopeViewControlStates.CONFIG
                            );
                        parentChannel.UnsavedChanges = true;
                    }
                    disabled = value;
                    OnDisabledChanged();
                }
            }
        }

        /// <summary>
        /// Occurs when the Disabled property changes.
        /// </summary>
        public event EventHandler DisabledChanged;

        /// <summary>
        /// On disabled changed
        /// </summary>
        protected internal virtual void OnDisabledChanged()
        {
            if (DisabledChanged != null)
            {
                DisabledChanged(this, EventArgs.Empty);
            }
        }


        private uint oversample;
        /// <summary>
        /// Oversample property. Zero when the channel to not oversampled.
        /// </summary>
        public uint Oversample
        {
            get
            {
                return oversample;
            }
            set
            {
                if (oversample != value)
                {
                    // Oversample is written by OnSymbolNameChanged, OnForceOversamplingChanged and
                    // ArrayLength as well as by callers; when attached each change needs CONFIG
                    // and marks the channel dirty. Description reads it for the BIT8 size and to
                    // choose the oversampled symbol form.
                    if (parentChannel != null && parentChannel.ParentAxis.ParentChart.ParentScope.State != ScopeViewControlStates.CONFIG)
                        throw new ScopeStateException(
                            parentChannel.ParentAxis.ParentChart.ParentScope.State,
                            ScopeViewControlStates.CONFIG
                        );
                    if (parentChannel != null)
                        parentChannel.UnsavedChanges = true;

                    oversample = value;
                    OnOversampleChanged();
                }
            }
        }

        /// <summary>
        /// Occurs when the Oversample property changes.
        /// </summary>
        public event EventHandler OversampleChanged;

        /// <summary>
        /// On oversample changed
        /// </summary>
        protected virtual void OnOversampleChanged()
        {
            if (OversampleChanged != null)
            {
                OversampleChanged(this, EventArgs.Empty);
            }
        }

        private bool forceOversampling;
        /// <summary>
        /// ForceOversampling property.
        /// </summary>
        public bool ForceOversampling
        {
            get
            {
                return forceOversampling;
            }
            set
            {
                if (forceOversampling != value)
                {
                    if (parentChannel != null && parentChannel.ParentAxis.ParentChart.ParentScope.State != ScopeViewControlStates.CONFIG)
                        throw new ScopeStateException(
                            parentChannel.ParentAxis.ParentChart.ParentScope.State,
                            ScopeViewControlStates.CONFIG
                        );

                    // Turning forced oversampling on first ensures at least one element: a length
                    // of 0 or below becomes 1 through the ArrayLength setter, which still sees
                    // forceOversampling false here and so skips its own divisibility test.
                    if (value && arrayLength < 1)
                        ArrayLength = 1;

                    // The sample time must divide evenly by the array length: sampleTime 10000
                    // with length 8 passes, while length 3 throws and leaves forceOversampling
                    // false. The message shows the sample time divided by 10, which on the 1/10000
                    // s base is milliseconds.
                    if (value && sampleTime % arrayLength != 0)
                        throw new ScopeViewException(
                            String.Format(Resources.Exception_Message_OversamplingLengthInvalid, arrayLength, ((float)sampleTime)/10)
                        );

                    if (parentChannel != null)
                        parentChannel.UnsavedChanges = true;

                    // The flag is stored before the handler runs, because
                    // OnForceOversamplingChanged and SetVariableSize read the field.
                    forceOversampling = value;
                    OnForceOversamplingChanged();
                }
            }
        }

        /// <summary>
        /// Occurs when the ForceOversampling property changes.
        /// </summary>
        public event EventHandler ForceOversamplingChanged;

        /// <summary>
        /// On force oversampling changed
        /// </summary>
        protected internal virtual void OnForceOversamplingChanged()
        {
            // Forced oversampling on an array sets Oversample to the array length; any other
            // combination, including turning the flag off, resets it to 0. The size is then
            // recomputed: an INT16 array of 4 is 8 bytes without forced oversampling and 2 bytes
            // with it, because SetVariableSize does not multiply by the length while oversampling
            // is forced.
            if (forceOversampling && isArray)
            {
                Oversample = (uint)arrayLength;
            }
            else
            {
                Oversample = 0;            
            }
            SetVariableSize();
            if (ForceOversamplingChanged != null)
            {
                ForceOversamplingChanged(this, EventArgs.Empty);
            }
        }

        private bool isArray;

        /// <summary>
        /// IsArray property specifies if the Acquisition is scoped as array or not.
        /// </summary>
        public bool IsArray
        {
            get
            {
                return isArray;
            }
            set
            {
                if (isArray != value)
                {
                    // Only CONFIG is accepted when attached; this setter does not touch
                    // UnsavedChanges.
                    if (parentChannel != null && parentChannel.ParentAxis.ParentChart.ParentScope.State != ScopeViewControlStates.CONFIG)
                        throw new ScopeStateException(
                            parentChannel.ParentAxis.ParentChart.ParentScope.State,
                            ScopeViewControlStates.CONFIG
                        );
           

                    isArray = value;
                                        
                    OnIsArrayChanged();
                }
            }
        }

        /// <summary>
        /// Occurs when the IsArray property changes.
        /// </summary>
        public event EventHandler IsArrayChanged;

        /// <summary>
        /// On is array changed
        /// </summary>
        protected internal virtual void OnIsArrayChanged()
        {
            // Only the size is recomputed here; Oversample is not reassigned, so under forced
            // oversampling it keeps whatever ForceOversampling or ArrayLength last set.
            SetVariableSize();
            if (IsArrayChanged != null)
            {
                IsArrayChanged(this, EventArgs.Empty);
            }
        }

        private int arrayLength;
        /// <summary>
        /// The ArrayLength property states how many array elements are going to be scoped, if the Symbol is scoped as array (read: IsArray == true). 
        /// If the Symbol represents an array from the PLC, but the ArrayLength is set to only 5, then only the first 5 elements of the array will be scoped.
        /// </summary>
        public int ArrayLength
        {
            get
            {
                return arrayLength;
            }
            set
            {
                if (arrayLength != value)
                {
                    // Only CONFIG is accepted when attached; this setter does not touch
                    // UnsavedChanges.
                    if (parentChannel != null && parentChannel.ParentAxis.ParentChart.ParentScope.State != ScopeViewControlStates.CONFIG)
                        throw new ScopeStateException(
                            parentChannel.ParentAxis.ParentChart.ParentScope.State,
                            ScopeViewControlStates.CONFIG
                        );

                    // Under forced oversampling a length of 0 is raised to 1, and the sample time
                    // must divide by the length: with sampleTime 2500 a length of 5 is accepted
                    // and 3 throws before anything is stored. Without forced oversampling any
                    // length is stored, and SetVariableSize multiplies only by lengths above 1.
                    if (forceOversampling && value == 0)
                        value = 1;

                    if (forceOversampling && sampleTime % value != 0)
                        throw new ScopeViewException(
                            String.Format(Resources.Exception_Message_OversamplingLengthInvalid, value, ((float)sampleTime)/10)
                        );

                    arrayLength = value;

                    // Changing the length recomputes VariableSize, and Oversample when forced
                    // oversampling applies to an array.
                    if (forceOversampling && isArray)
                        Oversample = (uint)arrayLength;
                    // The event is raised last, after the derived Oversample and size are in
                    // place.
                    SetVariableSize();
                    OnArrayLengthChanged();
                }
            }
        }

        /// <summary>
        /// Occurs when the ArrayLength property changes.
        /// </summary>
        public event EventHandler ArrayLengthChanged;

        /// <summary>
        /// On array length changed.
        /// </summary>
        protected internal virtual void OnArrayLengthChanged()
        {
            if (ArrayLengthChanged != null)
            {
                ArrayLengthChanged(this, EventArgs.Empty);
            }
        }

        
        private int contextMask;
        /// <summary>
        /// The ContextMask, if UseTaskContext is true. (TwinDrive Prime Extention)
        /// </summary>
        public int ContextMask
        {
            get
            {
                return contextMask;
            }
            set
            {
                // ContextMask has no state check and does not mark the channel dirty; only values
                // above 0 reach the channel description.
                if (contextMask != value)
                {
                    contextMask = value;

                    OnContextMaskChanged();
                }
            }
        }

        /// <summary>
        /// Occurs when the ContextMask property changes.
        /// </summary>
        public event EventHandler ContextMaskChanged;

        /// <summary>
        /// On context mask changed.
        /// </summary>
        protected internal virtual void OnContextMaskChanged()
        {
            if (ContextMaskChanged != null)
            {
                ContextMaskChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Converts the value of this instance to its equivalent string representation.
        /// </summary>
        public override string ToString()
        {
            // Names the object after its channel, so a channel named Ch1 gives "Ch1.Acquisition";
            // a detached instance returns just "Acquisition".
            if (parentChannel != null)
                return parentChannel.Name + ".Acquisition";
            return "Acquisition";
        }

        /// <summary>
        /// Rebuild path used when the parent changes: an existing graph is moved rather than
        /// recreated.
        /// </summary>
        private void NewGraph()
        {
            NewGraph(false);
        }

        private void NewGraph(bool newDataType)
        {
            // Callers ensure parentChannel is non-null. The current graph is first detached from
            // the chart its Y axis belongs to, if any, so it does not stay in an old chart when it
            // is reinserted or replaced.
            if (parentChannel.ChartChannel != null)
            {
                if (parentChannel.ChartChannel.YAxis.ParentChart != null)
                    parentChannel.ChartChannel.YAxis.ParentChart.RemoveGraph(parentChannel.ChartChannel);
            }

            // An existing graph is reused when the value type is unchanged: it goes into the
            // parent axis's chart against the first X axis, so that chart needs at least one X
            // axis.
            if (parentChannel.ChartChannel != null && !newDataType)
            {
                parentChannel.ParentAxis.ChartAxis.ParentChart.InsertGraph(
                    parentChannel.ChartChannel,
                    parentChannel.ParentAxis.ChartAxis.ParentChart.XAxes[0],
                    parentChannel.ParentAxis.ChartAxis
                );
            }
            else
            {
                // Otherwise a new graph with long X values is created and stored on the channel,
                // its Y value type chosen from the data type: BIT and BIT8 both plot as bool,
                // UNKNOWN plots as double like REAL64, and each integer or real type uses the
                // matching CLR type. A data type with no case here adds no graph and leaves
                // ChartChannel as it was.
                switch (dataType)
                {
                    case Scope2DataType.BIT:
                        parentChannel.ChartChannel = parentChannel.ParentAxis.ChartAxis.ParentChart.AddGraph<long, bool>(
                                parentChannel.ParentAxis.ChartAxis.ParentChart.XAxes[0],
                                parentChannel.ParentAxis.ChartAxis
                        );
                        break;
                    case Scope2DataType.BIT8:
                        parentChannel.ChartChannel = parentChannel.ParentAxis.ChartAxis.ParentChart.AddGraph<long, bool>(
                                parentChannel.ParentAxis.ChartAxis.ParentChart.XAxes[0],
                                parentChannel.ParentAxis.ChartAxis
                        );
                        break;
                    case Scope2DataType.INT16:
                        parentChannel.ChartChannel = parentChannel.ParentAxis.ChartAxis.ParentChart.AddGraph<long, short>(
                                parentChannel.ParentAxis.ChartAxis.ParentChart.XAxes[0],
                                parentChannel.ParentAxis.ChartAxis
                        );
                        break;
                    case Scope2DataType.INT32:
                        parentChannel.ChartChannel = parentChannel.ParentAxis.ChartAxis.ParentChart.AddGraph<long, int>(
                                parentChannel.ParentAxis.ChartAxis.ParentChart.XAxes[0],
                                parentChannel.ParentAxis.ChartAxis
                        );break;
                    case Scope2DataType.INT64:
                        parentChannel.ChartChannel = parentChannel.ParentAxis.ChartAxis.ParentChart.AddGraph<long, long>(
                                parentChannel.ParentAxis.ChartAxis.ParentChart.XAxes[0],
                                parentChannel.ParentAxis.ChartAxis
                        );break;
                    case Scope2DataType.INT8:
                        parentChannel.ChartChannel = parentChannel.ParentAxis.ChartAxis.ParentChart.AddGraph<long, sbyte>(
                                parentChannel.ParentAxis.ChartAxis.ParentChart.XAxes[0],
                                parentChannel.ParentAxis.ChartAxis
                        ); break;
                    case Scope2DataType.REAL32:
                        parentChannel.ChartChannel = parentChannel.ParentAxis.ChartAxis.ParentChart.AddGraph<long, float>(
                                parentChannel.ParentAxis.ChartAxis.ParentChart.XAxes[0],
                                parentChannel.ParentAxis.ChartAxis
                        ); break;
                    case Scope2DataType.REAL64:
                        parentChannel.ChartChannel = parentChannel.ParentAxis.ChartAxis.ParentChart.AddGraph<long, double>(
                                parentChannel.ParentAxis.ChartAxis.ParentChart.XAxes[0],
                                parentChannel.ParentAxis.ChartAxis
                        ); break;
                    case Scope2DataType.UINT16:
                        parentChannel.ChartChannel = parentChannel.ParentAxis.ChartAxis.ParentChart.AddGraph<long, ushort>(
                                parentChannel.ParentAxis.ChartAxis.ParentChart.XAxes[0],
                                parentChannel.ParentAxis.ChartAxis
                        ); break;
                    case Scope2DataType.UINT32:
                        parentChannel.ChartChannel = parentChannel.ParentAxis.ChartAxis.ParentChart.AddGraph<long, uint>(
                                parentChannel.ParentAxis.ChartAxis.ParentChart.XAxes[0],
                                parentChannel.ParentAxis.ChartAxis
                        ); break;
                    case Scope2DataType.UINT64:
                        parentChannel.ChartChannel = parentChannel.ParentAxis.ChartAxis.ParentChart.AddGraph<long, ulong>(
                                parentChannel.ParentAxis.ChartAxis.ParentChart.XAxes[0],
                                parentChannel.ParentAxis.ChartAxis
                        ); break;
                    case Scope2DataType.UINT8:
                        parentChannel.ChartChannel = parentChannel.ParentAxis.ChartAxis.ParentChart.AddGraph<long, byte>(
                                parentChannel.ParentAxis.ChartAxis.ParentChart.XAxes[0],
                                parentChannel.ParentAxis.ChartAxis
                        ); break;
                    case Scope2DataType.UNKNOWN: parentChannel.ChartChannel = parentChannel.ParentAxis.ChartAxis.ParentChart.AddGraph<long, double>(
                                parentChannel.ParentAxis.ChartAxis.ParentChart.XAxes[0],
                                parentChannel.ParentAxis.ChartAxis
                        ); break;
                }
            }
        }

        /// <summary>
        /// Derives the byte size of one sample from the data type: 1 for BIT, BIT8, INT8 and UINT8,
        /// 2 for the 16-bit types, 4 for the 32-bit integers and REAL32, 8 for the 64-bit integers
        /// and REAL64, and 0 for any type without a case, such as UNKNOWN.
        /// </summary>
        private void SetVariableSize()
        {
            uint variableSize = 0;
            switch (dataType)
            {
                case Scope2DataType.BIT:
                    variableSize = 1;
                    break;
                case Scope2DataType.INT16:
                    variableSize = 2;
                    break;
                case Scope2DataType.INT32:
                    variableSize = 4;
                    break;
                case Scope2DataType.INT64:
                    variableSize = 8;
                    break;
                case Scope2DataType.INT8:
                    variableSize = 1;
                    break;
                case Scope2DataType.REAL32:
                    variableSize = 4;
                    break;
                case Scope2DataType.REAL64:
                    variableSize = 8;
                    break;
                case Scope2DataType.UINT16:
                    variableSize = 2;
                    break;
                case Scope2DataType.UINT32:
                    variableSize = 4;
                    break;
                case Scope2DataType.UINT64:
                    variableSize = 8;
                    break;
                case Scope2DataType.UINT8:
                    variableSize = 1;
                    break;
                case Scope2DataType.BIT8:
                    variableSize = 1;
                    break;
            }

            // Arrays scoped without forced oversampling multiply the element size by the length,
            // so UINT32 with length 10 gives 40 bytes. Lengths of 0 or 1 keep the element size,
            // and under forced oversampling the factor is never applied.
            if (isArray && !forceOversampling && arrayLength > 1)
            {
                variableSize *= (uint)arrayLength;
            }

            // Written through the property, so a different size marks an attached channel dirty
            // and raises VariableSizeChanged, and an equal size does nothing.
            VariableSize = variableSize;
        }

        #region ICloneable Members

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        public object Clone()
        {
            // Copies through the interface constructor, so the clone has no parent channel and no
            // graph, carries none of the event subscribers, and gets its VariableSize recomputed
            // rather than copied.
            Acquisition acq = new Acquisition(this);
            return acq;
        }

        #endregion

    }
}
