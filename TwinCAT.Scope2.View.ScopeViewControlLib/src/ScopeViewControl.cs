using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using TD.SandDock;
using TwinCAT.Licensing;
using TwinCAT.Scope2.Charting.ChartingBase;
using TwinCAT.Scope2.Communications;
using TwinCAT.Scope2.ScopeClient;
using TwinCAT.Scope2.Tools;
using TwinCAT.Scope2.View.ScopeViewControlLib.Properties;

namespace TwinCAT.Scope2.View.ScopeViewControlLib
{
    /// <summary>
    /// The scope view control: a tab per chart, the Operating and TriggerModule components and the
    /// scope client that records the channels of all charts.
    /// </summary>
    public class ScopeViewControl : UserControl, IScopeStyled, IScopeView
    {
        /// <summary>Extension of the data files that SaveData writes and LoadData reads.</summary>
        public static string ScopeDataFileExtension = ".svdd";
        public static string ScopeExportCSVExtension = ".csv";
        public static string ScopeExportTXTExtension = ".txt";
        public static string ScopeExportBinaryExtention = ".bin";
        /// <summary>The generation of the scope server that the control starts when it is missing.</summary>
        public static int ApplicationIteration = 3;

        private readonly SandDockManager sandDockManager = new SandDockManager();
        private readonly List<ScopeViewControlChart> charts = new List<ScopeViewControlChart>();
        private readonly EventList<ScopeViewControlChannel> channels = new EventList<ScopeViewControlChannel>();
        private readonly EventList<ScopeViewControlChannel> enabledChannels = new EventList<ScopeViewControlChannel>();
        private readonly Scope2ProductLevel? productLevel;
        private TcAdsScopeClient scopeClient;
        private ScopeViewControlStates state = ScopeViewControlStates.INVALID;
        private GraphicLibrary graphicLibrary = GraphicLibrary.GDI_Plus;
        private string title = "Scope";
        private bool unsafedChanges;

        public ScopeViewControl()
        {
            // Without an activated licence the control runs at the demo level.
            productLevel = Licence.ActivatedLevel(ProductName) ?? Scope2ProductLevel.DEMO;
            Controls.Add(sandDockManager.DocumentContainer);
            Operating = new Operating(this);
            TriggerModule = new TriggerModule(this);
            SetScopeClient();
        }

        public event EventHandler<ScopeViewControlStateChangedEventArgs> ScopeStateChanged;
        public event EventHandler TitleChanged;
        public event EventHandler UnsafedChangesChanged;
        /// <summary>Raised with each error that Errorhandler reports; without a handler a message box shows it.</summary>
        public event EventHandler<ThreadExceptionEventArgs> ErrorOccurred;

        public Operating Operating { get; private set; }

        public TriggerModule TriggerModule { get; }

        public TcAdsScopeClient ScopeClient
        {
            get { return scopeClient; }
        }

        public SandDockManager SandDockManager
        {
            get { return sandDockManager; }
        }

        public ScopeViewControlStates State
        {
            get { return state; }
        }

        /// <summary>The licence level the features are checked against.</summary>
        public Scope2ProductLevel? ProductLevel
        {
            get { return productLevel; }
        }

        /// <summary>The renderer of the charts created from now on.</summary>
        public GraphicLibrary GraphicLibrary
        {
            get { return graphicLibrary; }
            set { graphicLibrary = value; }
        }

        public ReadOnlyCollection<ScopeViewControlChart> Charts
        {
            get { return charts.AsReadOnly(); }
        }

        /// <summary>The channels of all charts.</summary>
        public EventList<ScopeViewControlChannel> Channels
        {
            get { return channels; }
        }

        /// <summary>The channels of all charts whose acquisition is enabled.</summary>
        public EventList<ScopeViewControlChannel> EnabledChannels
        {
            get { return enabledChannels; }
        }

        public int ChannelCount
        {
            get { return channels.Count; }
        }

