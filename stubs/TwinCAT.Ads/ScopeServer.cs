// Stand-in for the scope server on port 14001 of a device: samples the device memory, records, serves frames, triggers and saved data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using TwinCAT.Scope2.Communications;

namespace TwinCAT.Ads
{
    /// <summary>
    /// Answers scope commands sent to port 14001 by index group: a session connects, adds channels
    /// and groups, sets the run mode, then records until a stop command, an auto stop or a trigger
    /// stop time, and the kept samples are then served as display frames and as saved-data blocks
    /// cut by time. A background thread wakes about every 10 ms to read each channel's bytes from
    /// the device memory at its sample times, trim old samples, check trigger thresholds and push
    /// frames and status. Commands and ticks run under a lock on the server, and Deliver raises the
    /// queued notifications after that lock is released. In load mode, channels are filled from a
    /// saved file instead of being sampled.
    /// </summary>
    internal class ScopeServer : AdsPortHandler
    {
        const int CONNECT = 0x7500, SERVERSTATUS = 0x7501, ADDCHANNEL = 0x7502, ADDGROUP = 0x7503, ADDNOTIFICATION = 0x7505,
            STARTRECORD = 0x7506, STARTDISPLAY = 0x7507, STOPDISPLAY = 0x7508, ORDERDATA = 0x7509, STOPRECORD = 0x750A,
            DISCONNECT = 0x750C, FETCHDATA = 0x750E, REMOVEGROUP = 0x750F, BINDCHANNELTOGROUP = 0x7510,
            RELEASECHANNELFROMGROUP = 0x7511, RUNMODE = 0x7512, TRIGGERNOTIFY = 0x7513, SETTRIGGER = 0x7514,
            SETTRIGGERSTOPTIME = 0x7515, STARTSUBSAVE = 0x7516, STOPSUBSAVE = 0x7517, SUBFETCHDATA = 0x7518,
            REMOVESUBSAVE = 0x7519, SERVERSTATUSFULL = 0x751A, RECCONNECT = 0x7520, CLIENTLIVECYCLE = 0x7521;

        /// <summary>Period of the sampling timer in ms.</summary>
        const int TickTime = 10;

        class Channel
        {
            public int Handle;
            public ChannelDescription Description;
            public long SampleTime, NextSample;
            public List<long> Times = new List<long>();
            public List<byte[]> Values = new List<byte[]>();
        }

        class Group
        {
            public int Handle;
            public List<Channel> Channels = new List<Channel>();
            public SendFrameTimes Frame;
            public long FrameStart;
            public bool Display;
        }

        class Notification
        {
            public TcAdsClient Client;
            public int IndexGroup, IndexOffset, CycleTime;
            public long Next;
        }

        class TriggerSet
        {
            public uint GroupHandle;
            public BindSingleTriggerSettings Settings;
            public bool Reached;
        }

        readonly AdsDevice device;
        readonly Dictionary<int, Notification> notifications = new Dictionary<int, Notification>();
        readonly List<Action> outbox = new List<Action>();
        readonly object delivering = new object();
        ScopeServerState state;
        ConnectScopeWriteData session;
        Dictionary<int, byte[]> loadedData;
        Dictionary<int, Channel> channels = new Dictionary<int, Channel>();
        Dictionary<int, Group> groups = new Dictionary<int, Group>();
        List<TriggerSet> triggers = new List<TriggerSet>();
        long runStartTime, recordStartTime, endTime, recordLength, triggerStopTime;

        internal ScopeServer(AdsDevice device)
        {
            this.device = device;
            new Thread(() => { while (true) { Thread.Sleep(TickTime); Tick(); } }) { IsBackground = true }.Start();
        }

        static long Now() => DateTime.UtcNow.ToFileTimeUtc();

        static AdsErrorException Error(ScopeServerErrorCode code, int param = 0) => new AdsErrorException((AdsErrorCode)((param << 16) | (int)code));

        ServerStatusTimes Times => new ServerStatusTimes(runStartTime, recordStartTime, endTime);

        internal override short DeviceState => (short)state;

        internal override byte[] ReadWrite(TcAdsClient client, int indexGroup, int indexOffset, byte[] data, int readLength)
        {
            byte[] answer;
            lock (this)
                answer = Answer(new BinaryReader(new MemoryStream(data)), indexGroup);
            Deliver();
            return answer;
        }

