using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using TwinCAT.Scope2.Communications;

namespace TwinCAT.Scope2.ScopeClient
{
  public class DisplayGroup : IDisposable
  {
    /// <summary>
    /// Upper bounds of the width classes that SetDisplayWidth maps onto ServerSendFrameTimes.
    /// </summary>
    internal enum DisplayWithClassifier : int
    {
      /// <summary>
      /// A Display time window of size LiveMinimum or smaller can not be displayed live.
      /// </summary>
      LiveMinimum = 1000000,

      XtraShort = 10000000, //0.01 Sec

      Tiny = 40000000,  //0.04 Sec

      Small = 100000000,  //0.1 Sec

      Medium = 250000000,  //0.25 Sec

      Large = 600000000


    }
    /// <summary>
    /// Data frame periods chosen by width class; wider windows get slower frames.
    /// </summary>
    internal enum ServerSendFrameTimes : int
    {
      Fastest = 750000,
      Fast = 1000000,
      Medium = 1500000,
      Slow = 3000000,
      VerySlow = 5000000
    }
    private TcAdsScopeClient parent;
    private ReceiveMultiGroup baseGroup;
    private static int clientHandleCounter;
    private long maxRecordSampleTime;
    private long minRecordSampleTime;
    private Mutex displayAction;
    private Thread DisplayEventThread;

    private long defaultDisplayWidth = 100000000L;
    private uint defaultResolution = 1000;              //the actual picture will use this value as default until it is changed by SetDisplayWidth()

    private Queue<DisplayFrameEventArgs> DisplayQueue;
    private AutoResetEvent displayQueueFilledEvent;
    private bool alive;

    // The Times a dialoge First shows are not the real timestamps of the PLC-controller.
    // It is the time since the 1. January 1601 in the 100 nanoseconds range (Record StartTime) plus the Time since the Scope-Server started the Scope ( Start Time)
    #region bool Connected
    bool connected;
    #endregion

    #region Display Buffers

    Hashtable displayBuffers;

    private void AddDisplayBuffer(ClientChannel channel)
    {
      IDisplayBuffer CD = null;
      switch (channel.Description.DataType)
      {
        case Scope2DataType.BIT:
          CD = new DisplayBuffer<bool>();
          break;
        case Scope2DataType.INT_16:
          CD = new DisplayBuffer<short>();
          break;
        case Scope2DataType.INT_32:
          CD = new DisplayBuffer<int>();
          break;
        case Scope2DataType.INT_64:
          CD = new DisplayBuffer<long>();
          break;
        case Scope2DataType.INT_8:
          CD = new DisplayBuffer<sbyte>();
          break;
        case Scope2DataType.REAL_32:
          CD = new DisplayBuffer<float>();
          break;
        case Scope2DataType.REAL_64:
          CD = new DisplayBuffer<double>();
          break;
        case Scope2DataType.UINT_16:
          CD = new DisplayBuffer<ushort>();
          break;
        case Scope2DataType.UINT_32:
          CD = new DisplayBuffer<uint>();
          break;
        case Scope2DataType.UINT_64:
          CD = new DisplayBuffer<ulong>();
          break;
        case Scope2DataType.UINT_8:
          CD = new DisplayBuffer<byte>();
          break;
        case Scope2DataType.BIT8:
          // BIT8 uses the same bool buffer as BIT.
          CD = new DisplayBuffer<bool>();
          break;
        case Scope2DataType.UNKNOWN:
          throw new ScopeClientException(ScopeClientErrorCode.DataTypeNotSupported, channel.Description.DataType);
        default:
          throw new ScopeClientException(ScopeClientErrorCode.DataTypeNotSupported, channel.Description.DataType);
      }
      CD.Channel = channel;
      // There is one buffer per channel, keyed by the channel; Hashtable.Add throws if the channel
      // already has one.
      DisplayBuffers.Add(channel, CD);
    }

    private void DelDisplayBuffer(ClientChannel channel)
    {
      DisplayBuffers.Remove(channel);
    }
    /// <summary>
    /// Trims all display buffers to the given time range.
    /// </summary>
    private void TrimDisplayBuffers(long begin, long end)
    {
        // BST and BET end up as the range every buffer covers: the latest buffer start and the
        // earliest buffer end, each within begin..end.
        BST = begin;
        BET = end;
        foreach (IDisplayBuffer b in DisplayBuffers.Values)
        {
            b.TrimDisplayBuffer(begin, end);

            if (BST < b.BufferStartTime)
                BST = b.BufferStartTime;
            if (BET > b.BufferEndTime)
                BET = b.BufferEndTime;
        }
    }

    private void ClearDisplayBuffers()
    {
        // Zero in BST and BET marks an empty buffer; Goto, OnFrameDataEvent and OnOrderedDataEvent
        // rely on that.
        BST = 0;
        BET = 0;
        foreach (IDisplayBuffer b in DisplayBuffers.Values)
        {
            b.ClearDisplayBuffer();
        }
    }

    /// <summary>
    /// This requests a range from the server clamped to the receive group's StartTime..EndTime and
    /// at least one data frame wide. A window past the end is shifted back; one before the start is
    /// shifted forward and cut at the end. For example, with StartTime 0 and EndTime 10000000, a
    /// request for 9500000..10500000 becomes 9000000..10000000.
    /// </summary>
    public void OrderData(long start, long end)
    {
      long le = baseGroup.EndTime;
      long ls = baseGroup.StartTime;

      long width = end - start;

      if (width < data_frame_width)
      {
        width = data_frame_width;
        end = start + data_frame_width;
      }

      if (end > le)
      {
        end = le;
        start = le - width;
      }

      if (start < ls)
      {
        start = ls;
        end = ls + width;
        if (end > le)
          end = le;
      }

      // Nothing is ordered until sample_width is known, which needs at least one bound channel.
      if (sample_width > 0)
      {
        baseGroup.OrderData(start, end, data_frame_width, info_frame_time, sample_width);
      }
    }
    private void ThrowDisplayFrameEvent(bool forward, bool timesOnly, bool clear, long frameStart, long frameEnd)
    {
      // Channel frames are cut from the buffers on the calling thread, and listeners receive them
      // later on the display thread. With no buffers, the event is marked as a time refresh only.
      DisplayFrameEventArgs args = new DisplayFrameEventArgs(forward, timesOnly, clear, RecordStartTime, EndTime, Position);
      if (!timesOnly)
      {
        foreach (IDisplayBuffer b in DisplayBuffers.Values)
        {
          args.ChannelFrames.Add(b.NewDisplayFrame(frameStart, frameEnd));
        }
        if (args.ChannelFrames.Count == 0)
          args.RefreshTimeOnly = true;
      }
      AddDisplayEvent(args);
    }