        public int EnabledChannelCount
        {
            get { return enabledChannels.Count; }
        }

        public Color[] ChartColorTable { get; set; } = { Color.White, Color.Gainsboro };
        public Color[] AxisColorTable { get; set; } = { Color.Black, Color.DimGray, Color.SteelBlue, Color.DarkGreen };
        public Color[] CursorColorTable { get; set; } = { Color.DarkOrange, Color.Purple, Color.Teal, Color.Brown };
        public Color[] ChannelColorTable { get; set; } =
        {
            Color.Red, Color.Blue, Color.Green, Color.DarkOrange, Color.Magenta, Color.DarkCyan, Color.Olive, Color.SaddleBrown,
            Color.Crimson, Color.RoyalBlue, Color.SeaGreen, Color.Goldenrod, Color.MediumVioletRed, Color.Teal, Color.OliveDrab, Color.Sienna
        };

        [DefaultValue(false)]
        public bool UnsafedChanges
        {
            get { return unsafedChanges; }
            set
            {
                if (unsafedChanges != value)
                {
                    unsafedChanges = value;
                    UnsafedChangesChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public string Title
        {
            get { return title; }
            set
            {
                if (title != value)
                {
                    title = value;
                    UnsafedChanges = true;
                    TitleChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public ILayoutEvents Settings
        {
            get { return Operating; }
        }

        public int Level
        {
            get { return 1; }
        }

        public int SortPriority { get; set; } = -1;

        /// <summary>Adds a chart drawn by the chosen GraphicLibrary.</summary>
        public ScopeViewControlChart NewChart()
        {
            return AddChart(new ScopeViewControlChart(this, CreateChartFactory()));
        }

        /// <summary>Adds a chart with the settings, axes and channels of the given description.</summary>
        public ScopeViewControlChart NewChart(IScopeChart ichart)
        {
            ScopeViewControlChart chart = new ScopeViewControlChart(CreateChartFactory(), ichart);
            chart.ParentScope = this;
            return AddChart(chart);
        }

        /// <summary>Removes a chart with its channels; only in CONFIG.</summary>
        public bool DeleteChart(ScopeViewControlChart chart)
        {
            if (state != ScopeViewControlStates.CONFIG)
                throw new ScopeStateException(state, ScopeViewControlStates.CONFIG);
            if (!charts.Remove(chart))
                return false;
            chart.ConnectedChannels.ContentChanged -= ChartChannels_ContentChanged;
            chart.EnabledChannels.ContentChanged -= ChartEnabledChannels_ContentChanged;
            foreach (ScopeViewControlChannel channel in chart.ConnectedChannels)
            {
                channels.Remove(channel);
                enabledChannels.Remove(channel);
            }
            chart.Dispose();
            UnsafedChanges = true;
            return true;
        }

        private ChartFactoryBase CreateChartFactory()
        {
            if (graphicLibrary == GraphicLibrary.DirectX)
                return new Charting.ChartControlLib_DX.ChartFactory();
            return new Charting.ChartControlLib_GDI.ChartFactory();
        }

        private ScopeViewControlChart AddChart(ScopeViewControlChart chart)
        {
            charts.Add(chart);
            foreach (ScopeViewControlChannel channel in chart.ConnectedChannels)
                channels.Add(channel);
            foreach (ScopeViewControlChannel channel in chart.EnabledChannels)
                enabledChannels.Add(channel);
            chart.ConnectedChannels.ContentChanged += ChartChannels_ContentChanged;
            chart.EnabledChannels.ContentChanged += ChartEnabledChannels_ContentChanged;
            UnsafedChanges = true;
            return chart;
        }

        private void ChartChannels_ContentChanged(object sender, EventList<ScopeViewControlChannel>.TCollection_Changed_EventArgs<ScopeViewControlChannel> e)
        {
            foreach (ScopeViewControlChannel channel in e.Added)
                channels.Add(channel);
            foreach (ScopeViewControlChannel channel in e.Removed)
                channels.Remove(channel);
        }

        private void ChartEnabledChannels_ContentChanged(object sender, EventList<ScopeViewControlChannel>.TCollection_Changed_EventArgs<ScopeViewControlChannel> e)
        {
            foreach (ScopeViewControlChannel channel in e.Added)
                enabledChannels.Add(channel);
            foreach (ScopeViewControlChannel channel in e.Removed)
                enabledChannels.Remove(channel);
        }

        /// <summary>
        /// Replaces the scope client by a new one; the control's state and status times follow it.
        /// </summary>
        internal void SetScopeClient()
        {
            if (scopeClient != null)
            {
                scopeClient.scopeStateChangedEvent -= ScopeClient_StateChanged;
                scopeClient.ScopeTimesChanged -= ScopeClient_TimesChanged;
                if (!scopeClient.Disposed)
                    scopeClient.Dispose();
            }
            scopeClient = new TcAdsScopeClient();
            scopeClient.ScopeTimesChanged += ScopeClient_TimesChanged;
            // Adding the handler reports the new client's state at once.
            scopeClient.scopeStateChangedEvent += ScopeClient_StateChanged;
        }

        private void ScopeClient_StateChanged(object sender, StateEventArgs e)
        {
            if (sender != scopeClient)
                return;
            ScopeViewControlStates oldState = state;
            ScopeViewControlStates newState = (ScopeViewControlStates)(int)e.NewState;
            state = newState;
            if (oldState == newState)
                return;
            RunOnControlThread(delegate
            {
                ScopeStateChanged?.Invoke(this, new ScopeViewControlStateChangedEventArgs(oldState, newState));
                // Charts that start with the record show the live data from its beginning.
                if (newState == ScopeViewControlStates.RECORD)
                {
                    foreach (ScopeViewControlChart chart in charts)
                    {
                        if (chart.Style.AutoStartOnRecord)
                            chart.ChartOperating.StartDisplay();
                    }
                }
                ReportStop(newState);
            });
        }

        private void ScopeClient_TimesChanged(object sender, StatusTimesEventArgs e)
        {
            RunOnControlThread(delegate
            {
                Operating.StatusTimes = new ScopeStatusTimes(e.RunStartTime, e.RecordStartTime, e.EndTime);
            });
        }

        private void RunOnControlThread(MethodInvoker action)
        {
            if (InvokeRequired)
                BeginInvoke(action);
            else
                action();
        }

        /// <summary>Tells why the server broke off a run; a stop at the record's end or by a trigger is no error.</summary>
        private void ReportStop(ScopeViewControlStates newState)
        {
            switch (newState)
            {
                case ScopeViewControlStates.ROUTERSTOP:
                    Report(Resources.Message_Caption_StateChanged_RouterStop, Resources.Message_Text_StateChanged_RouterStop);
                    break;
                case ScopeViewControlStates.SERVERROUTERSTOP:
                    Report(Resources.Message_Caption_StateChanged_ServerRouterStop, Resources.Message_Text_StateChanged_ServerRouterStop);
                    break;
                case ScopeViewControlStates.SERVERRESET:
                    Report(Resources.Message_Caption_StateChanged_ServerReset, Resources.Message_Text_StateChanged_ServerReset);
                    break;
                case ScopeViewControlStates.UNEXPECTEDSTOP:
                case ScopeViewControlStates.OVERLOADSTOP:
                    Report(Resources.Message_Caption_StateChanged_ServerStop_Unexpected, Resources.Message_Text_StateChanged_ServerStop_Unexpected);
                    break;
            }
        }

        private void Report(string caption, string text)
        {
            Errorhandler(new ScopeViewException(caption + "\r\n" + text));
        }

        /// <summary>
        /// Reports an error: traces it and hands it to ErrorOccurred, or shows it when no handler
        /// is registered. Never throws.
        /// </summary>
        public void Errorhandler(Exception err)
        {
            try
            {
                ScopeControlModule.ScopeControlTrace.TraceError(err);
                if (ErrorOccurred != null)
                    ErrorOccurred(this, new ThreadExceptionEventArgs(err));
                else
                    MessageBox.Show(this, err.Message, Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception reportErr)
            {
                ScopeControlModule.ScopeControlTrace.TraceError(reportErr);
            }
        }

        public DialogResult ShowMessage(string text, string caption, MessageBoxButtons buttons)
        {
            return MessageBox.Show(this, text, caption, buttons);
        }

        /// <summary>
        /// Throws ScopeInvalidProductLevel when the licence level is none of the given ones, and
        /// ScopeUnkownProductVersionException when no level is known.
        /// </summary>
        public void ValidateFeature(string feature, params Scope2ProductLevel[] levels)
        {
            if (!productLevel.HasValue)
                throw new ScopeUnkownProductVersionException();
            if (Array.IndexOf(levels, productLevel.Value) < 0)
                throw new ScopeInvalidProductLevel(productLevel.Value.ToString(), string.Join(", ", levels), feature);
        }

        /// <summary>Recording runs at every known level; the demo's limit is the server's time limit.</summary>
        public void ValidateRecordStartFeatures()
        {
            if (!productLevel.HasValue)
                throw new ScopeUnkownProductVersionException();
        }

        /// <summary>Saving runs at every known level.</summary>
        public void ValidateContolIntegration()
        {
            if (!productLevel.HasValue)
                throw new ScopeUnkownProductVersionException();
        }

        /// <summary>Writes the configuration of the control to the stream.</summary>
        public void SerializeScopeLocalCopy(Stream stream)
        {
            ScopeXmlSerializer.WriteScope(new ScopeViewSerializable(this), stream);
        }

        /// <summary>
        /// Loads a data file that Operating.SaveData wrote: the configuration it holds replaces
        /// the control's (Operating is a new instance), then the server replays the recorded
        /// data; only in CONFIG.
        /// </summary>
        public void LoadDataFile(string path)
        {
            if (Path.GetExtension(path) != ScopeDataFileExtension)
                throw new FileLoadException(Resources.Exception_Message_LoadDataFile_FileTypeInvalid, path);
            IScopeView view;
            using (FileStream stream = File.OpenRead(path))
            {
                stream.Position = new DataConfigFileHeader(stream).ConfigStart;
                view = ScopeXmlSerializer.ReadScope(stream);
            }
            LoadFromSerialized(view);
            Operating.LoadData(path);
        }

        /// <summary>
        /// Replaces the configuration by copies of the given one's operating settings, charts
        /// with their axes, channels and cursors, and trigger groups.
        /// </summary>
        private void LoadFromSerialized(IScopeView view)
        {
            foreach (ScopeViewControlChart chart in charts.ToArray())
                DeleteChart(chart);
            foreach (ScopeViewControlTriggerGroup group in new List<ScopeViewControlTriggerGroup>(TriggerModule.TriggerGroups))
                TriggerModule.DeleteTriggerGroup(group);
            Title = view.Title;
            Operating loaded = new Operating(view.Operating);
            Operating.ParentScope = null;
            Operating.Dispose();
            Operating = loaded;
            loaded.ParentScope = this;
            foreach (IScopeChart chart in view.Charts)
                NewChart(chart);
            foreach (ITriggerGroup group in view.TriggerModule.TriggerGroups)
                TriggerModule.NewTriggerGroup(group);
        }

        IScopeOperating IScopeView.Operating
        {
            get { return Operating; }
        }

        List<IScopeChart> IScopeView.Charts
        {
            get { return new List<IScopeChart>(charts); }
        }

        ITriggerModule IScopeView.TriggerModule
        {
            get { return TriggerModule; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (ScopeViewControlChart chart in charts)
                    chart.Dispose();
                charts.Clear();
                if (scopeClient != null && !scopeClient.Disposed)
                    scopeClient.Dispose();
                Operating.Dispose();
                sandDockManager.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