        byte[] Answer(BinaryReader r, int indexGroup)
        {
            switch (indexGroup)
            {
                case CONNECT:
                    Connect(new ConnectScopeWriteData(r));
                    return null;
                case DISCONNECT:
                    Reset();
                    return null;
                case SERVERSTATUSFULL:
                    return Bytes(new StatusNotificationSample(state, Times));
                case ADDCHANNEL:
                    return BitConverter.GetBytes(AddChannel(new ChannelDescription(r)));
                case RUNMODE:
                    SetRunMode(new RunModeDescription(r));
                    return Bytes(Times);
                case STARTRECORD:
                    ExpectState(ScopeServerState.RUNNING);
                    recordStartTime = r.ReadInt64();
                    ChangeState(ScopeServerState.RECORD);
                    return null;
                case STOPRECORD:
                    ExpectState(ScopeServerState.RECORD);
                    StopRecord(Math.Min(r.ReadInt64(), endTime));
                    return null;
                case SETTRIGGERSTOPTIME:
                    triggerStopTime = new TriggerActionTime(r).Time;
                    return null;
                case SETTRIGGER:
                    BindTriggerGroupSettings bind = new BindTriggerGroupSettings(r);
                    triggers.AddRange(bind.Settings.Select(s => new TriggerSet { GroupHandle = bind.GroupHandle, Settings = s }));
                    return null;
                case ADDGROUP:
                    Group group = new Group { Handle = AdsDevice.NewHandle(), Frame = new SendFrameTimes(r) };
                    groups[group.Handle] = group;
                    return BitConverter.GetBytes(group.Handle);
                case REMOVEGROUP:
                    groups.Remove(r.ReadInt32());
                    return null;
                case BINDCHANNELTOGROUP:
                    FindGroup(r.ReadInt32()).Channels.Add(FindChannel(r.ReadInt32()));
                    return null;
                case RELEASECHANNELFROMGROUP:
                    FindGroup(r.ReadInt32()).Channels.Remove(FindChannel(r.ReadInt32()));
                    return null;
                case STARTDISPLAY:
                    DisplayModeDescription display = new DisplayModeDescription(r);
                    Group shown = FindGroup(display.FrameTimes.Handle);
                    shown.Frame = display.FrameTimes;
                    shown.FrameStart = display.Start;
                    shown.Display = true;
                    return null;
                case STOPDISPLAY:
                    FindGroup(r.ReadInt32()).Display = false;
                    return null;
                case ORDERDATA:
                    ReqDisplayFrame request = new ReqDisplayFrame(r);
                    Group ordered = FindGroup(request.Handle);
                    return Bytes(new ResDisplayFrame(ordered.Handle, Times, request.Start, request.End,
                        FrameData(ordered, request.Start, request.End + 1, request.FrameTimes.SampleTime)));
                case FETCHDATA:
                    return SaveBlock(new SaveDataRequest(r), recordStartTime, endTime);
                case SUBFETCHDATA:
                    AdditionalRecordOutput subRecord = new AdditionalRecordOutput(r);
                    return SaveBlock(new SaveDataRequest(r), subRecord.StartTime, subRecord.StopTime > 0 ? subRecord.StopTime : endTime);
                case STARTSUBSAVE:
                case STOPSUBSAVE:
                case REMOVESUBSAVE:
                case CLIENTLIVECYCLE:
                case RECCONNECT:
                    // Sub-records are cut from the kept samples by the times each fetch names.
                    return null;
                default:
                    throw new AdsErrorException(AdsErrorCode.DeviceInvalidGroup);
            }
        }

        static byte[] Bytes(ScopeMessage message) => message.ToAdsStream().ToArray();

        void ExpectState(ScopeServerState expected)
        {
            if (state != expected)
                throw Error(ScopeServerErrorCode.GeneralError);
        }

        Group FindGroup(int handle) => groups.TryGetValue(handle, out Group group) ? group : throw Error(ScopeServerErrorCode.InternError);

        Channel FindChannel(int handle) => channels.TryGetValue(handle, out Channel channel) ? channel : throw Error(ScopeServerErrorCode.InternError);