    /// <summary>
    /// Roll mode: once every buffer reaches the end of the pending frame, the display ends at that
    /// frame and the pending frame moves one data frame forward.
    /// </summary>
    private void NewDisplayFrameRoll()
    {
      //Falls nur der letzte Zyklus zu schnell kam sollten wir schrott vermeiden
      if (DisplayFrameEvent == null) return;
      if (BET < FET) return;


      DET = FET;
      DST = DET - display_width;


      // Early in a run the window is pinned to the parent start and extends one display width
      // forward.
      if (DST < parent.StartTime)
      {
        DST = parent.StartTime;
        DET = DST + display_width;
      }
      ThrowDisplayFrameEvent(true, false, false, FST, FET);

      FST = FET;
      FET = FST + data_frame_width;

      // One display width of data is kept on each side of the window, and the rest is dropped.
      TrimDisplayBuffers(DST - display_width, DET + display_width);
    }

    /// <summary>
    /// The order is: stop live streaming, disconnect the server group, empty and drop the buffers,
    /// then unsubscribe from the receive group. Any exception ends the sequence silently, leaving
    /// the later steps undone.
    /// </summary>
    internal void ReleaseAllBindings()
    {
        //Binding in clients manuell reduzieren. Zugriff auf Client-Bz steht dann nicht mehr zur Verfuegung
        try
        {
            if (live) StopDisplay();

            if (connected) DisconnectGroup();

            ClearDisplayBuffers();
            displayBuffers.Clear();
            RemoveReciveGroup();

            //Falls wir unvorhergesehen rausfliegen. bringt den Task ggf. zum Abschluss.
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Trigger times beyond EndTime are queued in rising order, each more than one data frame after
    /// the previously queued one (or the current trigger time), so close pulses collapse into one.
    /// In live mode, entries before DET are dropped and the earliest remaining one becomes the
    /// armed trigger.
    /// </summary>
    internal void AddTriggerTime(long triggerReleaseTime)
    {
        if (triggerReleaseTime > EndTime)
        {
            long lastTriggerTime = triggerTime;
            if (openTriggerTimes.Count > 0)
                lastTriggerTime = openTriggerTimes[openTriggerTimes.Count - 1];

            if (triggerReleaseTime > lastTriggerTime + data_frame_width)
                openTriggerTimes.Add(triggerReleaseTime);
        }

        if (live)
        {
            while (openTriggerTimes.Count > 0 && openTriggerTimes[0] < DET)
            {
                openTriggerTimes.RemoveAt(0);
            }

            if (openTriggerTimes.Count > 0)
            {
                TriggerMode = true;
                TriggerTime = openTriggerTimes[0];
                WaitOnTrigger = true;
            }
        }
    }

    internal void ResetTriggerTime(long triggerReleaseTime)
    {
        if (TriggerMode)
        {
            TriggerMode = false;

            // This consumes every queued trigger up to the released one; trigger mode stays on
            // only if later ones remain.
            while (openTriggerTimes.Count > 0 && openTriggerTimes[0] <= triggerReleaseTime)
            {
                openTriggerTimes.RemoveAt(0);
            }

            if (openTriggerTimes.Count > 0)
                TriggerMode = true;

            // In live mode the latest display width up to EndTime is redrawn with clearing,
            // starting no earlier than BST, and streaming frames continue from its end.
            if (live)
            {
                FirstTriggerElapsed = false;
                DET = EndTime;
                DST = DET - display_width;
                if (DST < BST)
                    DST = BST;

                ThrowDisplayFrameEvent(true, false, true, DST, DET);

                FST = DET;
                FET = FST + data_frame_width;
                Debug.WriteLine("Trigger Restart Displaygroup releases Display.");
            }
        }
    }
    #endregion

    #region Display Scope

    private int clientHandle;




    #region Display Constants
    private long display_width;         // The time shown in our scope

    private long data_frame_width;       // The time spread over one Frame that is produced by the server side code
    private long info_frame_time;       // The time spread over one Frame that is produced by the server side code

    private long sample_width;          // The Sample time. If the as recorded then its the same as in the record. Can be longer. Not shorter in order to avoid empty displays;

    private long frames_per_display;    // The number of expected number of send frames per displayed picture
    private long samples_per_display;   // the number of points/samples accepted

    private long samples_per_frame;     //We expect a number of sample per send frame. This is the base values that is used to calculate
                                        // the next displayWindow events

    private uint resolution;

    private long triggerTime;
    #endregion

    #region Display Variables Changing


    bool live = false;
    #endregion

    #region DisplayModes
    private TwinCAT.Scope2.Communications.scopeDisplayModes displayMode;
    public TwinCAT.Scope2.Communications.scopeDisplayModes DisplayMode
    {
      get { return displayMode; }
    }

    public int ClientHandle
    {
      get { return clientHandle; }
    }

    #endregion

    public bool Live
    {
      get { return live; }
      internal set
      {
        // LiveEvent is raised synchronously on whatever thread sets Live.
        live = value;
        // live ist ein value der vom Thread gebunden in die UI geeht. Um Forms Faults zu vermeiden.
        if (LiveEvent != null)
        {
          LiveEvent(this, new DisplayLiveEventArgs(live));
        }
      }
    }
    /// <summary>
    /// true if the communication has started via a connect command. setting it false does NOT stop communication 
    /// </summary>
    public bool Connected
    {
      get { return connected; }
    }

    internal int ConnectedChannels
    {
      get { return DisplayBuffers.Count; }
    }

    internal Hashtable DisplayBuffers
    {
      get
      {
        return displayBuffers;
      }
    }
    public bool Empty
    {
      get { return (ConnectedChannels > 0) ? false : true; }
    }

    bool waitOnTrigger;
    public bool WaitOnTrigger
    {
      get { return waitOnTrigger; }
      set
      {
        if (waitOnTrigger != value)
        {
          waitOnTrigger = value;
          this.OnWaitOnTriggerChanged();
        }
      }
    }
    public event System.EventHandler WaitOnTriggerChanged;
    protected internal virtual void OnWaitOnTriggerChanged()
    {
      if (WaitOnTriggerChanged != null)
        WaitOnTriggerChanged(this, EventArgs.Empty);
    }
    public long TriggerTime
    {
        get { return triggerTime; }
        set
        {
            if (triggerTime != value)
            {
                triggerTime = value;
                this.OnTriggerTimeChanged();
            }
        }
    }
    public event System.EventHandler TriggerTimeChanged;
    protected internal virtual void OnTriggerTimeChanged()
    {
        // In trigger mode every new trigger time re-arms WaitOnTrigger.
        if (TriggerMode) WaitOnTrigger = true;
        if (TriggerTimeChanged != null)
            TriggerTimeChanged(this, EventArgs.Empty);
    }

    bool triggerMode;
    public bool TriggerMode
    {
        get { return triggerMode; }
        set
        {
            if (triggerMode != value)
            {
                triggerMode = value;
                this.OnTriggerModeChanged();
            }
        }
    }
    public event System.EventHandler TriggerModeChanged;
    protected internal virtual void OnTriggerModeChanged()
    {
        // Turning trigger mode on reads the first remaining entry, so at least one queued trigger
        // at or after DET must exist when it is switched on. It also resets FirstTriggerElapsed.
        while (openTriggerTimes.Count > 0 && openTriggerTimes[0] < DET)
        {
            openTriggerTimes.RemoveAt(0);
        }

        if (!triggerMode)
        {
            WaitOnTrigger = false;
        }
        else
        {
            TriggerTime = openTriggerTimes[0];
            WaitOnTrigger = true;
            firstTriggerElapsed = false;
        }

        if (TriggerModeChanged != null)
            TriggerModeChanged(this, EventArgs.Empty);
    }


    bool firstTriggerElapsed;
    public bool FirstTriggerElapsed
    {
        get { return firstTriggerElapsed; }
        set
        {
            if (firstTriggerElapsed != value)
            {
                firstTriggerElapsed = value;
                this.OnFirstTriggerElapsedChanged();
            }
        }
    }
    public event System.EventHandler FirstTriggerElapsedChanged;
    protected internal virtual void OnFirstTriggerElapsedChanged()
    {
        if (FirstTriggerElapsedChanged != null)
            FirstTriggerElapsedChanged(this, EventArgs.Empty);
    }

    List<long> openTriggerTimes;
    public long MinSendFrameTime
    {
      get { return (long)ServerSendFrameTimes.Fastest; }

    }
    long FST = 0;//Currently proceeded display window start time
    long FET = 0;//Currently proceeded display window end time

    long DST = 0; // Display Start Time
    long DET = 0; // Display End Time
    long BST = 0; // Buffer Start Time
    long BET = 0; // Buffer End Time

    #region Receive & Display Group connection
    /// <summary>
    /// The Record StartTime is the current HardwareTime of the PLC Controller when we started the recording in
    /// the Scope2 plugin.
    /// </summary>
    public long RecordStartTime
    {
      get { return parent.RecordStartTime; }
    }

    /// <summary>
    /// The Run Starttime runStarttime
    /// </summary>
    public long RunStarttime
    {
      get { return parent.RunStartTime; }
    }

    public long EndTime
    {
      get { return parent.EndTime; }
      }

    public long Position
    {
      get { return DST; }
    }

    #region Dispose
    bool disposed = false;

    public bool Disposed
    {
        get { return disposed; }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    ~DisplayGroup()
    {
        // Finalizer calls Dispose(false)
        Dispose(false);
    }
   
    protected virtual void Dispose(bool disposing)
    {
        if (!disposed)
        {
            if (disposing)
            {
                // Release disposable objects used by this instance here.
            }

            this.alive = false;
            // Setting the event wakes the display thread so it sees alive is false. The thread is
            // not waited for; it ends after its current handler returns.
            this.displayQueueFilledEvent.Set();
        }
        this.disposed = true;
    }

    #endregion Dispose






    //Remeber: Dispose could be called multiple times toghether with torn thread
    #endregion
    internal int MaxResolution
    {
      get { return maxResolution; }
    }
    private int maxResolution;

    public long DisplayWidth
    {
      get { return display_width; }
    }
    public long DataFrameWidth
    {
      get { return data_frame_width; }
    }
    public long InfoFrameTime
    {
      get { return info_frame_time; }
    }
    public long SampleWidth
    {
      get { return sample_width; }
    }
    public long FramesPerDisplay
    {
      get { return frames_per_display; }
    }
    public long SamplesPerDisplay
    {
      get { return samples_per_display; }
    }
    public long SamplesPerFrame
    {
      get { return samples_per_frame; }
    }

    public long LiveMinimum
    {
      get { return (long)DisplayWithClassifier.LiveMinimum; }
    }
    public uint Resolution
    {
      get { return resolution; }
    }

    #endregion

    #region Events
    private EventHandler<DisplayFrameEventArgs> DisplayFrameEvent;
    public event EventHandler<DisplayFrameEventArgs> DisplayEvent
    {
      add { DisplayFrameEvent += value; }
      remove { DisplayFrameEvent -= value; }
    }
    public event EventHandler<DisplayLiveEventArgs> LiveEvent;
    public event EventHandler UnexpectedStopEvent;

    #endregion

    #region constructors
    internal DisplayGroup(TcAdsScopeClient parent, ReceiveMultiGroup baseGroup, int maxResolution, scopeDisplayModes displayMode)
    {
        this.parent = parent;
        this.maxResolution = maxResolution;
        this.clientHandle = ++clientHandleCounter;
        this.displayBuffers = new Hashtable();
        this.displayMode = displayMode;
        this.displayAction = new Mutex();
        this.DisplayQueue = new Queue<DisplayFrameEventArgs>();
        this.displayQueueFilledEvent = new AutoResetEvent(false);
        this.alive = true;

        this.DisplayEventThread = new Thread(this.DisplayEventCallback);
        this.DisplayEventThread.IsBackground = true;
        this.DisplayEventThread.Start();

        openTriggerTimes = new List<long>();

        AddReceiveGroup(baseGroup);

        // The display thread is already running here. With no channels bound yet, SetDisplayWidth
        // only sets the frame widths.
        SetDisplayWidth(defaultDisplayWidth, defaultResolution);




    }
    #endregion constructors

    #region Connection Server CAll Back

    private void AddReceiveGroup(ReceiveMultiGroup newgroup)
    {
      baseGroup = newgroup;

      newgroup.FrameDataEvent += new EventHandler<FrameDataEventArgs>(OnFrameDataEvent);
      newgroup.FrameInfoEvent += new EventHandler<FrameInfoEventArgs>(OnFrameInfoEvent);
      newgroup.OrderedDataEvent += new EventHandler<FrameDataEventArgs>(OnOrderedDataEvent);

    }
    private void RemoveReciveGroup()
    {
      // A new delegate for the same method on this instance detaches the handler added in
      // AddReceiveGroup, since delegate equality compares target and method.
      baseGroup.FrameInfoEvent -= new EventHandler<FrameInfoEventArgs>(OnFrameInfoEvent);
      baseGroup.FrameDataEvent -= new EventHandler<FrameDataEventArgs>(OnFrameDataEvent);
      baseGroup.OrderedDataEvent -= new EventHandler<FrameDataEventArgs>(OnOrderedDataEvent);
    }
    #endregion

    //OnChannelBinding are non Action Events
    #region Channel Binding
    private void ConnectGroup()
    {
      baseGroup.ConnectGroup(this.samples_per_display);
      connected = true;
    }

    private void DisconnectGroup()
    {
      //This Call is ActionProtected;
      baseGroup.DisconnectGroup();
      connected = false;
    }

    public void BindChannel(ClientChannel channel)
    {

      if (channel == null)
        throw new ScopeClientException(ScopeClientErrorCode.ChannelNotFound, "BindChannel");
      if (!this.parent.Channels.Contains(channel))
        throw new ScopeClientException(ScopeClientErrorCode.ChannelNotFound, "BindChannel");

      //Parameterupdate

      bool wasLive = live;
      if (live)
        StopDisplay();

      //Hier system nicht in running-Zwang versetzen;

      if (connected)
        DisconnectGroup();

      // Once a channel joins, the buffered range is marked empty.
      BST = BET = 0;
      baseGroup.BindChannel(channel);
      AddDisplayBuffer(channel);
      //Connect Sollte neuen Buffer generieren und Parameter anpassen
      if (baseGroup.MaxRecordSampleTime != maxRecordSampleTime || baseGroup.MinRecordSampleTime != minRecordSampleTime)
      {
        //neue values auf displaygruppe
        maxRecordSampleTime = baseGroup.MaxRecordSampleTime;
        minRecordSampleTime = baseGroup.MinRecordSampleTime;
        SetDisplayWidth(display_width, this.resolution);
      }

      if (wasLive)
      {
        StartDisplay(DET);
      }

    }

    public void UnbindChannel(ClientChannel channel)
    {
      if (channel == null)
        throw new ScopeClientException(ScopeClientErrorCode.ChannelNotFound, "BindChannel");

      bool wasLive = live;
      if (live)
        StopDisplay();

      if (connected)
        DisconnectGroup();


      baseGroup.UnbindChannel(channel);
      DelDisplayBuffer(channel);

      //connect soll einfach neuen buffer generieren und Parameter anpassen
      if (maxRecordSampleTime != baseGroup.MaxRecordSampleTime || baseGroup.MinRecordSampleTime != minRecordSampleTime)
      {
        //neue values auf displaygruppe
        maxRecordSampleTime = baseGroup.MaxRecordSampleTime;
        minRecordSampleTime = baseGroup.MinRecordSampleTime;
        SetDisplayWidth(display_width, this.resolution);
      }

      // StartDisplay throws with no buffers, so live display resumes only if a channel is left.
      if (wasLive && displayBuffers.Count > 0)
      {
        StartDisplay(DET);
      }

    }
    #endregion Channel Binding


    //OnNewDisplayWindows are internal and could be Action Protected from external Threads.
    #region Values for NewDisplayWindow or

    /// <summary>
    /// Sets new parameters for the onscreen samples display;
    /// </summary>
    /// <param name="displayWidth"></param>
    /// <param name="resolution"></param>
    public long SetDisplayWidth(long displayWidth, uint resolution)
    {


      // Only a live group rejects widths below LiveMinimum, and the check uses the width as
      // passed, before it is raised below.
      if (live && displayWidth < (long)DisplayWithClassifier.LiveMinimum)
        throw new ScopeClientException(ScopeClientErrorCode.DisplayWidthToBig, displayWidth);

      // The width is raised to at least two record samples.
      if (displayWidth < 2 * minRecordSampleTime) //recordSampleTime
        displayWidth = 2 * minRecordSampleTime;

      if (resolution > maxResolution)
        throw new ScopeClientException(ScopeClientErrorCode.ResolutionToBig, resolution);




      // Live display and the server group are both stopped before the widths change. ConnectGroup
      // later hands the new samples_per_display to the server group.
      bool wasLive = live;
      if (live)
        StopDisplay();

      if (connected)
        DisconnectGroup();

      //"Wir erhohen Frame um  MaxSendFrameTime", also zum Bsp: Anzeige wird von i nach i + 1 springen
      display_width = displayWidth;
      this.resolution = resolution;


      //Determine the tream rate according to the display width
      if (display_width == 0)
        data_frame_width = (long)ServerSendFrameTimes.Medium;
      else if (display_width <= (long)DisplayWithClassifier.XtraShort)
        data_frame_width = (long)ServerSendFrameTimes.Fastest;

      else if (display_width <= (long)DisplayWithClassifier.Tiny)
        data_frame_width = (long)ServerSendFrameTimes.Fast;

      else if (display_width <= (long)DisplayWithClassifier.Small)
        data_frame_width = (long)ServerSendFrameTimes.Medium;

      else if (display_width <= (long)DisplayWithClassifier.Medium)
        data_frame_width = (long)ServerSendFrameTimes.Slow;

      else
        data_frame_width = (long)ServerSendFrameTimes.VerySlow;

      // Small windows get a frame no wider than the window itself. For example a width of 500000
      // gets a 500000 frame rather than 750000.
      if (data_frame_width > display_width)
        data_frame_width = display_width;

      info_frame_time = data_frame_width;
      // Without bound channels only the frame widths are set. sample_width and the per-display
      // counts keep their earlier values, which are zero after construction, and OrderData does
      // nothing while sample_width is zero.
      if (ConnectedChannels == 0)
        return display_width;


      //Die Zeiteinheit mit der wir die Scope aufgebaut haben ist nanosekunden. 
      //Dies dient der vereinfachung des Systems, obwohl im Moment auf der Speicherseite 100 Nanosekunden als kleinste Einheit angenommen wird.
      //in zukunft wollen wir natuerlich noch bessere Aufloesungen erlauben.

      sample_width = display_width / (long)resolution;

      //441 Ticks display Width / 441 Pixelpunkte = 1 Ticks pro Samplepunkt

      if (display_width % (long)resolution != 0)
        sample_width++;                 //441 Ticks / 350 Pixelpunkte = 1,2 -> 2 Ticks pro Samplepunkt 

      // sample_width is display_width divided by resolution, rounded up, so a window never needs
      // more than resolution samples. For example 100000000 / 1000 gives 100000, and 1001 / 1000
      // gives 2. It is never allowed below the smallest record sample time.
      if (sample_width < minRecordSampleTime)
        sample_width = minRecordSampleTime;    //Falls Disp < 441 Pixel



      //Da nicht jeder Punkt ganz genau mit der Breite/aufloesung einer Exacten Pixelteilung entsprechen sind darunter
      // auch Samples die genau auf die Ziffernanzeige fallen.

      //Wir wollen aber nicht, dass eine anzeige leer bleibt (also Samples innerhalb einer Breite verschwinden)
      //weil der Scalingfaktor bach einem Stream mit ticks/3 festgelegt wurde

      //Die Anzahl der erwarteten Samples wird dann durch DisplayWidth/Sampletime berechnet.

      //Da wir bereits die Samplebreite modifiziert haben muessen wir in diesen seltenen Faellen erneut die Anzahl der
      // wirklichen Samples anpassen, bzw errechnen
      samples_per_display = display_width / sample_width;
      // This is rounded up so a partial sample at the window's end still counts. For example
      // 100000000 / 100000 = 1000 samples per display.
      if (display_width % sample_width != 0)
        samples_per_display++;

      //Haben wir mehrere Samples, die in einem Sendeframe sein sollen, muessen wir die Samplefolge neu berechnen
      //Dabei koennen durch den ganzzahligen ueberschuss erneut Abweichungen entstehen, dies gilt dann natuerlich bis
      //zu genau einem RecordSampleRate
      if (sample_width > data_frame_width)
      {
        // When a sample is wider than the frame, the frame is widened to one sample, so every
        // frame carries exactly one sample and there is one frame per sample.
        data_frame_width = sample_width;
        frames_per_display = samples_per_display;
        samples_per_frame = 1;
      }
      else

      {
        //Anzahl der Samples per Sendetimeframe errechnen
        //wir moechten immer genau ein ganzzahliges Multiple von Samples im Frame haben.
        samples_per_frame = data_frame_width / sample_width;
        // The count is rounded up, and the frame width is then set to a whole multiple of
        // sample_width, so it grows by at most sample_width - 1. For example, a 1500000 frame with
        // 100000 samples gives 15 samples per frame and stays at 1500000. With 400000 samples it
        // gives 4 samples and a 1600000 frame.
        if (data_frame_width % sample_width != 0)
          samples_per_frame++;

        //angepasste Breite der Sendeframezeit. Fuer genau ein ganzzahliges Multiple soll jedesmal das gleiche in Ticks gesendet werden
        //dabei werden bis zu Sample_width-1 Ticks mehr als ursprunslich gewollt uebertragen. Die uns verbleibende Resttime ist >= 0
        data_frame_width = samples_per_frame * sample_width;
        // Frames per display are rounded up. For example 100000000 / 1500000 = 66 remainder
        // 1000000, so 67.
        frames_per_display = display_width / data_frame_width;
        if (display_width % data_frame_width != 0)
          frames_per_display++;


      }
      // The info frame period follows the data frame but is kept between maxRecordSampleTime and
      // VerySlow. The lower bound is applied last, so it wins if maxRecordSampleTime exceeds
      // VerySlow.
      info_frame_time = data_frame_width;
      if (info_frame_time > (long)ServerSendFrameTimes.VerySlow) info_frame_time = (long)ServerSendFrameTimes.VerySlow;
      if (info_frame_time < maxRecordSampleTime) info_frame_time = maxRecordSampleTime;

      // All buffers are emptied on every width change, so BST and BET return to zero and the next
      // Goto or StartDisplay orders the whole window again.
      ClearDisplayBuffers();
      // The window start is kept at or after the record start, and DET moves with it so the window
      // keeps the new width.
      if (DST < parent.RecordStartTime)
      {
        DST = parent.RecordStartTime;
        DET = DST + displayWidth;
      }
      if (wasLive)
        StartDisplay(DET);
      return display_width;
    }


    public long SetFrameWidth(long displayWidth, uint resolution)
    {
      if (live && displayWidth < (long)DisplayWithClassifier.LiveMinimum)
        throw new ScopeClientException(ScopeClientErrorCode.DisplayWidthToBig, displayWidth);

      if (displayWidth < 2 * minRecordSampleTime) //recordSampleTime
        displayWidth = 2 * minRecordSampleTime;

      if (resolution > maxResolution)
        throw new ScopeClientException(ScopeClientErrorCode.ResolutionToBig, resolution);


      bool wasLive = live;
      if (live)
        StopDisplay();

      if (connected)
        DisconnectGroup();

      //"Wir erhohen Frame um  MaxSendFrameTime", also zum Bsp: Anzeige wird von i nach i + 1 springen
      display_width = displayWidth;
      this.resolution = resolution;

      // One frame spans the whole display, so each frame carries all samples_per_display samples.
      data_frame_width = display_width;
      info_frame_time = data_frame_width;
      frames_per_display = 1;

      if (ConnectedChannels == 0)
        return display_width;

      //Die Zeiteinheit mit der wir die Scope aufgebaut haben ist nanosekunden. 
      //Dies dient der vereinfachung des Systems, obwohl im Moment auf der Speicherseite 100 Nanosekunden als kleinste Einheit angenommen wird.
      //in zukunft wollen wir natuerlich noch bessere Aufloesungen erlauben.

      sample_width = display_width / (long)resolution;

      //441 Ticks display Width / 441 Pixelpunkte = 1 Ticks pro Samplepunkt

      if (display_width % (long)resolution != 0)
        sample_width++;                 //441 Ticks / 350 Pixelpunkte = 1,2 -> 2 Ticks pro Samplepunkt 

      if (sample_width < minRecordSampleTime)
        sample_width = minRecordSampleTime;    //Falls Disp < 441 Pixel

      //Ergebnis des Sample Breitenunterschieds factors zur Native RecordSampleRate

      //Da nicht jeder Punkt ganz genau mit der Breite/aufloesung einer Exacten Pixelteilung entsprechen sind darunter
      // auch Samples die genau auf die Ziffernanzeige fallen.

      //Wir wollen aber nicht, dass eine anzeige leer bleibt (also Samples innerhalb einer Breite verschwinden)
      //weil der Scalingfaktor bach einem Stream mit ticks/3 festgelegt wurde

      //Die Anzahl der erwarteten Samples wird dann durch DisplayWidth/Sampletime berechnet.

      //Da wir bereits die Samplebreite modifiziert haben muessen wir in diesen seltenen Faellen erneut die Anzahl der
      // wirklichen Samples anpassen, bzw errechnen
      samples_per_display = display_width / sample_width;
      if (display_width % sample_width != 0)
        samples_per_display++;
      samples_per_frame = samples_per_display;




      ClearDisplayBuffers();
      if (DST < parent.RecordStartTime)
      {
        DST = parent.RecordStartTime;
        DET = DST + displayWidth;
      }
      if (wasLive)
        StartDisplay(DET);
      return display_width;

    }

    public long SetFrameWidth(long frameWidth, int frames, uint resolution)
    {
      if (frameWidth < 2 * minRecordSampleTime) //recordSampleTime
        frameWidth = 2 * minRecordSampleTime;

      // The display spans frames frames of frameWidth each. sample_width is derived from
      // frameWidth and resolution, not from the whole display. For example, frameWidth 1000000, 10
      // frames and resolution 1000 give a display of 10000000, a sample of 1000 and 10000 samples
      // per display.
      long displayWidth = frameWidth * frames;

      if (resolution > maxResolution)
        throw new ScopeClientException(ScopeClientErrorCode.ResolutionToBig, resolution);



      bool wasLive = live;
      if (live)
        StopDisplay();

      if (connected)
        DisconnectGroup();
     
      display_width = displayWidth;
      this.resolution = resolution;


      data_frame_width = frameWidth;
      info_frame_time = frameWidth;
      frames_per_display = frames;

      if (ConnectedChannels == 0)
        return display_width;

      //Die Zeiteinheit mit der wir die Scope aufgebaut haben ist nanosekunden. 
      //Dies dient der vereinfachung des Systems, obwohl im Moment auf der Speicherseite 100 Nanosekunden als kleinste Einheit angenommen wird.
      //in zukunft wollen wir natuerlich noch bessere Aufloesungen erlauben.

      sample_width = frameWidth / (long)resolution;

      //441 Ticks display Width / 441 Pixelpunkte = 1 Ticks pro Samplepunkt

      if (frameWidth % (long)resolution != 0)
        sample_width++;                 //441 Ticks / 350 Pixelpunkte = 1,2 -> 2 Ticks pro Samplepunkt 

      if (sample_width < minRecordSampleTime)
        sample_width = minRecordSampleTime;    //Falls Disp < 441 Pixel

      //Ergebnis des Sample Breitenunterschieds factors zur Native RecordSampleRate

      //Da nicht jeder Punkt ganz genau mit der Breite/aufloesung einer Exacten Pixelteilung entsprechen sind darunter
      // auch Samples die genau auf die Ziffernanzeige fallen.

      //Wir wollen aber nicht, dass eine anzeige leer bleibt (also Samples innerhalb einer Breite verschwinden)
      //weil der Scalingfaktor bach einem Stream mit ticks/3 festgelegt wurde

      //Die Anzahl der erwarteten Samples wird dann durch DisplayWidth/Sampletime berechnet.

      //Da wir bereits die Samplebreite modifiziert haben muessen wir in diesen seltenen Faellen erneut die Anzahl der
      // wirklichen Samples anpassen, bzw errechnen
      samples_per_display = display_width / sample_width;
      if (display_width % sample_width != 0)
        samples_per_display++;
      samples_per_frame = samples_per_display;

      ClearDisplayBuffers();
      if (DST < parent.RecordStartTime)
      {
        DST = parent.RecordStartTime;
        DET = DST + displayWidth;
      }
      if (wasLive)
        StartDisplay(DET);
      return display_width;

    }
    #endregion

    //OnNewDisplayWindows are internal and should be Action Protected from external Threads. Live Displays too
    #region Live Operation
    public void StartDisplay()
    {
      StartDisplay(EndTime);
    }
    internal void StartDisplay(long displayEndTime)
    {
        // Precondition: the display width is at least LiveMinimum and at least one channel is
        // bound.
        if (display_width < (long)DisplayWithClassifier.LiveMinimum)
            throw new ScopeClientException(ScopeClientErrorCode.DisplayWidthToBig, display_width);

        if (live)
            StopDisplay();

        if (!connected)
            ConnectGroup();

        if (DisplayBuffers.Count == 0)
            throw new ScopeClientException(ScopeClientErrorCode.NoElementConnected, "DisplayGroup");

        DET = displayEndTime;
   
        if (DET > EndTime) DET = EndTime;
        DST = DET - display_width;

        long waitedPosition = -1;
        
        // If the window would begin before the recording, this waits 300 ms, then polls up to 22
        // times every 250 ms for EndTime to pass the record start (about 5.8 s at most), and then
        // draws from the record start.
        if (DST < RecordStartTime)
        {
            Thread.Sleep(300);
            waitedPosition = RecordStartTime;
            int timeoutCount = 20;
            while (EndTime - waitedPosition <= 0)
            {
                Thread.Sleep(250);
                if (timeoutCount-- < 0)
                {
                    break;
                }
            }
        }

        // Goto throws while live, so it must run before Live is set below.
        Goto(waitedPosition != -1 ? waitedPosition : DST);

        // First the complete Display will be refreshed.:
        FST = waitedPosition != -1 ? waitedPosition : DST;
        FET = DET;

        //It is required to refresh the complete Display.
        ThrowDisplayFrameEvent(true, false, true, FST, FET);

        // After the full refresh, the pending frame is the one after DET. It is pulled back so it
        // ends no later than EndTime, starts no later than BET, and starts no earlier than the
        // group start.
        FST = FET;
        FET = FST + data_frame_width;

        if (FET > EndTime)
        {
            FET = EndTime;
            FST = FET - data_frame_width;
        }

        if (FST > BET)
        {
            FST = BET;
            FET = FST + data_frame_width;
        }

        if (FST < baseGroup.StartTime)
        {
            FST = baseGroup.StartTime;
        }


        // Triggers already inside the drawn window are dropped, and any later one switches trigger
        // mode on.
        while (openTriggerTimes.Count > 0 && openTriggerTimes[0] <= DET)
        {
            openTriggerTimes.RemoveAt(0);
        }

        if (openTriggerTimes.Count > 0)
        {
            TriggerMode = true;
        }

        baseGroup.StartDisplay(FST, data_frame_width, info_frame_time, sample_width);

        this.Live = true;
    }

    public void StopDisplay()
    {

      try
      {
        // Trigger mode is cleared first, and Live becomes false even if the server stop fails.
        TriggerMode = false;
        if (live)
          baseGroup.StopDisplay();
      }
      catch (System.Exception)
      {
      }
      this.Live = false;
    }



    #endregion


    #region Get Non Live Displays + Server Data Update;

    #region OperationOfDisplayGroup

    public void GetDisplay()      //update the visible data to the same position
    {
      //first we need fresh data from our client

      if (ConnectedChannels == 0)
        return;

      // Nothing is fetched while the server is resetting or no channel is bound.
      if (this.parent.State == ScopeClientStates.SERVERRESET)
        return;
      bool wasLive = live;
      if (wasLive)
        StopDisplay();


      if (!connected)
        ConnectGroup();
      lock (this)
      {
        if (DST < RecordStartTime) DST = RecordStartTime;
        Goto(DST);

        FST = DST;
        FET = DET;
        if (!wasLive)
          ThrowDisplayFrameEvent(true, false, true, FST, FET);

        // When it was live, StartDisplay does the redraw instead of the event above.
        if (wasLive)
          StartDisplay();

      }

    }

    /// <summary>
    /// This pages a stopped display by space, which must lie between sample_width and
    /// display_width. Only the newly exposed strip is sent as a frame.
    /// </summary>
    public void GetFrame(bool forward, long space)
    {
      if (live)
        throw new ScopeClientException(ScopeClientErrorCode.SendGroupLiveMode, "GetFrame");

      if (!connected)
        ConnectGroup();

      if (space < sample_width)
        throw new ScopeClientException(ScopeClientErrorCode.TimeValueOutOffRange, String.Format("Sampletime ({0}) < getFrameSize ({1})", sample_width, space));

      if (space > display_width)
        throw new ScopeClientException(ScopeClientErrorCode.TimeValueOutOffRange, String.Format("getFrameSize ({0}) > displayWidth ({1})", space, display_width));

      bool wasLive = live;
      if (live)
      {
        StopDisplay();
      }

      if (forward) //true -> vorwaerts dh. Anzeige wird nach hinten geschoben
      {
        if (DST < RecordStartTime) DST = RecordStartTime;
        // Forward moves the window later, and the strip sent is the last space of the new window.
        Goto(DST + space);

        FST = DET - space;
        FET = DET;
      }
      else // false -> rueckwraert dh. Anzeige wird nach vorn geschoben
      {
        // Backward keeps DST at least space past the record start, so the new start is never
        // before it. For example, with record start 0 and space 1000000, a DST of 500000 becomes
        // 1000000 and Goto receives 0.
        if (DST < RecordStartTime + space) DST = RecordStartTime + space;
        Goto(DST - space);

        FST = DST;
        FET = DST + space;
      }

      ThrowDisplayFrameEvent(forward, false, false, FST, FET);

      if (wasLive)
        StartDisplay();
    }

    public void GetTimes()
    {
      if (DisplayFrameEvent != null)
      {
        DisplayFrameEvent(this, new DisplayFrameEventArgs(true, true, false, RecordStartTime, EndTime, Position));
      }
    }

    public void Goto(long position)
    {
      if (live)
        throw new ScopeClientException(ScopeClientErrorCode.SendGroupLiveMode, "GetFrame");

      if (!connected)
        ConnectGroup();


      if (position < RunStarttime)
      {
        throw new ScopeClientException(ScopeClientErrorCode.TimeValueOutOffRange, String.Format("position ({0}) < startTime ({1})", position, RecordStartTime));
      }

      if (ConnectedChannels == 0)
        return;

      DST = position;
      DET = position + display_width;

      // Both ends are cut at EndTime, so near the end the window is narrower than display_width.
      if (DST > EndTime)
        DST = EndTime;
      if (DET > EndTime)
        DET = EndTime;

      long tmpWidth;

      // With no overlap, all buffers are cleared and the whole window is ordered, at least one
      // data frame wide.
      if ((DET < BST) || (BET < DST))
      {
        ClearDisplayBuffers();

        tmpWidth = DET - DST;
        if (tmpWidth < data_frame_width)
        {
          tmpWidth = data_frame_width;
        }
        this.OrderData(DST, DST + tmpWidth);
      }
      else
      {


        // With overlap, only the missing tail and/or head is ordered, each at least one data frame
        // wide. For example, with BET 5000000, DET 5200000 and a 1500000 frame, this orders
        // 3700000..5200000.
        if (DET > BET)
        {
          tmpWidth = DET - BET;
          if (tmpWidth < data_frame_width) tmpWidth = data_frame_width;
          this.OrderData(DET - tmpWidth, DET);
        }
        if (DST < BST)
        {
          tmpWidth = BST - DST;
          if (tmpWidth < data_frame_width) tmpWidth = data_frame_width;
          this.OrderData(DST, DST + tmpWidth);
        }


      }

      TrimDisplayBuffers(DST - display_width, DET + display_width);
    }
    public object PickChannelData(ClientChannel channel, float percentValue)
    {
      // This returns null without a connection or while configuring, and throws in any other state
      // below ALIVE; it relies on the order of the state values.
      if (parent.State == ScopeClientStates.NOCONNECTION || parent.State == ScopeClientStates.CONFIG)
        return null;
      if (parent.State < ScopeClientStates.ALIVE) throw new ScopeClientException(ScopeClientErrorCode.ClientStateInvalid, parent.State);

      // percentValue is a fraction of the window. For example 0.5 with DST 2000000 and width
      // 100000000 reads at 52000000.
      return (displayBuffers[channel] as IDisplayBuffer).PickData(DST + (long)(display_width * percentValue));
    }

    public DisplayFrameEventArgs.ChannelFrame GetChannelDisplay(ClientChannel Channel)
    {
      if (parent.State < ScopeClientStates.ALIVE)
        throw new ScopeClientException(ScopeClientErrorCode.ClientStateInvalid, parent.State);

      IDisplayBuffer cd = displayBuffers[Channel] as IDisplayBuffer;
      // The whole display is fetched again when this channel's buffer does not cover DST..DET.
      if (cd.BufferEndTime < DET || cd.BufferStartTime > DST)
        this.GetDisplay();

      return cd.NewDisplayFrame(DST, DET);
    }
    #endregion

    #region Event Processing and Notifying. Spreading Parameters on Display Frame

    /// <summary>
    /// This runs on the background thread. One wake-up drains the whole queue, since an
    /// AutoResetEvent can merge several Set calls into one. Handler exceptions are swallowed and
    /// the loop continues.
    /// </summary>
    private void DisplayEventCallback(object none)
    {
        while (alive)
        {
            this.displayQueueFilledEvent.WaitOne();

            try
            {
                while (alive)
                {
                    DisplayFrameEventArgs evArgs;

                    lock (((ICollection)DisplayQueue).SyncRoot)
                    {
                        if (DisplayQueue.Count == 0)
                        {
                            break;
                        }

                        evArgs = DisplayQueue.Dequeue();
                    }

                    // The handler is copied to a local so an unsubscribe between the check and the
                    // call cannot leave a null delegate.
                    EventHandler<DisplayFrameEventArgs> dispEvent = DisplayFrameEvent;
                    if (dispEvent != null)
                    {
                        dispEvent(this, evArgs);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }

    private void OnFrameInfoEvent(object sender, FrameInfoEventArgs e)
    {
      if (e.GroupHandle != baseGroup.Handle)
        return;

      // In live mode, info frames are ignored while they arrive at the same period as data frames.
      if (live && (data_frame_width == info_frame_time))
        return;

      AddDisplayEvent(new DisplayFrameEventArgs(true, true, false, RecordStartTime, EndTime, Position));

    }
    private void OnFrameDataEvent(object sender, FrameDataEventArgs e)
    {
      if (e.GroupHandle != baseGroup.Handle)
      {
        return;
      }

      try
      {


        if (!live)
          return;

        // A frame end time of zero is the server's live-stop signal.
        if (e.FrameEndTime == 0)
        {
          //The plc server reports a live stop. Instead of setting live = false ;)

          StopDisplay();
          if (UnexpectedStopEvent != null)
          {
            UnexpectedStopEvent(this, EventArgs.Empty);
          }
        }

        // Frames ending before the buffered end are stale and are dropped.
        if (e.FrameEndTime < BET)
          return;

        foreach (IChannelFrame frame in e.ChannelFrames)
        {
          if (frame.Times.Length > 0)
            ((IDisplayBuffer)displayBuffers[frame.Channel]).AddDisplayFrame(frame);
        }

        BET = e.FrameEndTime;
        // BST is set only by the first frame after the buffers were emptied.
        if (BST == 0)
          BST = e.FrameStartTime;

        // This stays true once the buffer has reached the trigger time. ResetTriggerTime and
        // switching trigger mode on reset it.
        FirstTriggerElapsed |= BET >= triggerTime;


        if (TriggerMode & firstTriggerElapsed)
        {
            if (waitOnTrigger && BET >= triggerTime)
            {
                Debug.WriteLine(String.Format("DisplayGroup set DisplayTrigger at {0} [{1}].", DateTime.FromFileTime(triggerTime).ToString("hh:mm:ss.fff"), triggerTime));
                // On a trigger hit the window ends exactly at the trigger time and is redrawn in
                // full with clearing.
                DET = TriggerTime;
                FET = DET;
                DST = DET - DisplayWidth;

                ThrowDisplayFrameEvent(true, false, true, DST, DET);

                FST = DET;
                FET = FST + data_frame_width;

                // Check if further triggers have elapsed in case the pusle where too short or you have delays inbetween.

                while (openTriggerTimes.Count > 0 && openTriggerTimes[0] <= DET)
                {
                    openTriggerTimes.RemoveAt(0);
                }

                if (openTriggerTimes.Count > 0)
                {
                    // This assigns the field directly, so TriggerTimeChanged is not raised for the
                    // next queued trigger.
                    triggerTime = openTriggerTimes[0];
                }
                else
                {
                    WaitOnTrigger = false;
                }

            }
            else
            {
                // While waiting for the trigger, only times are sent.
                ThrowDisplayFrameEvent(true, true, false, FST, FET);
            }
        }

        else if (BET >= FET && BST <= FST)
        {
          // Only ROLL advances the window; CHASE and SWEEP leave it unchanged.
          switch (displayMode)
          {
            case scopeDisplayModes.ROLL:
              NewDisplayFrameRoll();
              break;
            case scopeDisplayModes.CHASE:
              break;

            case scopeDisplayModes.SWEEP:
              break;


          }
        }
      }
      catch (System.Exception)
      {

      }



    }

    private void OnOrderedDataEvent(object sender, FrameDataEventArgs e)
    {
      if (e.GroupHandle != baseGroup.Handle)
        return;

      try
      {

        if (live)
          return;

        //Calculate the buffer start time. Take the maximum as maxray allows only bufferless calculation
        //The second sample in the frame is the one after the buffers start Time. Use it to calculate the values in a ray without buffer

        BET = BST = 0;

        IDisplayBuffer db;

        foreach (IChannelFrame frame in e.ChannelFrames)
        {
          db = (IDisplayBuffer)displayBuffers[frame.Channel];
          db.AddDisplayFrame(frame);

          // BST and BET become the range every channel covers, with zero meaning not yet set.
          if (BST == 0 || BST < db.BufferStartTime)
            BST = db.BufferStartTime;

          if (BET == 0 || BET > db.BufferEndTime)   // Hier nahe dran wegen Exakative Grenzen
            BET = db.BufferEndTime;
        }
      }
      catch (System.Exception)
      {

      }
    }


    private void AddDisplayEvent(DisplayFrameEventArgs displayArgs)
    {
      // Insert, get, remove must be thread save
      lock (((ICollection)DisplayQueue).SyncRoot)
      {
        DisplayQueue.Enqueue(displayArgs);
        // The event is set after the item is queued, so a consumer that just found the queue empty
        // is woken by the still-set event and finds it.
        this.displayQueueFilledEvent.Set();
      }
    }
    #endregion

    #endregion
  }
}
