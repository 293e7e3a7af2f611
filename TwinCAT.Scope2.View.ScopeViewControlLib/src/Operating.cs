/*
 * Holds the run-time settings of a scope view control (record time, run and stop mode, file names,
 * comment, colour) and drives its connection to the scope server: connecting channels, starting
 * and stopping recording, and saving, loading and exporting recorded data. Property setters raise
 * a matching changed event, and most also mark the parent scope as having unsaved changes. Connect
 * and LoadData try the server first; if it is reported missing, they start it as a local service
 * or on the remote target over ADS, then retry in rounds of ten attempts half a second apart. The
 * export methods step a temporary frame display group block by block through the recording and
 * wait on a shared AutoResetEvent that the display event handler sets after writing each block, so
 * the export writer, stream and last-export-time fields are state shared between the stepping loop
 * and the handler.
 */
using System;
using System.Collections.Generic;
using TwinCAT.Scope2.ScopeClient;
using TwinCAT.Ads;
using TwinCAT.Scope2.Communications;
using TwinCAT.Scope2.Charting.ChartingBase;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using TwinCAT.Scope2.Tools;
using TwinCAT.Scope2.View.ScopeViewControlLib.Properties;
using System.Threading;
using System.ComponentModel;
using System.ServiceProcess;
using Microsoft.Win32;

namespace TwinCAT.Scope2.View.ScopeViewControlLib
{
    /// <summary>
    /// Contains settings for the Operating component of the ScopeView Control. 
    /// </summary>
    [Serializable()]
    public class Operating : ICloneable, IScopeOperating, ILayoutEvents, IDisposable
    {
        /// <summary>
        /// Owning control. Most methods dereference it without a null check, so they require the
        /// object to be attached through ParentScope or the internal constructor first.
        /// </summary>
        private ScopeViewControl parentScope;
        /// <summary>
        /// Raised from OnParentScopeChanged after the parent's background colour has been taken
        /// over.
        /// </summary>
        internal event EventHandler ParentScopeChanged;
        /// <summary>
        /// Replaced only through the internal StatusTimes setter, which raises StatusTimesChanged
        /// when the new value differs.
        /// </summary>
        private ScopeStatusTimes statusTimes;
        public event EventHandler StatusTimesChanged;

        /// <summary>
        /// Set by dg_DisplayEvent_ExportToEvent when the handler throws; the event export loops
        /// check it before each block and return false once it is set.
        /// </summary>
        private bool cancelExport;
        /// <summary>
        /// Block counter and total handed to every ExportDataEventArgs so subscribers can follow
        /// progress; the total is blockCount times enabled channels in row mode and blockCount in
        /// column mode.
        /// </summary>
        private uint exportFrameNumber;
        private uint exportFrameCount;
        /// <summary>
        /// Stored by ExportToEvent so the display handler can copy it into each
        /// ExportDataEventArgs.
        /// </summary>
        private ExportMode exportMode;
        /// <summary>
        /// Offset from record start of the last sample written by the binary export; each channel
        /// starts it at minus one sample time, so a first sample at offset 0 matches the expected
        /// step.
        /// </summary>
        private long lastBinaryExportTime = 0;
        /// <summary>
        /// Last time written by the text export, scaled by the same division by 10000 that the
        /// header uses for SampleTime[ms]; zero means nothing has been written yet for the current
        /// channel.
        /// </summary>
        private double lastTextExportTime = 0;
        /// <summary>
        /// The export stream and writers are fields rather than locals because the display event
        /// handlers write to them; ExportData points exportWriter at each channel's interim writer
        /// in turn and then at the final file.
        /// </summary>
        private FileStream exportFileStream = null;
        private StreamWriter exportWriter = null;
        private BinaryWriter exportBinWriter = null;
        /// <summary>
        /// Reset before each GetDisplay and set in the handlers' finally blocks, so a waiting
        /// export loop continues even when a handler fails; the WaitOne timeout caps the wait if no
        /// display event arrives.
        /// </summary>
        private AutoResetEvent exportReadyEvent = new AutoResetEvent(false);
        /// <summary>
        /// Column separator for text exports; files with the .csv extension also get tab-separated
        /// columns.
        /// </summary>
        private char sep = '\t';
        /// <summary>
        /// Latest sample time already handed to ExportDataEvent; later frames drop samples at or
        /// before it, which removes the points shared by overlapping frames.
        /// </summary>
        private long lastEventExportTime = 0;
        /// <summary>
        /// Wait limit in milliseconds for each block of the event export; the file exports use a
        /// fixed 5000 ms instead.
        /// </summary>
        private int exportTimeout = 100000;

        /// <summary>
        /// Creates a new Operating component.
        /// </summary>
        public Operating()
        {
        }

        /// <summary>
        /// Creates a new Operating component with the settings of the given one.
        /// </summary>
        public Operating(IScopeOperating iops)
        {
            // Copies six persisted settings only; parent, colour, status times and the data flag
            // stay at their defaults. With no parent, State reads INVALID, so the RecordTime guard
            // passes, and the StopMode feature check is skipped.
            DataFileName = iops.DataFileName;
            RecordTime = iops.RecordTime;
            RunMode = iops.RunMode;
            ServerUseFileStore = iops.ServerUseFileStore;
            StopMode = iops.StopMode;
            Comment = iops.Comment;
        }

        /// <summary>
        /// Attaches through the ParentScope setter so colour tracking and ParentScopeChanged run at
        /// construction.
        /// </summary>
        internal Operating(ScopeViewControl parent)
            : this()
        {
            ParentScope = parent;
        }