        void Reset()
        {
            state = ScopeServerState.POWERON;
            session = null;
            notifications.Clear();
            loadedData = null;
            channels = new Dictionary<int, Channel>();
            groups = new Dictionary<int, Group>();
            triggers = new List<TriggerSet>();
            runStartTime = recordStartTime = endTime = recordLength = triggerStopTime = 0;
        }

        bool Loading => (session.RunMode & RunMode.LoadData) == RunMode.LoadData;

        /// <summary>Starts a new session; with RunMode.LoadData the work folder names a saved data file.</summary>
        void Connect(ConnectScopeWriteData connect)
        {
            Reset();
            session = connect;
            if (Loading)
            {
                if (!File.Exists(connect.WorkFolder))
                    throw Error(ScopeServerErrorCode.NoValidWorkfolder);
                using (FileStream file = File.OpenRead(connect.WorkFolder))
                {
                    DataConfigFileHeader header = new DataConfigFileHeader(file);
                    loadedData = new Dictionary<int, byte[]>();
                    foreach (DataConfigChannelInfo info in header.ChannelInfos)
                    {
                        file.Position = info.ChannelStart;
                        loadedData[info.Handle] = new BinaryReader(file).ReadBytes((int)info.ChannelSize);
                    }
                }
            }
            state = ScopeServerState.CONNECTED;
        }

        int AddChannel(ChannelDescription description)
        {
            ExpectState(ScopeServerState.CONNECTED);
            if (description.DataType == Scope2DataType.UNKNOWN)
                throw Error(ScopeServerErrorCode.DataTypeNotSupported);
            Channel channel = new Channel { Handle = AdsDevice.NewHandle(), Description = description };
            if (Loading && loadedData.TryGetValue(description.FileHandle, out byte[] saved))
            {
                BinaryReader r = new BinaryReader(new MemoryStream(saved));
                while (r.BaseStream.Position < saved.Length)
                {
                    channel.Times.Add(r.ReadInt64());
                    channel.Values.Add(r.ReadBytes((int)description.VariableSize));
                }
            }
            channels[channel.Handle] = channel;
            return channel.Handle;
        }

        /// <summary>
        /// Starts sampling the channels from now on (RUNNING); when loading, serves the loaded
        /// samples at once (REPLY). The device has no symbol table, so symbol names are not found.
        /// </summary>
        void SetRunMode(RunModeDescription runMode)
        {
            ExpectState(ScopeServerState.CONNECTED);
            foreach (ChannelRecordTimes times in runMode.Channels)
            {
                Channel channel = FindChannel(times.Handle);
                if (channel.Description.SymbolBased && !Loading)
                    throw Error(ScopeServerErrorCode.SymbolnameNotFound, channel.Handle);
                channel.SampleTime = times.TargetSampleTime;
            }
            recordLength = runMode.RecordTime;
            if (Loading)
            {
                List<Channel> recorded = channels.Values.Where(c => c.Times.Count > 0).ToList();
                runStartTime = recordStartTime = recorded.Count > 0 ? recorded.Min(c => c.Times[0]) : 0;
                endTime = recorded.Count > 0 ? recorded.Max(c => c.Times[c.Times.Count - 1]) : 0;
                ChangeState(ScopeServerState.REPLY);
                return;
            }
            runStartTime = recordStartTime = endTime = Now();
            foreach (Channel channel in channels.Values)
                channel.NextSample = runStartTime;
            ChangeState(ScopeServerState.RUNNING);
        }

        void StopRecord(long stopTime)
        {
            endTime = stopTime;
            foreach (Channel channel in channels.Values)
            {
                int keep = channel.Times.FindLastIndex(t => t <= stopTime) + 1;
                channel.Times.RemoveRange(keep, channel.Times.Count - keep);
                channel.Values.RemoveRange(keep, channel.Values.Count - keep);
            }
            ChangeState(ScopeServerState.REPLY);
        }

        void ChangeState(ScopeServerState newState)
        {
            state = newState;
            SendStatus(true);
        }

        void SendStatus(bool always)
        {
            long now = Now();
            byte[] status = Bytes(new StatusNotificationSample(state, Times));
            foreach (KeyValuePair<int, Notification> n in notifications.Where(n => n.Value.IndexGroup == SERVERSTATUS))
            {
                if (always || now >= n.Value.Next)
                {
                    n.Value.Next = now + n.Value.CycleTime * 10000L;
                    Send(n.Value.Client, n.Key, status);
                }
            }
        }

        void Send(TcAdsClient client, int handle, byte[] data) => outbox.Add(() => client.Notify(handle, data));

        /// <summary>Raises the collected notifications outside the lock, in order.</summary>
        void Deliver()
        {
            lock (delivering)
            {
                List<Action> sending;
                lock (this)
                {
                    sending = new List<Action>(outbox);
                    outbox.Clear();
                }
                foreach (Action send in sending)
                    send();
            }
        }

        internal override int AddNotification(TcAdsClient client, int indexGroup, int indexOffset, int length, int cycleTime)
        {
            int handle = AdsDevice.NewHandle();
            lock (this)
            {
                notifications[handle] = new Notification { Client = client, IndexGroup = indexGroup, IndexOffset = indexOffset, CycleTime = cycleTime };
                if (indexGroup == SERVERSTATUS)
                    Send(client, handle, Bytes(new StatusNotificationSample(state, Times)));
            }
            Deliver();
            return handle;
        }

        internal override void DeleteNotification(TcAdsClient client, int notificationHandle)
        {
            lock (this)
                notifications.Remove(notificationHandle);
        }

        internal override void Disconnected(TcAdsClient client)
        {
            lock (this)
                foreach (int handle in notifications.Where(n => n.Value.Client == client).Select(n => n.Key).ToList())
                    notifications.Remove(handle);
        }

        void Tick()
        {
            if (!Monitor.TryEnter(this))
                return;
            try
            {
                if (state == ScopeServerState.RUNNING || state == ScopeServerState.RECORD)
                    Run(Now());
            }
            finally
            {
                Monitor.Exit(this);
            }
            Deliver();
        }

        /// <summary>Samples up to now, then stops, pushes frames and the times as the session asks.</summary>
        void Run(long now)
        {
            Sample(now);
            endTime = now;
            if (state == ScopeServerState.RECORD && session.StopMode == StopMode.RING)
                recordStartTime = Math.Max(recordStartTime, endTime - recordLength);
            long keepFrom = state == ScopeServerState.RECORD ? recordStartTime : endTime - recordLength;
            foreach (Channel channel in channels.Values)
            {
                int drop = channel.Times.FindIndex(t => t >= keepFrom);
                drop = drop < 0 ? channel.Times.Count : drop;
                channel.Times.RemoveRange(0, drop);
                channel.Values.RemoveRange(0, drop);
            }
            if (state == ScopeServerState.RECORD)
            {
                long stopTime = long.MaxValue;
                if (session.StopMode == StopMode.AutoStop)
                    stopTime = recordStartTime + recordLength;
                if (triggerStopTime != 0)
                    stopTime = Math.Min(stopTime, triggerStopTime);
                if (endTime >= stopTime)
                {
                    StopRecord(stopTime);
                    return;
                }
            }
            foreach (Group group in groups.Values.Where(g => g.Display))
            {
                foreach (KeyValuePair<int, Notification> n in notifications.Where(n => n.Value.IndexGroup == ADDNOTIFICATION && n.Value.IndexOffset == group.Handle))
                {
                    for (long end = group.FrameStart + group.Frame.DataFrameTime; end <= endTime; end += group.Frame.DataFrameTime)
                    {
                        Send(n.Value.Client, n.Key, Bytes(new ResDisplayFrame(group.Handle, Times, group.FrameStart, end,
                            FrameData(group, group.FrameStart, end, group.Frame.SampleTime))));
                        group.FrameStart = end;
                    }
                }
            }
            SendStatus(false);
        }