        /// <summary>
        /// Adopts the parent's BackColor directly into the field, without raising ColorChanged, and
        /// subscribes to its changes; the ParentScope setter has already removed the handler from
        /// the previous parent.
        /// </summary>
        protected internal virtual void OnParentScopeChanged()
        {
            if (parentScope != null)
            {
                color = parentScope.BackColor;
                parentScope.BackColorChanged += new EventHandler(parentScope_BackColorChanged);
            }
            if (ParentScopeChanged != null)
            {
                ParentScopeChanged(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Listeners are notified from the internal StatusTimes setter whenever the control reports
        /// new status times.
        /// </summary>
        protected internal virtual void OnStatusTimesChanged()
        {
            if (StatusTimesChanged != null)
            {
                StatusTimesChanged(this, EventArgs.Empty);
            }
        }

        #region Properties


        /// <summary>
        /// Gets the parent scope
        /// </summary>
        /// <code>
        /// public ScopeViewControl ParentScope
        /// </code>
        /// <value>ScopeViewControl</value>
        [XmlIgnore()]
        public ScopeViewControl ParentScope
        {
            // The field is read directly; no null check is made, so the value is null until a
            // parent is attached.
            get { return parentScope; }
            // Unsubscribes from the old parent before comparing; the new value is stored and
            // announced only when it is a different instance.
            internal set
            {
                if (parentScope != null)
                {
                    parentScope.BackColorChanged -= new EventHandler(parentScope_BackColorChanged);
                }
                if (parentScope != value)
                {
                    parentScope = value;
                    OnParentScopeChanged();
                }
            }
        }

        /// <summary>
        /// Gets the current state of the scope view control
        /// </summary>
        /// <remarks>
        /// The state is taken directly from the ScopeViewControl <see cref="ScopeViewControl.State"/><br/>
        /// The state can only take values defined by the enum <see cref="ScopeViewControlStates"/>, which are:
        /// <list type="bullet">
        /// <item>
        /// <term><see cref="ScopeViewControlStates.INVALID"/></term>
        /// <description>The ScopeViewControl is not connected to the ScopeServer.</description>
        /// </item>
        /// <item>
        /// <term><see cref="ScopeViewControlStates.CONFIG"/></term>
        /// <description>The ScopeViewControl is not in run mode (configuration can be changed).</description>
        /// </item>
        /// <item>
        /// <term><see cref="ScopeViewControlStates.RUNNING"/></term>
        /// <description>The ScopeViewControl is running in run mode (configuration can not be changed).</description>
        /// </item>
        /// <item>
        /// <term><see cref="ScopeViewControlStates.RECORD"/></term>
        /// <description>The ScopeViewControl is acquiring data (configuration can not be changed).</description>
        /// </item>
        /// </list>
        /// </remarks>
        public ScopeViewControlStates State
        {
            // A detached instance reports INVALID, which is one of the two states the RecordTime
            // setter accepts.
            get
            {
                if (parentScope != null)
                    return parentScope.State;
                else
                    return ScopeViewControlStates.INVALID;
            }
        }
        /// <summary>
        /// Contains the ScopeServer main time of the scope view control, the start and endtime for the acquired data, as well as the current cursor position.
        /// </summary>
        /// <remarks>
        /// <note type="caution">This property is evaluated in the scope. It sets the status infos and is not intended to be changed elsewhere.</note>
         /// </remarks>
        [XmlIgnore()]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ScopeStatusTimes StatusTimes
        {
            // Only the scope writes this value; outside code reads it through StatusTimesChanged.
            get { return statusTimes; }
            internal set
            {
                if (statusTimes != value)
                {
                    statusTimes = value;
                    OnStatusTimesChanged();
                }
            }
        }

        /// <summary>
        /// Set true after a successful SaveData or LoadData and cleared by DisConnect.
        /// </summary>
        private bool containsData;
        /// <summary>
        /// Determines if the Control contains data (loaded from or saved to file).
        /// </summary>
        [XmlIgnore()]
        public bool ContainsData
        {
            get { return containsData; }
            internal set
            {
                containsData = value;
            }
        }

        /// <summary>
        /// Default record time; Connect and LoadData pass the current value to SetRecordMode.
        /// </summary>
        private long recordTime = 6000000000;
        public event EventHandler RecordTimeChanged;
        /// <summary>
        /// Marks the parent as having unsaved changes through its UnsafedChanges property before
        /// notifying listeners; the other persisted settings follow the same pattern.
        /// </summary>
        protected internal virtual void OnRecordTimeChanged()
        {
            if (parentScope != null)
            {
                parentScope.UnsafedChanges = true;
            }
            if (RecordTimeChanged != null)
            {
                RecordTimeChanged(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Gets or sets the maximum time period of drawn charts.
        /// </summary>
        /// <value>time in ns</value>
        /// <remarks>
        /// This value also determins the size of the trace buffer in the scopeserver.
        /// </remarks>
        public long RecordTime
        {
            get
            {
                return recordTime;
            }
            set
            {
                // Rejects changes while the control is RUNNING or RECORD by throwing
                // ScopeStateException; CONFIG and the detached INVALID state are accepted.
                if (State != ScopeViewControlStates.CONFIG & State != ScopeViewControlStates.INVALID) throw new ScopeStateException(State, ScopeViewControlStates.CONFIG);
                // Assigning the same value raises no event and leaves the unsaved flag untouched.
                if (recordTime != value)
                {
                    recordTime = value;
                    OnRecordTimeChanged();
                }
            }
        }

        /// <summary>
        /// Path of the last SaveData; DisConnect clears it when it ends in the data file extension,
        /// and the text export header writes it in the File row.
        /// </summary>
        private string fileName;
        public event EventHandler FileNameChanged;
        protected internal virtual void OnFileNameChanged()
        {
            if (parentScope != null)
            {
                parentScope.UnsafedChanges = true;
            }
            if (FileNameChanged != null)
            {
                FileNameChanged(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Gets or set the name of the file the data is saved to or loaded from.
        /// </summary>
        /// <value>The full name of the file.</value>
        /// <remarks>The FileName may be automatically changed when SaveData is performed without defining 
        /// the full name of the data file.</remarks>
        public string FileName
        {
            get { return fileName; }
            set
            {
                // Only a real change raises FileNameChanged and marks the parent unsaved; SaveData
                // writes the field directly and so does neither.
                if (fileName != value)
                {
                    fileName = value;
                    OnFileNameChanged();
                }
            }
        }

        /// <summary>
        /// Defaults to a Save folder under the application start-up directory, ending with a
        /// backslash.
        /// </summary>
        private string dataFileName = System.Windows.Forms.Application.StartupPath + "\\" + "Save" + "\\";
        public event EventHandler DataFileNameChanged;
        protected internal virtual void OnDataFileNameChanged()
        {
            if (parentScope != null)
            {
                parentScope.UnsafedChanges = true;
            }
            if (DataFileNameChanged != null)
            {
                DataFileNameChanged(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Gets or set the name of the file the data is saved to or loaded from.
        /// </summary>
        /// <value>The full name of the file.</value>
        /// <remarks>The FileName may be automatically changed when SaveData is performed without defining 
        /// the full name of the data file.</remarks>
        public string DataFileName
        {
            get { return dataFileName; }
            set
            {
                if (dataFileName != value)
                {
                    dataFileName = value;
                    OnDataFileNameChanged();
                }
            }
        }

        /// <summary>
        /// Flag set. Connect falls back to this same pair when AutoStart has no Start trigger,
        /// LoadData adds LoadData, and StartRecord removes it again.
        /// </summary>
        private RunMode runMode = RunMode.SaveConfig | RunMode.LogTime;
        public event EventHandler RunModeChanged;
        protected internal virtual void OnRunModeChanged()
        {
            if (parentScope != null)
            {
                parentScope.UnsafedChanges = true;
            }
            if (RunModeChanged != null)
            {
                RunModeChanged(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Gets or sets the RunMode for the ScopeView Control.
        /// </summary>
        /// <remarks><see cref="TwinCAT.Scope2.Communications.RunMode"/></remarks>
        public RunMode RunMode
        {
            get { return runMode; }
            set
            {
                // Compares the whole flag value, so changing a single flag counts as a change.
                if (runMode != value)
                {
                    runMode = value;
                    OnRunModeChanged();
                }
            }
        }

        /// <summary>
        /// Default stop mode, passed with runMode to every ConnectServer call.
        /// </summary>
        private StopMode stopMode = StopMode.MaxTime;
        public event EventHandler StopModeChanged;
        protected internal virtual void OnStopModeChanged()
        {
            if (parentScope != null)
            {
                parentScope.UnsafedChanges = true;
            }
            if (StopModeChanged != null)
            {
                StopModeChanged(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Gets or sets the StopMode for the ScopeView Control.
        /// </summary>
        /// <remarks><see cref="TwinCAT.Scope2.Communications.StopMode"/></remarks>
        public StopMode StopMode
        {
            get { return stopMode; }
            set
            {
                // The product-level check runs before the equality test, so even assigning the
                // current value is validated when a parent is attached.
                if (parentScope != null)
                    parentScope.ValidateFeature("Change StopMode", new Scope2ProductLevel[] { Scope2ProductLevel.Pro, Scope2ProductLevel.Communication, Scope2ProductLevel.Standard, Scope2ProductLevel.ProProfiler, Scope2ProductLevel.PCP });
                if (stopMode != value)
                {
                    stopMode = value;
                    OnStopModeChanged();
                }
            }
        }

        /// <summary>
        /// Passed as the last argument of every ConnectServer call.
        /// </summary>
        private bool serverUseFilestore = true;
        public event EventHandler ServerUseFileStoreChanged;
        protected internal virtual void OnServerUseFileStoreChanged()
        {
            if (parentScope != null)
            {
                parentScope.UnsafedChanges = true;
            }
            if (ServerUseFileStoreChanged != null)
            {
                ServerUseFileStoreChanged(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Gets or sets the application mode. 
        /// <see langword="false"/> for Processing the recorded data. 
        /// <see langword="true"/> for Monitoring mode. 
        /// The visualization control is to be used to monitor the measurement in real-time, while the measured signals
        /// are processed. <br/>
        /// </summary>
        public bool ServerUseFileStore
        {
            get
            {
                return serverUseFilestore;
            }
            set
            {
                // Only a real change raises ServerUseFileStoreChanged and marks the parent
                // unsaved.
                if (serverUseFilestore != value)
                {
                    serverUseFilestore = value;
                    OnServerUseFileStoreChanged();
                }
            }
        }

        /// <summary>
        /// Mirrors the parent's BackColor and is excluded from XML serialization.
        /// </summary>
        private Color color;
        public event EventHandler ColorChanged;
        protected internal virtual void OnColorChanged()
        {
            if (ColorChanged != null)
            {
                ColorChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Keeps Color in step with the parent and, through the property, raises ColorChanged.
        /// </summary>
        private void parentScope_BackColorChanged(object sender, EventArgs e)
        {
            Color = parentScope.BackColor;
        }

        /// <summary>
        /// Gets or sets the color of the ScopeView Control
        /// </summary>
        [XmlIgnore()]
        public Color Color
        {
            get { return color; }
            set
            {
                // Comparing first keeps repeated BackColorChanged notifications from raising
                // ColorChanged twice.
                if (color != value)
                {
                    color = value;
                    OnColorChanged();
                }
            }
        }

        /// <summary>
        /// Gets the ScopeView Control
        /// </summary>
        public IScopeStyled ParentScopeStyled
        {
            // The same parent instance as ParentScope, exposed through IScopeStyled.
            get { return parentScope; }
        }

        /// <summary>
        /// Free text stored with saved measurement files; it is copied by the copy constructor.
        /// </summary>
        private string comment;
        public event EventHandler CommentChanged;
        protected internal virtual void OnCommentChanged()
        {
            if (parentScope != null)
            {
                parentScope.UnsafedChanges = true;
            }
            if (CommentChanged != null)
            {
                CommentChanged(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// A string associated with this system, intended for recording a description for each ADS Scope, including the data.
        /// </summary>
        /// <value>a string saved within saved measurement files</value>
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

        /// <summary>
        /// Unlike the persisted settings, changing this does not mark the parent unsaved and it is
        /// excluded from XML.
        /// </summary>
        private bool supportWpfRefresh;
        public event EventHandler SupportWpfRefreshChanged;
        protected internal virtual void OnSupportWpfRefreshChanged()
        {
            if (SupportWpfRefreshChanged != null)
            {
                SupportWpfRefreshChanged(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Gets or sets if the scope view buffers it's display images to display them via wpf.
        /// </summary>
        /// <value>If WPF refresh should be supported.</value>
        [XmlIgnore()]
        public bool SupportWpfRefresh
        {
            get { return supportWpfRefresh; }
            set
            {
                if (supportWpfRefresh != value)
                {
                    supportWpfRefresh = value;
                    OnSupportWpfRefreshChanged();
                }
            }
        }
        #endregion

        #region Private Functions
        /// <summary>
        /// Requires CONFIG, then connects in order: prune AutoStart, create client, add targets,
        /// connect server with session "default", connect channels, bind triggers, set record mode
        /// and chart send groups. Every failure after the state check ends in Errorhandler plus
        /// DisConnect(true) or a quiet return, so callers check State instead of catching.
        /// </summary>
        private void Connect()
        {
            // Are we allowed to connect ?
            if (parentScope.State != ScopeViewControlStates.CONFIG) throw new ScopeStateException(parentScope.State, ScopeViewControlStates.CONFIG);
            try
            {
                // With AutoStart but no trigger group whose action is Start, the mode is reset
                // through the property (raising RunModeChanged) to SaveConfig plus LogTime, which
                // drops AutoStart and any other flags.
                if ((runMode & RunMode.AutoStart) == RunMode.AutoStart)
                {
                    Boolean containsTriggerStart = false;
                    foreach (ScopeViewControlTriggerGroup tg in parentScope.TriggerModule.TriggerGroups)
                    {
                        if (tg.TriggerAction == TriggerEventAction.Start)
                            containsTriggerStart = true;
                    }
                    if (!containsTriggerStart)
                        RunMode = RunMode.SaveConfig | RunMode.LogTime;
                }
                // A fresh client is needed before targets are added; disabled channels contribute
                // no target.
                parentScope.SetScopeClient();
                foreach (ScopeViewControlChannel channel in parentScope.Channels)
                {
                    if(!channel.Acquisition.Disabled)
                        parentScope.ScopeClient.AddTarget(channel.Acquisition.AmsNetId, channel.Acquisition.UseLocalServer);
                }

                // Connect ScopeClient or start and connect server
                bool connectedOK = false;
                // These flags record which recovery the catch block chose; remoteTarget comes from
                // the inner exception's Tag and startConnectionException is rethrown if starting
                // the server fails.
                bool startLocalServer = false;
                bool startRemoteServer = false;
                AmsNetId remoteTarget = null;
                Exception startConnectionException = null;
                try
                {
                    // First attempt, before any server start.
                    parentScope.ScopeClient.ConnectServer(runMode, stopMode, "default", serverUseFilestore);
                    connectedOK = true;
                }
                catch (Exception err)
                {
                    startConnectionException = err;
                    connectedOK = false;
                    // Only ConnectServerFailed wrapping LocalScopeServerNotFound (start the local server) or
                    // ScopeServerNotFound (start the server on the target given in Tag) leads to
                    // a server start. NoElementConnected only warns and disconnects. Any other
                    // error is rethrown to the outer catch.
                    if (err is ScopeClientException)
                    {
                        ScopeClientException err1 = (ScopeClientException)err;
                        if (err1.ErrorCode == ScopeClientErrorCode.ConnectServerFailed &&
                            err1.InnerException != null &&
                            err1.InnerException is ScopeClientException)
                        {
                            ScopeClientException err2 = (ScopeClientException)err1.InnerException;
                            // The local server is missing, so it will be started as a service
                            // below.
                            if (err2.ErrorCode == ScopeClientErrorCode.LocalScopeServerNotFound)
                            {
                                startLocalServer = true;
                            }
                            else if(err2.ErrorCode == ScopeClientErrorCode.ScopeServerNotFound)
                            {
                                // Keeps the failed target and wraps the error with the
                                // local-server text appended after a carriage return, keeping the
                                // original as inner exception.
                                startRemoteServer = true;
                                remoteTarget = (AmsNetId)err2.Tag;
                                startConnectionException =
                                    new ApplicationException(err.Message + "\r" + Resources.Exception_Message_LocalServerNotFound, err);
                            }
                            else { throw; }
                        }
                        // our Connection was working allready and we stoped recording, 
                        // so we don't want to do anything but showing the Error Message in this place
                        else if( err1.ErrorCode == ScopeClientErrorCode.NoElementConnected )
                        {
                            // Shows a warning with the scope title, disconnects and returns
                            // without passing anything to Errorhandler.
                            MessageBox.Show(parentScope, (Resources.Message_Text_ScopeEmpty + parentScope.Title), Resources.Message_Caption_ScopeEmpty, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            DisConnect(true);
                            return;
                        }
                        else{ throw;}
                    }
                    else
                    {
                        // Disconnects and rethrows into the outer catch, which reports the error
                        // and disconnects a second time.
                        DisConnect(true);
                        throw;
                    }
                }

                // Reached only with one of the two start flags set; the other errors have already
                // returned or been rethrown.
                if (!connectedOK)
                {
                    if (startLocalServer)
                    {
                        // If the service cannot be started, the stored exception goes to the outer
                        // catch.
                        if (!StartLocalServer())
                        {
                            throw startConnectionException;
                        }
                        int retryCount;

                        // Each round makes up to ten attempts, each after DoEvents and a 500 ms
                        // sleep, so about five seconds; after a failed round the user chooses
                        // Retry or Cancel, and Cancel leaves connectedOK false.
                        do
                        {
                            for (retryCount = 0; retryCount < 10; retryCount++)
                            {
                                try
                                {
                                    Application.DoEvents();
                                    System.Threading.Thread.Sleep(500);
                                    parentScope.ScopeClient.ConnectServer(runMode, stopMode, "default", serverUseFilestore);
                                    connectedOK = true;
                                    break;
                                }
                                catch (Exception err)
                                {
                                    if (err is ScopeClientException)
                                    {
                                        if (((ScopeClientException)err).InnerException is ScopeClientException)
                                        {
                                            // Server still not reachable: the empty branch lets
                                            // the for loop make its next attempt.
                                            if (((ScopeClientException)(((ScopeClientException)err).InnerException)).ErrorCode == ScopeClientErrorCode.LocalScopeServerNotFound)
                                            {
                                            }
                                            else if (((ScopeClientException)(((ScopeClientException)err).InnerException)).ErrorCode == ScopeClientErrorCode.ScopeServerNotFound)
                                            {
                                                // Remote Device found, but not this one
                                                DisConnect(true);
                                                // Restarts the whole procedure with a fresh client
                                                // and returns, so the code below does not run twice.
                                                Connect();
                                                return;
                                            }
                                        }
                                        else throw;
                                    }
                                    else
                                        throw;
                                }
                            }
                            // A successful attempt breaks the for loop; this second break leaves
                            // the do-while without showing the dialog.
                            if (connectedOK) { break; }
                        } while (MessageBox.Show(parentScope, Resources.Message_Text_LocalScopeServerNotFound, Resources.Message_Caption_LocalScopeServerNotFound, MessageBoxButtons.RetryCancel, MessageBoxIcon.Question) == DialogResult.Retry);
                    }
                    if (startRemoteServer)
                    {
                        // StartRemoteServer asks the user first; a No or any failure throws the
                        // wrapped exception into the outer catch.
                        if (!StartRemoteServer(remoteTarget))
                        {
                            throw startConnectionException;
                        }

                        int retryCount;

                        do
                        {
                            for (retryCount = 0; retryCount < 10; retryCount++)
                            {
                                try
                                {
                                    Application.DoEvents();
                                    System.Threading.Thread.Sleep(500);
                                    parentScope.ScopeClient.ConnectServer(runMode, stopMode, "default", serverUseFilestore);
                                    connectedOK = true;
                                    break;
                                }
                                catch (Exception err)
                                {
                                    if (err is ScopeClientException)
                                    {
                                        if (((ScopeClientException)err).InnerException is ScopeClientException)
                                        {
                                            if (((ScopeClientException)(((ScopeClientException)err).InnerException)).ErrorCode == ScopeClientErrorCode.ScopeServerNotFound)
                                            {
                                                // Compares the reported target with the one being
                                                // started: the same target means its server is not
                                                // up yet, another target restarts the whole connect.
                                                if(((AmsNetId)(((ScopeClientException)(((ScopeClientException)err).InnerException)).Tag)) == remoteTarget)
                                                { 
                                                    // target not ready, just wait and retry later
                                                }
                                                else
                                                {
                                                    // Remote Device found, but not this one
                                                    DisConnect(true);
                                                    Connect();
                                                    return;
                                                }
                                            }
                                            else throw;
                                        }
                                        else throw;
                                    }
                                    else
                                        throw;
                                }
                            }
                            // Connected: leave the do-while without asking the user to retry.
                            if (connectedOK) { break; }
                        } while (MessageBox.Show(parentScope, Resources.Message_Text_RemoteScopeServerNotFound + remoteTarget.ToString(), Resources.Message_Caption_RemoteScopeServerNotFound, MessageBoxButtons.RetryCancel, MessageBoxIcon.Question) == DialogResult.Retry);
                    }

                }
                // The user cancelled or no server could be reached: disconnect quietly and return
                // without an error report.
                if (!connectedOK)
                {
                    DisConnect(true);
                    return; //parentScope.State stays CONFIG
                }

                // Connect channels :
                foreach (ScopeViewControlChannel channel in parentScope.Channels)
                {
                    // Connects enabled channels for live acquisition; LoadData passes true
                    // instead.
                    if (!channel.Acquisition.Disabled)
                        channel.Connect(false);
                }

                // Bind Trigger
                parentScope.TriggerModule.BindTrigger();
                // Set Recording mode
                parentScope.ScopeClient.SetRecordMode(recordTime);

                // Send groups are set after the record mode so each chart's group uses it.
                foreach (ScopeViewControlChart chart in parentScope.Charts)
                {
                    chart.SetSendGroup();
                }
            }
            catch (Exception err)
            {
                // Any exception, including those rethrown above, is reported and followed by a
                // full disconnect; Connect does not rethrow.
                parentScope.Errorhandler(err);
                DisConnect(true);
            }
        }


        /// <summary>
        /// Returns true only when the version check passes, the service was not running and it
        /// reached Running within 5 seconds; every other path returns false, and a start or wait
        /// error is reported through Errorhandler.
        /// </summary>
        private bool StartLocalServer()
        {
            if ((int)ScopeViewControl.ApplicationIteration >= 3)
            {
                ServiceController service_scopeServer = new ServiceController("TF3300 Scope Server");
                if (service_scopeServer != null)
                {
                    if (service_scopeServer.Status != ServiceControllerStatus.Running)
                    {
                        try
                        {
                            service_scopeServer.Start();
                            service_scopeServer.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 5));
                            return true;
                        }
                        catch (Exception err)
                        {
                            parentScope.Errorhandler(err);
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Asks the user, then connects an ADS client to the target's system service port, reads
        /// its device info to choose the installation layout, and writes an
        /// ExecuteTargetProcessOrder (executable, working directory, empty arguments) to index
        /// group 500, offset 0. Returns true once an order has been written; a No answer or any
        /// failure returns false.
        /// </summary>
        private bool StartRemoteServer(AmsNetId tarNetId)
        {
            if (MessageBox.Show(Resources.Message_Text_StartRemoteServer + tarNetId.ToString(), Resources.Message_Caption_StartRemoteServer, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {

                    try
                    {

                        using (TcAdsClient adsClient = new TcAdsClient())
                        {
                            
                            adsClient.Connect(tarNetId, (int)AmsPort.SystemService);
                            DeviceInfo dinfo = adsClient.ReadDeviceInfo();

                            ExecuteTargetProcessOrder startOrder = null;
                            RegistryKey currentKey = null;

                            // TwinCAT 2.10/2.11 Installation
                            if (dinfo.Version.Version == 2)
                            {
                                // The installation path is read from this machine's registry and
                                // then sent to the target; a missing key makes a chained
                                // OpenSubKey call throw NullReferenceException, which the outer
                                // catch reports as server path not found.
                                currentKey = Registry.LocalMachine.OpenSubKey("SOFTWARE").OpenSubKey("Privalix").OpenSubKey("TwinCAT");
                                object instSubpath = currentKey.GetValue("InstallationPath");
                                if (instSubpath is string)
                                {
                                    // A backslash is appended when missing, so the server folder
                                    // is joined as a subfolder; the working directory is passed
                                    // without a trailing backslash, while the executable path gets
                                    // one before the file name.
                                    if (!instSubpath.ToString().EndsWith("\\"))
                                        instSubpath += "\\";
                                    string p = instSubpath + "Scope 2\\Server";
                                    string pDir = p;
                                    if (!p.EndsWith("\\"))
                                        p += "\\";
                                    p += "TwinCatScopeServer.exe";

                                    startOrder = new ExecuteTargetProcessOrder(p, pDir, "");
                                    try
                                    {
                                        using (AdsStream stm = startOrder.ToStream())
                                        {
                                            // A successful write ends here with true; the CE
                                            // attempt below runs only after the one tolerated ADS
                                            // error.
                                            adsClient.Write(500, 0, stm);
                                        }
                                        return true;
                                    }
                                    catch (Exception err)
                                    {
                                        if (err is AdsErrorException)
                                        {
                                            AdsErrorException err1 = (AdsErrorException)err;
                                            // This single ADS error code falls through to the CE
                                            // start below; every other error is rethrown to the
                                            // outer catch.
                                            if ((int)err1.ErrorCode == 1862)
                                            {
                                                // TwinCAT version to old
                                            }
                                            else
                                                throw;
                                        }
                                        else
                                            throw;
                                    }
                                }
                                else
                                {
                                    // A registry value that is not a string returns false without
                                    // any message.
                                    return false;
                                }

                                // TwinCAT.CE Installation
                                string ceDir = @"\Hard Disk\TwinCAT\Scope 2\ServerCE";
                                // The CE path is fixed and does not depend on the registry.
                                string cePath = ceDir + @"\TwinCatScopeServer.exe";
                                startOrder = new ExecuteTargetProcessOrder(cePath, ceDir, "");
                                using (AdsStream stm = startOrder.ToStream())
                                {
                                    adsClient.Write(500, 0, stm);
                                }
                                return true;
                            }

                            // TwinCAT.3.0+ Installation
                            else
                            {
                                // Same registry lookup as above, but with another server subfolder
                                // and executable name.
                                currentKey = Registry.LocalMachine.OpenSubKey("SOFTWARE").OpenSubKey("Privalix").OpenSubKey("TwinCAT");
                                object instSubpath = currentKey.GetValue("InstallationPath");
                                if (instSubpath is string)
                                {
                                    if (!instSubpath.ToString().EndsWith("\\"))
                                        instSubpath += "\\";
                                    string p = instSubpath + "Functions\\TF3300-Scope-Server";
                                    string pDir = p;
                                    if (!p.EndsWith("\\"))
                                        p += "\\";
                                    p += "TC3ScopeServer.exe";

                                    startOrder = new ExecuteTargetProcessOrder(p, pDir, "");
                                }

                                // If the registry value was not a string, startOrder is still null
                                // here and ToStream throws NullReferenceException, which the outer
                                // catch reports as server path not found.
                                using (AdsStream stm = startOrder.ToStream())
                                {
                                    adsClient.Write(500, 0, stm);
                                }
                                return true;
                            }
                        }
                    }
                    catch (Exception err)
                    {
                        // The tolerated ADS error shows a start error box, a
                        // NullReferenceException shows the path box, and other errors go to
                        // Errorhandler; all three return false.
                        if (err is AdsErrorException)
                        {
                            AdsErrorException err1 = (AdsErrorException)err;
                            if ((int)err1.ErrorCode == 1862)
                            {
                                MessageBox.Show(this.ParentScope.ParentForm, Resources.Message_Text_RemoteServerStartError, Resources.Message_Caption_RemoteServerStartError, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return false;
                            }

                        }
                        if (err is NullReferenceException)
                        {
                            MessageBox.Show(this.ParentScope.ParentForm, Resources.Message_Text_ServerPathNotFound, Resources.Message_Caption_ServerPathNotFound, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return false;
                        }
                        else
                            parentScope.Errorhandler(err);
                        return false;
                    }


            }
            return false;
        }

        /// <summary>
        /// Reads InstallDir from the Common subkey and ensures a trailing backslash; returns null
        /// for a null key or a value that is not a string.
        /// </summary>
        private string GetServerPathFromRegistry(RegistryKey regEntry)
        {
            if (regEntry != null)
            {
                object curPath = regEntry.OpenSubKey("Common").GetValue("InstallDir");
                if (curPath is string)
                {
                    string servPath = (string)curPath;
                    if (!servPath.EndsWith("\\"))
                        servPath += "\\";
                    return servPath;
                }
            }
            return null;
        }

        #endregion

        #region public Functions
        /// <summary>
        /// Starts the recording.
        /// </summary>
        /// <exception cref="ScopeStateException"/>
        /// <exception cref="ScopeClientException"/>
        /// <exception cref="AdsException"/>
        public void StartRecord()
        {
            // Feature validation runs before the state check, so a disallowed product level fails
            // even in CONFIG.
            parentScope.ValidateRecordStartFeatures();
            // Are we allowed to start ?
            if (State != ScopeViewControlStates.CONFIG) throw new ScopeStateException(State, ScopeViewControlStates.CONFIG);
            try
            {
                // XOR clears LoadData here because the test guarantees it is set; assigning
                // through RunMode raises RunModeChanged.
                if ((runMode & RunMode.LoadData) == RunMode.LoadData)
                    RunMode = RunMode ^ RunMode.LoadData;
                Connect();
            }
            catch (Exception)
            {
                // Connect reports its own errors, so this rethrow is reached only by the state
                // exception and other errors it does not catch.
                throw;
            }
            try
            {
                // Connect returns normally on failure, so the state tells whether the connection
                // worked; charts are rescaled to the record time before recording starts.
                if (parentScope.State == ScopeViewControlStates.RUNNING)
                {
                    // Rescale Charts as aproriate for the given recording time
                    foreach (ScopeViewControlChart chart in parentScope.Charts)
                    {
                        chart.Rescale();
                    }

                    parentScope.ScopeClient.StartRecord();
                }

            }
            catch (Exception err)
            {
                parentScope.Errorhandler(err);
            }
        }

        /// <summary>
        /// Saves the acquired data to the given file.
        /// </summary>
        /// <param name="path"></param>
        /// <exception cref="ScopeStateException"/>
        /// <exception cref="ScopeClientException"/>
        /// <exception cref="AdsException"/>
        public void SaveData(string path)
        {

            // File.Create overwrites an existing file. fileName is set through the field, so
            // FileNameChanged is not raised and the parent is not marked unsaved.
            parentScope.ValidateContolIntegration();
            FileStream fileStream = File.Create(path);
            BinaryWriter binWriter = new BinaryWriter(fileStream);

            fileName = path;
            // The header is sized by the total channel count, while handles are filled in order
            // for enabled channels only, so slots past the enabled count keep their defaults.
            int cc = parentScope.ChannelCount;
            DataConfigFileHeader fileHeader = new DataConfigFileHeader(cc);
            int i = 0;
            foreach (ScopeViewControlChannel chan in parentScope.Channels)
            {
                if (!chan.Acquisition.Disabled)
                {
                    fileHeader.ChannelInfos[i].Handle = chan.ScopeClientChannel.FileHandle;
                    chan.Acquisition.FileHandle = chan.ScopeClientChannel.FileHandle;
                    i++;
                }
            }
            // The header is written at the start, then the stream is rewound to 0 before the
            // client receives it; after success the header is read back from offset 0.
            fileStream.Position = 0;
            fileHeader.ToStream(binWriter);
            fileStream.Position = 0;
            // Runs on the ProgressBox worker; the client gets worker and e for progress and
            // cancellation, and any error shows a box without an owner window, sets Cancel and
            // returns false.
            ProgressBox.WorkDelegate wd = delegate(BackgroundWorker worker, DoWorkEventArgs e)
            {
                try
                {
                    return parentScope.ScopeClient.SaveData(fileStream, worker, e);
                }
                catch (Exception err)
                {
                    MessageBox.Show(TwinCAT.Scope2.View.ScopeViewControlLib.Properties.Resources.Message_Text_SaveDataError + err.Message, TwinCAT.Scope2.View.ScopeViewControlLib.Properties.Resources.Message_Caption_SaveDataFailed, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    e.Cancel = true;
                    return false;
                }
            };

            DialogResult result = ProgressBox.Show(parentScope, TwinCAT.Scope2.View.ScopeViewControlLib.Properties.Resources.Message_Caption_ProgressDataSave, 100, wd);

            // Only an OK result appends the configuration; any other result deletes the partly
            // written file.
            if (result == DialogResult.OK)
            {
                fileStream.Position = 0;
                // The data ends at the current length, so the serialized scope goes from there;
                // for example 10,000 data bytes and 2,500 configuration bytes give ConfigStart
                // 10,000 and ConfigSize 2,500, and the header is rewritten at 0.
                fileHeader = new DataConfigFileHeader(fileStream);
                fileHeader.ConfigStart = fileStream.Length;
                fileStream.Position = fileStream.Length;
                parentScope.SerializeScopeLocalCopy(fileStream);
                fileHeader.ConfigSize = fileStream.Position - fileHeader.ConfigStart;
                fileStream.Position = 0;
                fileHeader.ToStream(fileStream);
                fileStream.Close();
                containsData = true;
            }
            else
            {
                // Closed before the delete so the file is not locked; a failed delete is only
                // traced.
                fileStream.Close();
                MessageBox.Show(parentScope, TwinCAT.Scope2.View.ScopeViewControlLib.Properties.Resources.Message_Text_SaveDataFailed, TwinCAT.Scope2.View.ScopeViewControlLib.Properties.Resources.Message_Caption_SaveDataFailed, MessageBoxButtons.OK, MessageBoxIcon.Error);
                try
                {
                    FileInfo fi = new FileInfo(fileName);
                    if (fi.Exists)
                        fi.Delete();
                }
                catch (Exception exc)
                {
                    ScopeControlModule.ScopeControlTrace.TraceError(exc);
                }
            }
        }

        /// <summary>
        /// Runs on a thread pool thread, which is why SaveSubData marshals its error box to the
        /// control's thread.
        /// </summary>
        internal void SaveSubDataAsync(string path)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(obj => SaveSubData(path));
        }

        internal void SaveSubData(string path)
        {
            // Created before the try so the finally block can delete the file.
            FileInfo fileInfo = new FileInfo(path);
            Boolean fileError = false;
            System.IO.FileStream fileStream = null;
            try
            {
                // A wrong extension throws before any file exists; the catch shows the error and,
                // with fileStream still null, nothing is deleted.
                if (fileInfo.Extension != ScopeViewControl.ScopeDataFileExtension)
                    throw new System.IO.FileLoadException(Resources.Exception_Message_LoadDataFile_FileTypeInvalid);
                fileStream = System.IO.File.Create(path);
                System.IO.BinaryWriter binWriter = new System.IO.BinaryWriter(fileStream);

                int cc = parentScope.ChannelCount;
                DataConfigFileHeader fileHeader = new DataConfigFileHeader(cc);
                int i = 0;
                foreach (ScopeViewControlChannel chan in parentScope.Channels)
                {
                    if (!chan.Acquisition.Disabled)
                    {
                        fileHeader.ChannelInfos[i].Handle = chan.ScopeClientChannel.FileHandle;
                        chan.Acquisition.FileHandle = chan.ScopeClientChannel.FileHandle;
                        i++;
                    }
                }

                // This local hides the field: it becomes the largest of the record time and every
                // trigger group's SubSaveLength. With 6,000,000,000 and groups of 2,000,000,000
                // and 8,000,000,000 it is 8,000,000,000, while the field is unchanged.
                long recordTime = this.recordTime;
                foreach (ScopeViewControlTriggerGroup tg in parentScope.TriggerModule.TriggerGroups)
                {
                    if (tg.SubSaveLength > recordTime)
                    {
                        recordTime = tg.SubSaveLength;
                    }
                }

                fileStream.Position = 0;
                fileHeader.ToStream(binWriter);
                fileStream.Position = 0;
                // A false result from the client marks the file for deletion in the finally block.
                if (parentScope.ScopeClient.SaveSubData(fileStream))
                {
                    fileStream.Position = 0;
                    fileHeader = new DataConfigFileHeader(fileStream);
                    fileHeader.ConfigStart = fileStream.Length;
                    fileStream.Position = fileStream.Length;
                    // Serializes a fresh ScopeViewSerializable copy whose Operating.RecordTime is
                    // replaced by the value computed above, so the saved configuration covers the
                    // whole saved span.
                    ScopeXmlSerializer.WriteScope(new ScopeViewSerializable((IScopeView)parentScope) { Operating = { RecordTime = recordTime } }, fileStream);
                    fileHeader.ConfigSize = fileStream.Position - fileHeader.ConfigStart;
                    fileStream.Position = 0;
                    fileHeader.ToStream(fileStream);
                    fileStream.Close();
                    ScopeControlModule.ScopeControlTrace.TraceInformation(String.Format("A triggered Sub-Save was stored at '{0}'!", path));
                }
                else
                {
                    fileError = true;
                }
            }
            catch (Exception err)
            {
                // The error box has to run on the control's thread; Invoke blocks this pool thread
                // until the user closes it.
                MethodInvoker miDelegate = delegate
                {
                    MessageBox.Show(parentScope, Resources.Message_Text_SaveDataFailed + "\r" + err.Message, Resources.Message_Caption_SaveDataFailed, MessageBoxButtons.OK, MessageBoxIcon.Error);
                };

                ScopeControlModule.ScopeControlTrace.TraceError("Error on storing Sub-Save!",err);
                fileError = true;

                // Direct call when already on the control's thread.
                if (parentScope.InvokeRequired)
                    parentScope.Invoke(miDelegate);
                else
                    miDelegate();
            }
            finally
            {
                // Closing before the delete releases the file handle.
                if (fileStream != null)
                    fileStream.Close();
                // Any error, or a false result from the client, removes the file in the finally
                // block, once this method has created it.
                if (fileError && fileStream != null && fileInfo.Exists)
                    fileInfo.Delete();
            }
        }


        /// <summary>
        /// Loads a data file through the server instead of recording: requires CONFIG, sets
        /// LoadData directly on the field (no event, no unsaved mark) and passes fileName where
        /// Connect passes "default". Errors go to Errorhandler without a disconnect, and
        /// containsData is set only when nothing threw.
        /// </summary>
        internal void LoadData(string fileName)
        {
            // Are we allowed to start ?
            if (State != ScopeViewControlStates.CONFIG) throw new ScopeStateException(State, ScopeViewControlStates.CONFIG);

            try
            {
                runMode = runMode | RunMode.LoadData;
                // A load adds the local machine as its only target, using the local server.
                parentScope.ScopeClient.AddTarget(AmsNetId.Local, true);

                try
                {
                    parentScope.ScopeClient.ConnectServer(runMode, stopMode, fileName, serverUseFilestore);

                }
                catch (Exception err)
                {
                    if (err is ScopeClientException)
                    {
                        ScopeClientException scopeError = (ScopeClientException)err;
                        if (scopeError.ErrorCode == ScopeClientErrorCode.ConnectServerFailed)
                        {
                            bool connectedOk = false;
                            // Only a missing local server leads to a service start; any other
                            // inner cause is rethrown to the outer catch.
                            if (scopeError.InnerException != null && ((ScopeClientException)scopeError.InnerException).ErrorCode == ScopeClientErrorCode.LocalScopeServerNotFound)
                            {
                                if (!StartLocalServer())
                                {
                                    // Rethrows the original connect error when the service cannot
                                    // be started.
                                    throw;
                                }
                                int retryCount;

                                // Same rounds as in Connect: ten attempts 500 ms apart, then a
                                // Retry or Cancel box.
                                do
                                {
                                    for (retryCount = 0; retryCount < 10; retryCount++)
                                    {
                                        try
                                        {
                                            Application.DoEvents();
                                            System.Threading.Thread.Sleep(500);
                                            parentScope.ScopeClient.ConnectServer(runMode, stopMode, fileName, serverUseFilestore);
                                            connectedOk = true;
                                            break;
                                        }
                                        catch (Exception mlt_scopeClientErr)
                                        {
                                            if (mlt_scopeClientErr is ScopeClientException)
                                            {
                                                if (((ScopeClientException)mlt_scopeClientErr).InnerException is ScopeClientException)
                                                {
                                                    if (((ScopeClientException)(((ScopeClientException)mlt_scopeClientErr).InnerException)).ErrorCode == ScopeClientErrorCode.LocalScopeServerNotFound)
                                                    {
                                                        // Try again ( wait 500 ms ) 
                                                    }
                                                    else if (((ScopeClientException)(((ScopeClientException)mlt_scopeClientErr).InnerException)).ErrorCode == ScopeClientErrorCode.ScopeServerNotFound)
                                                    {
                                                        // Remote Device found, but not this one
                                                        DisConnect(true);
                                                        Connect();
                                                        return;
                                                    }
                                                }
                                                else throw;
                                            }
                                            else
                                                throw;
                                        }
                                    }
                                    // Leave the do-while once connected instead of asking the user
                                    // again.
                                    if (connectedOk) { break; }
                                } while (MessageBox.Show(parentScope, Resources.Message_Text_LocalScopeServerNotFound, Resources.Message_Caption_LocalScopeServerNotFound, MessageBoxButtons.RetryCancel, MessageBoxIcon.Question) == DialogResult.Retry);
                            }
                            else
                                throw;
                        }
                        else { throw; }
                    }
                    else
                    {
                        throw;
                    }
                }
                // Enabled channels connect in load mode with true.
                foreach (ScopeViewControlChannel chan in parentScope.Channels)
                {
                    if(!chan.Acquisition.Disabled)
                        chan.Connect(true);
                }

                parentScope.ScopeClient.SetRecordMode(recordTime);
                foreach (ScopeViewControlChart chart in parentScope.Charts)
                {
                    chart.SetSendGroup();
                    // Assigning DisplayWidth its own value runs the property setter once more
                    // after the send group is set.
                    chart.ChartOperating.DisplayWidth = chart.ChartOperating.DisplayWidth;
                }
                containsData = true;
            }
            catch (Exception err)
            {
                parentScope.Errorhandler(err);
            }
        }

        /// <summary>
        /// Disconnects the scope control from the scope server.
        /// </summary>
        /// <exception cref="ScopeClientException"/>
        /// <exception cref="AdsException"/>
        public void DisConnect(bool dispose)
        {
            // Stops recording first, then disconnects and, if dispose is true, disposes the client
            // and creates a new one. Errors go to Errorhandler, and the finally block resets chart
            // times and repaints in every case. StopRecord can itself call DisConnect(true) after
            // an ADS error.
            try
            {
                StopRecord();
                if (parentScope.ScopeClient != null)
                {
                    parentScope.ScopeClient.DisconnectServer();
                    if (dispose)
                        parentScope.ScopeClient.Dispose();
                }
                // clear charts
                foreach (ScopeViewControlChart chart in parentScope.Charts)
                {
                    chart.ClearDisplay();
                }
                // The control no longer holds data once disconnected.
                containsData = false;

                // Only a data file name is forgotten; a name with any other extension is kept.
                if (fileName != null && fileName.EndsWith(ScopeViewControl.ScopeDataFileExtension))
                {
                    fileName = null;
                }
                // Replaces the disposed client so a later Connect or LoadData has one to use.
                if (dispose)
                    parentScope.SetScopeClient();
            }
            catch (Exception err)
            {
                parentScope.Errorhandler(err);
            }
            finally
            {
                // reset charts
                foreach (ScopeViewControlChart chart in parentScope.Charts)
                {
                    // Zeroing end, start and position returns every chart to an empty time range
                    // before the repaint.
                    chart.ChartOperating.EndTime = 0;
                    chart.ChartOperating.StartTime = 0;
                    chart.ChartOperating.PositionAbsolute = 0;
                }

                parentScope.Invalidate();
            }
        }


        /// <summary>
        /// Stops the recording and displaying of the acquired data.
        /// </summary>
        /// <exception cref="ScopeClientException"/>
        /// <exception cref="AdsException"/>
        public void StopRecord()
        {
            // Displays are stopped in every case; the client is told to stop only in the RECORD
            // state. An ADS error asks the user whether to disconnect, other errors go to
            // Errorhandler, and nothing is rethrown.
            DialogResult result;
            try
            {
                // stop charts
                foreach (ScopeViewControlChart chart in parentScope.Charts)
                {
                    chart.ChartOperating.StopDisplay();
                }
                if (parentScope.State == ScopeViewControlStates.RECORD)
                {
                    parentScope.ScopeClient.StopRecord();
                }
            }
            catch (Exception err)
            {
                if (err is TwinCAT.Ads.AdsErrorException)
                {
                    result = parentScope.ShowMessage("Stop Record failed! Disconnect Scope?", "Disconnet?", MessageBoxButtons.YesNo);
                    if (result == DialogResult.Yes)
                    {
                        DisConnect(true);
                    }
                }
                else
                {
                    parentScope.Errorhandler(err);
                }
            }
        }

        /// <summary>
        /// Same as StopRecord() except that endtime is passed to the client's StopRecord.
        /// </summary>
        internal void StopRecord(long endtime)
        {
            DialogResult result;
            try
            {
                // stop charts
                foreach (ScopeViewControlChart chart in parentScope.Charts)
                {
                    chart.ChartOperating.StopDisplay();
                }
                if (parentScope.State == ScopeViewControlStates.RECORD)
                {
                    parentScope.ScopeClient.StopRecord(endtime);
                }
            }
            catch (Exception err)
            {
                if (err is TwinCAT.Ads.AdsErrorException)
                {
                    result = parentScope.ShowMessage("Stop Record failed! Disconnect Scope?", "Disconnet?", MessageBoxButtons.YesNo);
                    if (result == DialogResult.Yes)
                    {
                        DisConnect(true);
                    }
                }
                else
                {
                    parentScope.Errorhandler(err);
                }
            }
        }

        /// <summary>
        /// Starts the displaying of all charts.
        /// </summary>
        public void StartAllDisplays()
        {
            // start charts
            foreach (ScopeViewControlChart chart in parentScope.Charts)
            {
                // Restarts live display for each chart without touching the recording.
                chart.ChartOperating.StartDisplay();
            }
        }

        /// <summary>
        /// Stops the displaying of all charts.
        /// </summary>
        public void StopAllDisplays()
        {
            // stop charts
            foreach (ScopeViewControlChart chart in parentScope.Charts)
            {
                // Stops chart displays only; unlike StopRecord, the client keeps recording.
                chart.ChartOperating.StopDisplay();
            }
        }

        /// <summary>
        /// Saves data to a csv file.
        /// </summary>
        /// <param name="path">File Path</param>
        public void ExportData(string path)
        {
            // Three phases: each enabled channel is read separately into its own temporary file,
            // then a header is written, then the temporary files are merged line by line into
            // side-by-side columns. Arrays are sized by the enabled channel count, and a wrong
            // extension throws before any file is created.
            System.IO.FileStream[] interimFileStreams = new System.IO.FileStream[parentScope.EnabledChannelCount];
            System.IO.StreamWriter[] interimFileWriters = new System.IO.StreamWriter[parentScope.EnabledChannelCount];
            System.IO.StreamReader[] interimFileReaders = new System.IO.StreamReader[parentScope.EnabledChannelCount];
            System.IO.FileInfo fileInfo = new FileInfo(path);
            if (fileInfo.Extension != ScopeViewControl.ScopeExportCSVExtension
                && fileInfo.Extension != ScopeViewControl.ScopeExportTXTExtension)
                throw new FileLoadException(Resources.Exception_Message_LoadDataFile_FileTypeInvalid);

            FileStream fileStream = System.IO.File.Create(path);
            StreamWriter fileWriter = new StreamWriter(fileStream);
            
            int i = 0;
            try
            {
                foreach (ScopeViewControlChannel channel in parentScope.Channels)
                {
                    if (!channel.Acquisition.Disabled)
                    {
                        string interimFilePathName = channel.Name;
                        // The cleaned channel name plus the running index keeps two channels with
                        // the same name apart, for example index 2 gives the cleaned name followed
                        // by "2.tmp" in the target directory.
                        interimFilePathName = TwinCAT.Scope2.Tools.CeanFileName.CleanFileName(interimFilePathName);
                        interimFilePathName = fileInfo.Directory + "\\" + interimFilePathName + i + ".tmp";
                        // DeleteOnClose removes the temporary files when the finally block closes
                        // them; writer and reader share one stream, which is rewound before the
                        // merge.
                        interimFileStreams[i] = File.Create(interimFilePathName, 1000, FileOptions.Asynchronous | FileOptions.DeleteOnClose);
                        interimFileWriters[i] = new StreamWriter(interimFileStreams[i]);
                        interimFileReaders[i] = new StreamReader(interimFileStreams[i]);
                        i++;
                    }
                }

                ProgressBox.WorkDelegate wd = delegate(BackgroundWorker worker, DoWorkEventArgs e)
                {
                    try
                    {
                        int groupNumber;
                        // A frame mode group is created and given the text export handler, which
                        // writes the rows for the channel bound at that moment.
                        groupNumber = parentScope.ScopeClient.AddGroup(scopeDisplayModes.Frame);
                        TwinCAT.Scope2.ScopeClient.DisplayGroup dg = parentScope.ScopeClient.GetGroup(groupNumber);
                        dg.DisplayEvent +=
                            new EventHandler<DisplayFrameEventArgs>(dg_DisplayEvent_TextExport);

                        float progressPosition = 0;
                        int channelIndex = 0;
                        foreach (ScopeViewControlChannel scvChan in parentScope.Channels)
                        {
                            if (!scvChan.Acquisition.Disabled)
                            {
                                dg.BindChannel(scvChan.ScopeClientChannel);
                                // Points the shared writer fields at this channel's temporary file
                                // and clears the last time so its first sample is accepted.
                                exportFileStream = interimFileStreams[channelIndex];
                                exportWriter = interimFileWriters[channelIndex];
                                lastTextExportTime = 0;

                                // With forced oversampling the step is divided by the oversample
                                // factor, for example 10,000 over 10 gives 1,000.
                                uint sampleTime = scvChan.Acquisition.SampleTime;
                                if (scvChan.Acquisition.ForceOversampling)
                                {
                                    sampleTime = sampleTime / scvChan.Acquisition.Oversample;
                                }

                                int blockSize = 1000;
                                // Counts blocks of 1000 samples plus one; a span of 2,500,000 with
                                // step 1,000 gives 1 + 2 = 3 blocks, and with two enabled channels
                                // each block adds 100 / 6 ≈ 16.7 percent.
                                long blockCount = 1 + (dg.EndTime - dg.RecordStartTime) / (blockSize * sampleTime);
                                float blockProgress = 100f / (blockCount * parentScope.EnabledChannelCount);
                                for (int blockNumber = 0; blockNumber < blockCount; blockNumber++)
                                {
                                    // Cancelling returns false, so the merge is skipped and the
                                    // target file is left as created.
                                    if (worker.CancellationPending) return false;
                                    // The last block is shortened: in the example above the third
                                    // block starts 2,000,000 in, has 500 samples left and gets
                                    // length 500; fewer than one sample ends the channel.
                                    long blockStart = dg.RecordStartTime + blockNumber * blockSize * sampleTime;
                                    long blockDiff = (dg.EndTime - blockStart) / sampleTime;
                                    if (blockDiff < 1)
                                    {
                                        break;
                                    }
                                    long blockLength = blockDiff <= blockSize ? blockDiff : blockSize;
                                    // Sets the frame to blockLength samples over blockLength steps
                                    // before moving to the block start.
                                    dg.SetFrameWidth(blockLength * sampleTime, (uint)blockLength);
                                    dg.Goto(dg.RecordStartTime + blockNumber * blockSize * sampleTime);
                                    // Reset, request, then wait up to 5 seconds for the handler to
                                    // set the event; after a timeout the loop moves on anyway.
                                    exportReadyEvent.Reset();
                                    dg.GetDisplay();
                                    exportReadyEvent.WaitOne(5000, false);
                                    progressPosition += blockProgress;
                                    worker.ReportProgress((int)progressPosition);
                                }
                                dg.UnbindChannel(scvChan.ScopeClientChannel);
                                channelIndex++;
                            }
                        }
                        return true;
                    }
                    catch (Exception)
                    {
                        // Any error returns false, so ProgressBox's result skips the merge.
                        return false;
                    }
                };

                DialogResult result = ProgressBox.Show(parentScope, TwinCAT.Scope2.View.ScopeViewControlLib.Properties.Resources.Message_Caption_ProgressDataSave, 100, wd);
                if (result == DialogResult.OK)
                {
                    // The header writers use the shared fields, so they are pointed at the final
                    // file first.
                    exportFileStream = fileStream;
                    exportWriter = fileWriter;
                    WriteCSVCommonHeader();
                    WriteCSVChannelHeader();
                    
                    int endCount = 0;
                    bool[] endReached = new bool[parentScope.EnabledChannelCount];
                    int subTimeout = Environment.TickCount;
                    long[] streamLengths = new long[interimFileStreams.Length];
                    for (int j = 0; j < interimFileStreams.Length; j++)
                    {
                        streamLengths[j] = interimFileStreams[j].Length;
                        // Readers start from the beginning of what the worker wrote.
                        interimFileStreams[j].Position = 0;
                    }
                    // Each pass writes one line per channel into a single row; an exhausted
                    // channel writes padding cells. With channel A holding 3 lines and B holding
                    // 1, rows are A1 B1, A2 pad, A3 pad, then a padding-only row in the pass where
                    // A runs out.
                    while (endCount < parentScope.EnabledChannelCount)
                    {
                        for (int j = 0; j < parentScope.EnabledChannelCount; j++)
                        {
                            string line;
                            if (!endReached[j] && (line = interimFileReaders[j].ReadLine()) != null)
                            {
                                // Lines from the temporary files already end with a separator, so
                                // writing them back to back keeps the columns aligned.
                                fileWriter.Write(line);
                            }
                            else
                            {
                                if (!endReached[j])
                                {
                                    endReached[j] = true;
                                    endCount++;
                                }
                                // Two blank cells stand in for the time and value columns of a
                                // channel with no more data.
                                fileWriter.Write(" {0} {1}", sep, sep);
                            }
                        }
                        fileWriter.WriteLine(); 
                    }
                    // Written after the last merged row.
                    fileWriter.WriteLine("EOF");
                }

            }
            finally
            {
                // Closing the writer also closes the target stream; the temporary streams are
                // closed below, which deletes them.
                if (fileWriter != null)
                {
                    fileWriter.Close();
                }
                if (exportFileStream != null)
                {
                    exportFileStream.Close();
                }
                if (interimFileStreams != null)
                {
                    for (int k = 0; k < parentScope.EnabledChannelCount; k++)
                    {
                        if (interimFileStreams[k] != null)
                        {
                            interimFileStreams[k].Close();
                        }
                    }
                }
            }

        }


        /// <summary>
        /// Writes the Name, File, StartRecord and EndRecord rows; the client times are written raw
        /// and again as long date and long time, read as Windows file times converted to local time
        /// by FromFileTime.
        /// </summary>
        private void WriteCSVCommonHeader()
        {
            exportWriter.WriteLine("Name{0}{1}{2}", sep, parentScope.Name, sep);
            exportWriter.WriteLine("File{0}{1}{2}", sep, fileName, sep);
            
            DateTime startRecordTime = DateTime.FromFileTime(parentScope.ScopeClient.StartTime);
            string startRecordDate = startRecordTime.ToLongDateString();
            string startRecordTimeStr = startRecordTime.ToLongTimeString();
            exportWriter.WriteLine("StartRecord{0}{1}{2}{3}{4}{5}", sep, parentScope.ScopeClient.StartTime, sep, startRecordDate, sep, startRecordTimeStr, sep);

            DateTime endRecordTime = DateTime.FromFileTime(parentScope.ScopeClient.EndTime);
            string endRecordDate = endRecordTime.ToLongDateString();
            string endRecordTimeStr = endRecordTime.ToLongTimeString();
            exportWriter.WriteLine("EndRecord{0}{1}{2}{3}{4}{5}", sep, parentScope.ScopeClient.EndTime, sep, endRecordDate, sep, endRecordTimeStr, sep);
            exportWriter.WriteLine();
            exportWriter.Flush();
        }


        /// <summary>
        /// One row per attribute, each enabled channel adding a label and value pair, so the header
        /// lines up with the two columns per channel in the merged body. SampleTime is divided by
        /// 10000.0 for the ms label, so 10,000 prints as 1, and BitMask prints as 0x followed by
        /// hex digits.
        /// </summary>
        private void WriteCSVChannelHeader()
        {
            // write channel Names
            exportWriter.WriteLine();
            foreach (ScopeViewControlChannel chan in parentScope.Channels)
            {
                if (!chan.Acquisition.Disabled)
                    exportWriter.Write("Name{0}{1}{2}", sep, chan.Name, sep);
            }
            exportWriter.WriteLine();

            // write channel NetIds
            foreach (ScopeViewControlChannel chan in parentScope.Channels)
            {
                if (!chan.Acquisition.Disabled)
                    exportWriter.Write("NetId{0}{1}{2}", sep, chan.Acquisition.AmsNetIdString, sep);
            }
            exportWriter.WriteLine();

            //write ADS Ports
            foreach (ScopeViewControlChannel chan in parentScope.Channels)
            {
                if (!chan.Acquisition.Disabled)
                    exportWriter.Write("Port{0}{1}{2}", sep, chan.Acquisition.TargetPort, sep);
            }
            exportWriter.WriteLine();

            // write samptle times
            foreach (ScopeViewControlChannel chan in parentScope.Channels)
            {
                if (!chan.Acquisition.Disabled)
                    exportWriter.Write("SampleTime[ms]{0}{1}{2}", sep, chan.Acquisition.SampleTime / 10000.0, sep);
            }
            exportWriter.WriteLine();

            // write symbol based
            foreach (ScopeViewControlChannel chan in parentScope.Channels)
            {
                if (!chan.Acquisition.Disabled)
                    exportWriter.Write("SymbolBased{0}{1}{2}", sep, chan.Acquisition.IsSymbolBased, sep);
            }
            exportWriter.WriteLine();

            // write names
            foreach (ScopeViewControlChannel chan in parentScope.Channels)
            {
                if (!chan.Acquisition.Disabled)
                    exportWriter.Write("SymbolName{0}{1}{2}", sep, chan.Acquisition.SymbolName, sep);
            }
            exportWriter.WriteLine();

            // write comments
            foreach (ScopeViewControlChannel chan in parentScope.Channels)
            {
                if (!chan.Acquisition.Disabled)
                    exportWriter.Write("SymbolComment{0}{1}{2}", sep, chan.Acquisition.SymbolComment, sep);
            }
            exportWriter.WriteLine();

            foreach (ScopeViewControlChannel chan in parentScope.Channels)
            {
                if (!chan.Acquisition.Disabled)
                    exportWriter.Write("IndexGroup{0}{1}{2}", sep, chan.Acquisition.IndexGroup, sep);
            }
            exportWriter.WriteLine();

            foreach (ScopeViewControlChannel chan in parentScope.Channels)
            {
                if (!chan.Acquisition.Disabled)
                    exportWriter.Write("IndexOffset{0}{1}{2}", sep, chan.Acquisition.IndexOffset, sep);
            }
            exportWriter.WriteLine();

            foreach (ScopeViewControlChannel chan in parentScope.Channels)
            {
                if (!chan.Acquisition.Disabled)
                    exportWriter.Write("Data-Type{0}{1}{2}", sep, chan.Acquisition.DataType, sep);
            }
            exportWriter.WriteLine();

            foreach (ScopeViewControlChannel chan in parentScope.Channels)
            {
                if (!chan.Acquisition.Disabled)
                    exportWriter.Write("VariableSize{0}{1}{2}", sep, chan.Acquisition.VariableSize, sep);
            }
            exportWriter.WriteLine();

            foreach (ScopeViewControlChannel chan in parentScope.Channels)
            {
                if (!chan.Acquisition.Disabled)
                    exportWriter.Write("Offset{0}{1}{2}", sep, chan.Style.Offset, sep);
            }
            exportWriter.WriteLine();

            foreach (ScopeViewControlChannel chan in parentScope.Channels)
            {
                if (!chan.Acquisition.Disabled)
                    exportWriter.Write("ScaleFactor{0}{1}{2}", sep, chan.Style.ScaleFactor, sep);
            }
            exportWriter.WriteLine();

            foreach (ScopeViewControlChannel chan in parentScope.Channels)
            {
                if (!chan.Acquisition.Disabled)
                    exportWriter.Write("BitMask{0}0x{1:x}{2}", sep, chan.Style.BitMask, sep);
            }
            exportWriter.WriteLine();
            exportWriter.WriteLine();
            exportWriter.Flush();
        }

        /// <summary>
        /// Writes one text row per sample index: the time relative to record start divided by
        /// 10000, then the value, scaled when the channel style needs it. A row is written only
        /// when its time is later than the last written time or nothing has been written yet, which
        /// removes repeated points where blocks meet. Errors are swallowed and the finally block
        /// releases the waiting loop.
        /// </summary>
        private void dg_DisplayEvent_TextExport(object sender, DisplayFrameEventArgs e)
        {
            try
            {
                // Refresh-only notifications carry no values and are ignored.
                if (e.RefreshTimeOnly)
                    return;

                // The longest frame sets how many indices are visited; shorter frames get blank
                // cells.
                int displayWidth = 0;
                foreach (DisplayFrameEventArgs.ChannelFrame frame in e.ChannelFrames)
                {
                    if (frame.Values.Count > displayWidth)
                        displayWidth = frame.Values.Count;
                }
                for (int i = 0; i < displayWidth; i++)
                {
                    bool newStoreToExport = false;
                    foreach (DisplayFrameEventArgs.ChannelFrame frame in e.ChannelFrames)
                    {
                        if (frame.Values.Count > i)
                        {

                            // For example a sample 25,000 after the record start gives 2.5; "R"
                            // keeps the double exactly on round-trip.
                            double cTime = (double)(frame.Times[i] - e.StartRecordTime) / 10000;
                            if ((double)lastTextExportTime < (double)cTime | (double)lastTextExportTime == 0)
                            {
                                newStoreToExport = true;
                                lastTextExportTime = cTime;

                                string timestr = ((double)cTime).ToString("R") + sep;
                                exportWriter.Write(timestr);
                                bool calc = false;
                                ScopeViewControlChannel c = null;
                                if (frame.Channel.Tag is ScopeViewControlChannel)
                                {
                                    c = (ScopeViewControlChannel)frame.Channel.Tag;
                                    // Scaling is applied only when offset, scale factor or bit
                                    // mask differ from their neutral values of 0, 1 and all bits
                                    // set.
                                    if (c.Style.Offset != 0 || c.Style.ScaleFactor != 1 || c.Style.BitMask != 0xFFFFFFFFFFFFFFFF)
                                    {
                                        calc = true;
                                    }
                                }
                                if (calc)
                                {
                                    double offset = c.Style.Offset;
                                    double scale = c.Style.ScaleFactor;
                                    ulong mask = c.Style.BitMask;

                                    double calcVal = 0;
                                    // Booleans are not masked: offset plus the scale factor when
                                    // true, so offset 1 and scale 2 give 3 for true and 1 for
                                    // false.
                                    if (frame.Values[i] is bool)
                                    {
                                        calcVal =  c.Style.Offset;
                                        if (frame.Values[i] is bool)
                                            calcVal += (bool)frame.Values[i] ? c.Style.ScaleFactor : 0;
                                    }
                                    else if (frame.Values[i] is sbyte)
                                        calcVal = ((sbyte)frame.Values[i] & (sbyte)mask) * scale + offset;
                                    else if (frame.Values[i] is short)
                                        calcVal = ((short)frame.Values[i] & (short)mask) * scale + offset;
                                    else if (frame.Values[i] is int)
                                        calcVal = ((int)frame.Values[i] & (int)mask) * scale + offset;
                                    else if (frame.Values[i] is long)
                                        calcVal = ((long)frame.Values[i] & (long)mask) * scale + offset;
                                    else if (frame.Values[i] is float)
                                        calcVal = ((float)frame.Values[i]) * scale + offset;
                                    else if (frame.Values[i] is double)
                                        calcVal = ((double)frame.Values[i]) * scale + offset;
                                    else if (frame.Values[i] is byte)
                                        calcVal = ((byte)frame.Values[i] & (byte)mask) * scale+ offset;
                                    else if (frame.Values[i] is ushort)
                                        calcVal = ((ushort)frame.Values[i] & (ushort)mask) * scale + offset;
                                    else if (frame.Values[i] is uint)
                                        calcVal = ((uint)frame.Values[i] & (uint)mask) * scale + offset;
                                    else if (frame.Values[i] is ulong)
                                        calcVal = ((ulong)frame.Values[i] & mask) * scale + offset;

                                    // Integer values are masked in their own type and then scaled;
                                    // an int 0x1234 with mask 0xFF, scale 0.5 and offset 10 gives
                                    // 0x34 = 52, then 26 + 10 = 36. Float and double values skip
                                    // the mask.
                                    exportWriter.Write(((double)calcVal).ToString("R") + sep);
                                }
                                else
                                {
                                    // Unscaled booleans are written as 1 or 0; floating point
                                    // values use "R" and integers their plain ToString.
                                    if (frame.Values[i] is bool)
                                        if ((bool)frame.Values[i])
                                            exportWriter.Write("1" + sep);
                                        else
                                            exportWriter.Write("0" + sep);

                                    else if (frame.Values[i] is sbyte)
                                        exportWriter.Write(((sbyte)frame.Values[i]).ToString() + sep);
                                    else if (frame.Values[i] is short)
                                        exportWriter.Write(((short)frame.Values[i]).ToString() + sep);
                                    else if (frame.Values[i] is int)
                                        exportWriter.Write(((int)frame.Values[i]).ToString() + sep);
                                    else if (frame.Values[i] is long)
                                        exportWriter.Write(((long)frame.Values[i]).ToString() + sep);
                                    else if (frame.Values[i] is float)
                                        exportWriter.Write(((float)frame.Values[i]).ToString("R") + sep);
                                    else if (frame.Values[i] is double)
                                        exportWriter.Write(((double)frame.Values[i]).ToString("R") + sep);
                                    else if (frame.Values[i] is byte)
                                        exportWriter.Write(((byte)frame.Values[i]).ToString() + sep);
                                    else if (frame.Values[i] is ushort)
                                        exportWriter.Write(((ushort)frame.Values[i]).ToString() + sep);
                                    else if (frame.Values[i] is uint)
                                        exportWriter.Write(((uint)frame.Values[i]).ToString() + sep);
                                    else if (frame.Values[i] is ulong)
                                        exportWriter.Write(((ulong)frame.Values[i]).ToString() + sep);
                                }


                            }
                        }
                        else
                        {

                            // Two separators keep the time and value columns aligned for a frame
                            // with no value at this index.
                            exportWriter.Write(sep);
                            exportWriter.Write(sep);
                        }
                    }
                    if (newStoreToExport)
                        exportWriter.WriteLine();
                }

            }
            catch (Exception)
            {
            }
            finally
            {
                // Flushing makes the block reach the file before the loop continues, and setting
                // the event releases the WaitOne in the export loop even after an error.
                exportWriter.Flush();
                exportReadyEvent.Set();
            }
        }


        /// <summary>
        /// Returns the Scope Measurement as binary data.
        /// </summary>
        public void ExportDataBinary(string path)
        {
            
            // Reserves space for the header, writes each enabled channel's samples one after
            // another, and on OK writes the header with each channel's data start, size and sample
            // count at offset 0. Without OK the reserved header area stays unwritten; exceptions
            // outside the worker are not caught and reach the caller after the stream is closed.
            try
            {

                FileInfo fileInfo = new FileInfo(path);
                if (fileInfo.Extension != ScopeViewControl.ScopeExportBinaryExtention)
                    throw new FileLoadException(Resources.Exception_Message_LoadDataFile_FileTypeInvalid);
                exportFileStream = System.IO.File.Create(path);
                exportBinWriter = new System.IO.BinaryWriter(exportFileStream);

                List<BinaryChannelHeader> channelHeaderList = new List<BinaryChannelHeader>();
                foreach (ScopeViewControlChannel chan in parentScope.Channels)
                {
                    if (!chan.Acquisition.Disabled)
                    {
                        // One header per enabled channel, in the same order as the data blocks
                        // written below.
                        channelHeaderList.Add(new BinaryChannelHeader(chan.Name, chan.Acquisition, chan.Style));
                    }
                }

                BinaryFileHeader binHeader;

                binHeader = new BinaryFileHeader(this.parentScope.Name, parentScope.ScopeClient.StartTime, parentScope.ScopeClient.EndTime, (channelHeaderList.ToArray()));

                // Skips the header area so the data starts at HeaderSize.
                exportFileStream.Seek(binHeader.HeaderSize, SeekOrigin.Begin);

                ProgressBox.WorkDelegate wd = delegate(BackgroundWorker worker, DoWorkEventArgs e)
                {
                    try
                    {
                        int groupNumber;
                        groupNumber = parentScope.ScopeClient.AddGroup(scopeDisplayModes.Frame);
                        TwinCAT.Scope2.ScopeClient.DisplayGroup dg = parentScope.ScopeClient.GetGroup(groupNumber);
                        dg.DisplayEvent +=
                                new EventHandler<DisplayFrameEventArgs>(dg_DisplayEvent_BinaryExport);

                        int channelIndex = 0;
                        float progressPosition = 0;
                        foreach (ScopeViewControlChannel scvChan in parentScope.Channels)
                        {
                            if (!scvChan.Acquisition.Disabled)
                            {

                                uint sampleTime = scvChan.Acquisition.SampleTime;
                                if (scvChan.Acquisition.ForceOversampling)
                                {
                                    sampleTime = sampleTime / scvChan.Acquisition.Oversample;
                                }

                                // Starting one step before 0 makes a first sample at offset 0
                                // match the expected step.
                                lastBinaryExportTime = -sampleTime;
                                dg.BindChannel(scvChan.ScopeClientChannel);
                                // The channel's data begins at the current stream position.
                                binHeader.ChannelHeader[channelIndex].DataStartPosition = exportFileStream.Position;

                                int blockSize = 1000;
                                // Same blocking as the text export: blocks of 1000 samples plus
                                // one, with the last block shortened.
                                long blockCount = 1 + (dg.EndTime - dg.RecordStartTime) / (blockSize * sampleTime);
                                float blockProgress = 100f / (parentScope.EnabledChannelCount * blockCount);
                                for (int blockNumber = 0; blockNumber < blockCount; blockNumber++)
                                {
                                    if (worker.CancellationPending) return false;
                                    long blockStart = dg.RecordStartTime + blockNumber * blockSize * sampleTime;
                                    long blockDiff = (dg.EndTime - blockStart) / sampleTime;
                                    if (blockDiff < 1)
                                    {
                                        break;
                                    }
                                    long blockLength = blockDiff <= blockSize ? blockDiff : blockSize;
                                    dg.SetDisplayWidth(blockLength * sampleTime, (uint)blockLength);
                                    dg.Goto(dg.RecordStartTime + blockNumber * blockSize * sampleTime);
                                    exportReadyEvent.Reset();
                                    dg.GetDisplay();
                                    // Waits up to 5 seconds for the binary handler to write the
                                    // block.
                                    exportReadyEvent.WaitOne(5000, false);
                                    progressPosition += blockProgress;
                                    worker.ReportProgress((int)progressPosition);
                                }

                                dg.UnbindChannel(scvChan.ScopeClientChannel);
                                binHeader.ChannelHeader[channelIndex].DataSize = exportFileStream.Position - binHeader.ChannelHeader[channelIndex].DataStartPosition;
                                // Each sample is a 4-byte time plus the value, so 1,200 bytes with
                                // VariableSize 8 give 100 samples.
                                binHeader.ChannelHeader[channelIndex].SampleCount = binHeader.ChannelHeader[channelIndex].DataSize / (4 + binHeader.ChannelHeader[channelIndex].VariableSize);
                                channelIndex++;
                            }
                        }
                        return true;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                };

                DialogResult result = ProgressBox.Show(parentScope, TwinCAT.Scope2.View.ScopeViewControlLib.Properties.Resources.Message_Caption_ProgressDataSave, 100, wd);

                if (result == DialogResult.OK)
                {
                    // Flushes buffered data before seeking back to write the header.
                    exportBinWriter.Flush();
                    exportFileStream.Seek(0, SeekOrigin.Begin);
                    binHeader.ToWriter(exportFileStream);
                }
            }
            finally
            {
                if (exportFileStream != null)
                {
                    exportFileStream.Close();
                }
            }
        }


        /// <summary>
        /// Writes a 4-byte uint time and the typed value for each sample exactly one step after the
        /// last written one. A repeated time is skipped, a sample that arrives early is dropped,
        /// and a gap gets a zero value stamped one step before the sample, after which the same
        /// index is visited again.
        /// </summary>
        private void dg_DisplayEvent_BinaryExport(object sender, DisplayFrameEventArgs e)
        {
            try
            {
                if (e.RefreshTimeOnly)
                    return;

                int displayWidth = 0;
                foreach (DisplayFrameEventArgs.ChannelFrame frame in e.ChannelFrames)
                {
                    if (frame.Values.Count > displayWidth)
                        displayWidth = frame.Values.Count;
                }
                for (int i = 0; i < displayWidth; i++)
                {
                    foreach (DisplayFrameEventArgs.ChannelFrame frame in e.ChannelFrames)
                    {
                        if (frame.Values.Count > i)
                        {
                            // DB is the sample time relative to record start.
                            long DB = frame.Times[i] - e.StartRecordTime;
                            ScopeViewControlChannel channel = (ScopeViewControlChannel)frame.Channel.Tag;
                            uint sampleTime = channel.Acquisition.SampleTime;
                            if (channel.Acquisition.ForceOversampling)
                            {
                                sampleTime = sampleTime / channel.Acquisition.Oversample;
                            }
                            // Expected step: with the last time 1,000 and a step of 1,000, a
                            // sample at 2,000 is written directly.
                            if ((long)DB - lastBinaryExportTime == sampleTime)
                            {
                                lastBinaryExportTime = (long)DB;
                                exportBinWriter.Write((uint)DB);
                                if (frame.Values[i] is bool)
                                    exportBinWriter.Write((bool)frame.Values[i]);

                                else if (frame.Values[i] is sbyte)
                                    exportBinWriter.Write((sbyte)frame.Values[i]);
                                else if (frame.Values[i] is short)
                                    exportBinWriter.Write((short)frame.Values[i]);
                                else if (frame.Values[i] is int)
                                    exportBinWriter.Write((int)frame.Values[i]);
                                else if (frame.Values[i] is long)
                                    exportBinWriter.Write((long)frame.Values[i]);
                                else if (frame.Values[i] is float)
                                    exportBinWriter.Write((float)frame.Values[i]);
                                else if (frame.Values[i] is double)
                                    exportBinWriter.Write((double)frame.Values[i]);
                                else if (frame.Values[i] is byte)
                                    exportBinWriter.Write((byte)frame.Values[i]);
                                else if (frame.Values[i] is ushort)
                                    exportBinWriter.Write((ushort)frame.Values[i]);
                                else if (frame.Values[i] is uint)
                                    exportBinWriter.Write((uint)frame.Values[i]);
                                else if (frame.Values[i] is ulong)
                                    exportBinWriter.Write((ulong)frame.Values[i]);
                            }
                            else
                            {

                                // The same time again, for example from overlapping blocks, is not
                                // written twice.
                                if (lastBinaryExportTime == (long)DB)
                                    continue;

                                // instert null value in stream instead of expected value

                                if ((long)lastBinaryExportTime + sampleTime < (long)DB)
                                {
                                    // With the last time 1,000, step 1,000 and DB 3,000, a zero is
                                    // written at 2,000; the decrement makes the outer loop revisit
                                    // this index, where 3,000 is then exactly one step on and gets
                                    // written.
                                    i--;

                                    lastBinaryExportTime = DB - sampleTime;
                                    exportBinWriter.Write((uint)(DB - sampleTime));

                                    // The placeholder takes its type from the frame's first value
                                    // so its size matches the channel's real samples.
                                    if (frame.Values[0] is bool)
                                        exportBinWriter.Write(false);

                                    else if (frame.Values[0] is sbyte)
                                        exportBinWriter.Write((sbyte)0);
                                    else if (frame.Values[0] is short)
                                        exportBinWriter.Write((short)0);
                                    else if (frame.Values[0] is int)
                                        exportBinWriter.Write((int)0);
                                    else if (frame.Values[0] is long)
                                        exportBinWriter.Write((long)0);
                                    else if (frame.Values[0] is float)
                                        exportBinWriter.Write((float)0);
                                    else if (frame.Values[0] is double)
                                        exportBinWriter.Write((double)0);
                                    else if (frame.Values[0] is byte)
                                        exportBinWriter.Write((byte)0);
                                    else if (frame.Values[0] is ushort)
                                        exportBinWriter.Write((ushort)0);
                                    else if (frame.Values[0] is uint)
                                        exportBinWriter.Write((uint)0);
                                    else if (frame.Values[0] is ulong)
                                        exportBinWriter.Write((ulong)0);
                                }
                                // scip value because it is no needed in bin export
                                else if ((long)lastBinaryExportTime + sampleTime > (long)DB)
                                {
                                    // A sample closer than one step after the last written one is
                                    // dropped.
                                    continue;
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception)
            {
                // Ignore Error
            }
            finally
            {
                // Always releases the waiting export loop, even after an ignored error.
                exportReadyEvent.Set();
            }
        }

        /// <summary>
        /// Invokes the exporting procedure to the ExportDataEvent event.
        /// </summary>
        /// <param name="blockWidth">Interval size between event invokes.</param>
        /// <param name="mode">Exporting mode.</param>
        /// <returns>Returns if the operation succeeded.</returns>
        public bool InvokeExportToEvent(long blockWidth, ExportMode mode, Boolean showProgress)
        {
            // With showProgress the export runs on the ProgressBox worker and succeeds only on an
            // OK result; otherwise it runs on the calling thread without a worker, so progress
            // reporting and worker cancellation are skipped.
            if (showProgress)
            {
                ProgressBox.WorkDelegate wd = delegate(BackgroundWorker worker, DoWorkEventArgs e)
                {
                    return this.ExportToEvent(blockWidth, mode, worker);
                };

                DialogResult result = ProgressBox.Show(parentScope, View.ScopeViewControlLib.Properties.Resources.Message_Caption_ProgressDataSave, 100, wd);
                return result == DialogResult.OK;
            }
            else
                return ExportToEvent(blockWidth, mode, null);
        }

        /// <summary>
        /// Clears the cancel flag, stores the mode, creates a frame group with the event handler
        /// and dispatches by mode. An unknown mode or any exception returns false, and the finally
        /// block removes the group once it was created, which the initial -1 detects.
        /// </summary>
        private bool ExportToEvent(long blockWidth, ExportMode mode, BackgroundWorker worker)
        {
            int groupNumber = -1;
            try
            {
                cancelExport = false;
                exportMode = mode;
                groupNumber = parentScope.ScopeClient.AddGroup(scopeDisplayModes.Frame);
                TwinCAT.Scope2.ScopeClient.DisplayGroup dg = parentScope.ScopeClient.GetGroup(groupNumber);
                dg.DisplayEvent += new EventHandler<DisplayFrameEventArgs>(dg_DisplayEvent_ExportToEvent);

                switch (mode)
                {
                    case ExportMode.Channels_in_Rows:
                        return this.ExportChannelsInRows(dg, blockWidth, worker);

                    case ExportMode.Channels_in_Columns:
                        return this.ExportChannelsInColumns(dg, blockWidth, worker);

                    default:
                        return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (groupNumber >= 0)
                    parentScope.ScopeClient.RemoveGroup(groupNumber);
            }
        }

        /// <summary>
        /// Exports each enabled channel on its own, block by block over blockWidth, resetting
        /// lastEventExportTime to one sample time below zero before each channel.
        /// </summary>
        private bool ExportChannelsInRows(TwinCAT.Scope2.ScopeClient.DisplayGroup dg, long blockWidth, BackgroundWorker worker)
        {
            float progressPosition = 0;

            // For example a span of 10,000,000 and blockWidth 1,000,000 give 11 blocks, so with 3
            // enabled channels the subscriber is told 33 frames.
            long blockCount = 1 + (dg.EndTime - dg.RecordStartTime) / blockWidth;
            exportFrameCount = (uint)(blockCount * parentScope.EnabledChannelCount);
            exportFrameNumber = 0;

            foreach (ScopeViewControlChannel scvChan in parentScope.EnabledChannels)
            {
                lastEventExportTime = -(long)scvChan.Acquisition.SampleTime;
                dg.BindChannel(scvChan.ScopeClientChannel);
                // Two points more than one block width holds, so consecutive frames overlap; with
                // blockWidth 1,000,000 and SampleTime 10,000 that is 102 points covering
                // 1,020,000, and the handler drops the repeated points.
                int blockSlize = 2 + (int)(blockWidth / (long)scvChan.Acquisition.SampleTime);
                float blockProgress = 100f / (parentScope.EnabledChannelCount * blockCount);
                for (int blockNumber = 0; blockNumber < blockCount; blockNumber++)
                {
                    if (worker != null && worker.CancellationPending) return false;
                    // Set by the handler after an error, so the export stops before the next
                    // block.
                    if (cancelExport) return false;
                    long blockStart = dg.RecordStartTime + blockNumber * blockWidth;
                    long blockDiff = (dg.EndTime - blockStart) / (long)scvChan.Acquisition.SampleTime;
                    if (blockDiff < 1)
                    {
                        break;
                    }
                    long blockLength = blockDiff <= blockSlize ? blockDiff : blockSlize;
                    dg.SetDisplayWidth(blockLength * (long)scvChan.Acquisition.SampleTime, (uint)blockLength);
                    dg.Goto(blockStart);
                    exportReadyEvent.Reset();
                    dg.GetDisplay();
                    // Waits up to exportTimeout for the handler before moving on.
                    exportReadyEvent.WaitOne(exportTimeout, false);
                    exportFrameNumber++;
                    if (worker != null)
                    {
                        progressPosition += blockProgress;
                        worker.ReportProgress((int)progressPosition);
                    }
                }
                dg.UnbindChannel(scvChan.ScopeClientChannel);
            }
            return true;
        }

        /// <summary>
        /// Binds all enabled channels at once and steps by blockWidth using the smallest sample
        /// time, so each frame carries every channel. With no enabled channels the smallest time
        /// stays 0 and the division below throws, which ExportToEvent turns into false.
        /// </summary>
        private bool ExportChannelsInColumns(TwinCAT.Scope2.ScopeClient.DisplayGroup dg, long blockWidth, BackgroundWorker worker)
        {
            uint smallestSampleTime = 0;
            foreach (ScopeViewControlChannel scvChan in parentScope.EnabledChannels)
            {
                if (smallestSampleTime == 0 || smallestSampleTime > scvChan.Acquisition.SampleTime)
                    smallestSampleTime = scvChan.Acquisition.SampleTime;
                dg.BindChannel(scvChan.ScopeClientChannel);
            }

            // With blockWidth 1,000,000 and smallest sample time 1,000 that is 1,002 points per
            // frame, slightly more than one block, so frames overlap.
            int blockSlize = 2 + (int)(blockWidth / (long)smallestSampleTime);
            long blockCount = 1 + (dg.EndTime - dg.RecordStartTime) / blockWidth;
            exportFrameCount = (uint)blockCount;
            exportFrameNumber = 0;

            // One smallest step before the client's start time, so a first sample exactly at the
            // start passes the handler's filter.
            lastEventExportTime = parentScope.ScopeClient.StartTime - smallestSampleTime;

            float progressPosition = 0;
            float blockProgress = 100f / blockCount;
            for (int blockNumber = 0; blockNumber < blockCount; blockNumber++)
            {
                if (worker != null && worker.CancellationPending) return false;
                if (cancelExport) return false;
                long blockStart = dg.RecordStartTime + blockNumber * blockWidth;
                long blockDiff = (dg.EndTime - blockStart) / (long)smallestSampleTime;
                if (blockDiff < 1)
                {
                    break;
                }
                long blockLength = blockDiff <= blockSlize ? blockDiff : blockSlize;
                // The frame spans blockLength shortest sample times with one point each, covering
                // all channels at once.
                dg.SetFrameWidth(blockLength * (long)smallestSampleTime, (uint)blockLength);
                dg.Goto(dg.RecordStartTime + blockNumber * blockWidth);
                exportReadyEvent.Reset();
                dg.GetDisplay();
                // Waits up to exportTimeout for the handler before the next block.
                exportReadyEvent.WaitOne(exportTimeout, false);
                exportFrameNumber++;
                if (worker != null)
                {
                    progressPosition += blockProgress;
                    worker.ReportProgress((int)progressPosition);
                }
            }
            // Unbinding after the loop matches the binding done before it.
            foreach (ScopeViewControlChannel scvChan in parentScope.EnabledChannels)
            {
                dg.UnbindChannel(scvChan.ScopeClientChannel);
            }
            return true;
        }

        /// <summary>
        /// Passes to ExportDataEvent only the samples later than lastEventExportTime, then moves
        /// that mark to the latest time passed on. An error sets cancelExport to stop the export,
        /// and the event is released in every case, including when nobody is subscribed.
        /// </summary>
        private void dg_DisplayEvent_ExportToEvent(object sender, DisplayFrameEventArgs e)
        {
            try
            {
                if (ExportDataEvent == null)
                    return;
                if (!e.RefreshTimeOnly)
                {
                    // One slot per frame; a frame with nothing new keeps a null slot.
                    ExportDataEventArgs.ChannelFrame[] channelFrames = new ExportDataEventArgs.ChannelFrame[e.ChannelFrames.Count];

                    long eventExportBlockEnd = lastEventExportTime;

                    for (int i = 0; i < e.ChannelFrames.Count; i++)
                    {
                        List<long> times = e.ChannelFrames[i].Times;
                        // For example with the mark at 5,000 and times 4,000, 5,000, 6,000 and
                        // 7,000 the index is 2, so 6,000 and 7,000 are passed on and the block end
                        // becomes 7,000.
                        int frameTimesIndex = times.FindIndex(t => t > lastEventExportTime);
                        if (frameTimesIndex < 0)
                            continue;
                        else
                        {
                            int frameTimesCount = e.ChannelFrames[i].Times.Count - frameTimesIndex;
                            if (frameTimesCount > 0)
                            {
                                channelFrames[i] = new ExportDataEventArgs.ChannelFrame(
                                    (ScopeViewControlChannel)e.ChannelFrames[i].Channel.Tag,
                                    e.ChannelFrames[i].Times.GetRange(frameTimesIndex, frameTimesCount),
                                    e.ChannelFrames[i].Values.GetRange(frameTimesIndex, frameTimesCount));
                            }
                            long lastChannelTime = channelFrames[i].Times[channelFrames[i].Times.Count - 1];
                            if (lastChannelTime > eventExportBlockEnd)
                                eventExportBlockEnd = lastChannelTime;
                        }
                    }

                    // Later frames start after the latest time passed on in this one.
                    lastEventExportTime = eventExportBlockEnd;

                    ExportDataEventArgs args = new ExportDataEventArgs(e.StartRecordTime, e.EndTime, e.DisplayStartTime, exportMode, exportFrameCount, exportFrameNumber, channelFrames);
                    // Subscribers are called only when the first channel has new samples.
                    if (args.ChannelFrames[0] != null)
                        ExportDataEvent.Invoke(this, args);

                }
            }
            catch (Exception)
            {
                this.cancelExport = true;
            }
            finally
            {
                exportReadyEvent.Set();
            }
        }

        /// <summary>
        /// Export data event invoked by client.
        /// </summary>
        public event EventHandler<ExportDataEventArgs> ExportDataEvent;

        #endregion
        /// <summary>
        /// Includes the parent's title when attached, which keeps several scopes apart in displays.
        /// </summary>
        public override string ToString()
        {
            if (parentScope != null)
                return parentScope.Title + ".Operating";
            else
                return "Operating";
        }

        #region ICloneable Members

        /// <summary>
        /// Uses the copy constructor, so the clone carries the six persisted settings and is not
        /// attached to any parent.
        /// </summary>
        public object Clone()
        {
            Operating result = new Operating(this);
            return result;
        }

        #endregion


        #region ILayoutEvent Members

        /// <summary>
        /// Applies style to the operatin member
        /// </summary>
        public void ApplyStyle(Operating operating)
        {
            // Only the colour is applied; ColorChanged is raised if it differs.
            this.Color = operating.Color;
        }


        #endregion

        #region IDisposable Members
        /// <summary>
        /// Set by Dispose(bool) and exposed through Disposed.
        /// </summary>
        bool disposed = false;


        /// <summary>
        /// Test if controls containd objects are disposed.
        /// </summary>
        public bool Disposed
        {
            get { return disposed; }
        }

        /// <summary>
        /// Disposing assciated data
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // On explicit dispose, releases any export stream and writers still held in the shared
            // fields; on the finalizer path nothing is touched, and the flag is set either way.
            if (!disposed)
            {
                if (disposing)
                {
                    // Dispose managed resources.
                    if (exportFileStream != null)
                        exportFileStream.Dispose();
                    if (exportWriter != null)
                        exportWriter.Dispose();
                    if (exportBinWriter != null)
                        exportBinWriter.Close();
                }
            }
            disposed = true;
        }

        /// <summary>
        /// Dispose destructor
        /// </summary>
        ~Operating()
        {
            // Passes false so managed objects are not touched from the finalizer.
            Dispose(false);
        }

        /// <summary>
        /// Disposes elements of control and the control.
        /// </summary>
        public void Dispose()
        {
            // Suppressing finalization avoids a second cleanup pass after explicit disposal.
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        #endregion
    }
}