        /// <summary>Takes each channel's value from the device memory at every sample time up to now and evaluates the triggers on it.</summary>
        void Sample(long now)
        {
            Dictionary<uint, List<TriggerNotificationSample>> released = new Dictionary<uint, List<TriggerNotificationSample>>();
            foreach (Channel channel in channels.Values)
            {
                ChannelDescription d = channel.Description;
                for (; channel.NextSample <= now; channel.NextSample += channel.SampleTime)
                {
                    byte[] value = device.ReadMemory(d.TargetPort, (int)d.IndexGroup, (int)d.IndexOffset, (int)d.VariableSize);
                    channel.Times.Add(channel.NextSample);
                    channel.Values.Add(value);
                    foreach (TriggerSet trigger in triggers.Where(t => t.Settings.ChannelHandle == channel.Handle))
                    {
                        bool reached = ToDouble(d.DataType, value) >= trigger.Settings.Threshold;
                        if (reached && !trigger.Reached)
                        {
                            if (!released.ContainsKey(trigger.GroupHandle))
                                released[trigger.GroupHandle] = new List<TriggerNotificationSample>();
                            released[trigger.GroupHandle].Add(new TriggerNotificationSample { singleTriggerHandle = trigger.Settings.Handle, timeStamp = channel.NextSample });
                        }
                        trigger.Reached = reached;
                    }
                }
            }
            foreach (KeyValuePair<uint, List<TriggerNotificationSample>> group in released)
            {
                byte[] data = Bytes(new TriggerNotificationHeader(group.Key, group.Value.ToArray()));
                foreach (KeyValuePair<int, Notification> n in notifications.Where(n => n.Value.IndexGroup == TRIGGERNOTIFY))
                    Send(n.Value.Client, n.Key, data);
            }
        }

        static double ToDouble(Scope2DataType type, byte[] value)
        {
            byte[] v = new byte[8];
            Array.Copy(value, v, Math.Min(8, value.Length));
            switch (type)
            {
                case Scope2DataType.INT8: return (sbyte)v[0];
                case Scope2DataType.INT16: return BitConverter.ToInt16(v, 0);
                case Scope2DataType.UINT16: return BitConverter.ToUInt16(v, 0);
                case Scope2DataType.INT32: return BitConverter.ToInt32(v, 0);
                case Scope2DataType.UINT32: return BitConverter.ToUInt32(v, 0);
                case Scope2DataType.INT64: return BitConverter.ToInt64(v, 0);
                case Scope2DataType.UINT64: return BitConverter.ToUInt64(v, 0);
                case Scope2DataType.REAL32: return BitConverter.ToSingle(v, 0);
                case Scope2DataType.REAL64: return BitConverter.ToDouble(v, 0);
                default: return v[0];
            }
        }

        /// <summary>
        /// The samples of each channel of the group from start up to before end, at least sampleTime
        /// apart: per channel its handle, the sample count, then time and value of each sample.
        /// </summary>
        static byte[] FrameData(Group group, long start, long end, long sampleTime)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter w = new BinaryWriter(stream);
            foreach (Channel channel in group.Channels)
            {
                List<int> picked = new List<int>();
                long next = start;
                for (int i = 0; i < channel.Times.Count && channel.Times[i] < end; i++)
                {
                    if (channel.Times[i] >= next)
                    {
                        picked.Add(i);
                        next = channel.Times[i] + sampleTime;
                    }
                }
                w.Write(channel.Handle);
                w.Write((long)picked.Count);
                foreach (int i in picked)
                {
                    w.Write(channel.Times[i]);
                    w.Write(channel.Values[i]);
                }
            }
            return stream.ToArray();
        }

        /// <summary>One block of a channel's samples from start to end: time and value of each sample.</summary>
        byte[] SaveBlock(SaveDataRequest request, long start, long end)
        {
            Channel channel = FindChannel(request.ChannelHandle);
            MemoryStream stream = new MemoryStream();
            BinaryWriter w = new BinaryWriter(stream);
            for (int i = 0; i < channel.Times.Count; i++)
            {
                if (channel.Times[i] >= start && channel.Times[i] <= end)
                {
                    w.Write(channel.Times[i]);
                    w.Write(channel.Values[i]);
                }
            }
            byte[] data = stream.ToArray();
            int blocks = Math.Max(1, (data.Length + SaveDataResponse.MaxDataSize - 1) / SaveDataResponse.MaxDataSize);
            int offset = request.BlockIndex * SaveDataResponse.MaxDataSize;
            byte[] block = data.Skip(offset).Take(SaveDataResponse.MaxDataSize).ToArray();
            return Bytes(new SaveDataResponse(blocks, block));
        }
    }
}
