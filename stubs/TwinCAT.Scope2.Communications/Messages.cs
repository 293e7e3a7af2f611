// Stand-in for the messages that the scope client and the scope server exchange: one byte layout each.
using System;
using System.Collections.Generic;
using System.IO;
using TwinCAT.Ads;

namespace TwinCAT.Scope2.Communications
{
    /// <summary>A message written little-endian, field by field, in the order its constructor takes them.</summary>
    public abstract class ScopeMessage
    {
        internal abstract void Write(BinaryWriter writer);

        public AdsStream ToAdsStream()
        {
            MemoryStream stream = new MemoryStream();
            Write(new BinaryWriter(stream));
            return new AdsStream(stream.ToArray());
        }

        /// <summary>Writes the message at the stream's position.</summary>
        public void ToAdsStream(Stream stream) => ToStream(stream);

        public void ToStream(Stream stream)
        {
            BinaryWriter writer = new BinaryWriter(stream);
            Write(writer);
            writer.Flush();
        }

        internal static BinaryReader Reader(byte[] data) => new BinaryReader(new MemoryStream(data));
    }

    public class ServerStatusTimes : ScopeMessage
    {
        public ServerStatusTimes(long runStartTime, long recordStartTime, long endTime)
        {
            RunStartTime = runStartTime;
            RecordStartTime = recordStartTime;
            EndTime = endTime;
        }

        public ServerStatusTimes(byte[] data) : this(Reader(data)) { }

        internal ServerStatusTimes(BinaryReader r) : this(r.ReadInt64(), r.ReadInt64(), r.ReadInt64()) { }

        public long RunStartTime { get; }
        public long RecordStartTime { get; }
        public long EndTime { get; }

        internal override void Write(BinaryWriter w)
        {
            w.Write(RunStartTime);
            w.Write(RecordStartTime);
            w.Write(EndTime);
        }
    }

    public class StatusNotificationSample : ScopeMessage
    {
        public ScopeServerState state;

        public StatusNotificationSample(ScopeServerState state, ServerStatusTimes times)
        {
            this.state = state;
            Times = times;
        }

        public StatusNotificationSample(byte[] data) : this(Reader(data)) { }

        public StatusNotificationSample(Stream stream) : this(new BinaryReader(stream)) { }

        StatusNotificationSample(BinaryReader r) : this((ScopeServerState)r.ReadInt32(), new ServerStatusTimes(r)) { }

        public ServerStatusTimes Times { get; }

        internal override void Write(BinaryWriter w)
        {
            w.Write((int)state);
            Times.Write(w);
        }
    }

    public class ConnectScopeWriteData : ScopeMessage
    {
        public ConnectScopeWriteData(RunMode runMode, StopMode stopMode, string workFolder, bool storeOnDisk, bool useLocalServer, string targetNetId)
        {
            RunMode = runMode;
            StopMode = stopMode;
            WorkFolder = workFolder ?? "";
            StoreOnDisk = storeOnDisk;
            UseLocalServer = useLocalServer;
            TargetNetId = targetNetId ?? "";
        }

        internal ConnectScopeWriteData(BinaryReader r)
            : this((RunMode)r.ReadInt32(), (StopMode)r.ReadInt32(), r.ReadString(), r.ReadBoolean(), r.ReadBoolean(), r.ReadString()) { }

        public RunMode RunMode { get; }
        public StopMode StopMode { get; }
        public string WorkFolder { get; }
        public bool StoreOnDisk { get; }
        public bool UseLocalServer { get; }
        public string TargetNetId { get; }

        internal override void Write(BinaryWriter w)
        {
            w.Write((int)RunMode);
            w.Write((int)StopMode);
            w.Write(WorkFolder);
            w.Write(StoreOnDisk);
            w.Write(UseLocalServer);
            w.Write(TargetNetId);
        }
    }

    /// <summary>The variable a channel records: by address (index group and offset) or by symbol name.</summary>
    public class ChannelDescription : ScopeMessage
    {
        public ChannelDescription(int targetPort, Scope2DataType dataType, uint indexGroup, uint indexOffset, uint variableSize, int fileHandle,
            bool useTaskSampleTime, bool forceOversampling, uint oversample, bool oversampleArray, bool symbolBased, bool isArray)
        {
            TargetPort = targetPort;
            DataType = dataType;
            IndexGroup = indexGroup;
            IndexOffset = indexOffset;
            VariableSize = variableSize;
            FileHandle = fileHandle;
            UseTaskSampleTime = useTaskSampleTime;
            ForceOversampling = forceOversampling;
            Oversample = oversample;
            OversampleArray = oversampleArray;
            SymbolBased = symbolBased;
            IsArray = isArray;
            AdsSymbolName = "";
        }

        public ChannelDescription(int targetPort, Scope2DataType dataType, uint variableSize, int fileHandle, bool useTaskSampleTime, string symbolName, bool isArray)
            : this(targetPort, dataType, 0, 0, variableSize, fileHandle, useTaskSampleTime, false, 0, false, true, isArray)
        {
            AdsSymbolName = symbolName ?? "";
        }

        public ChannelDescription(int targetPort, Scope2DataType dataType, uint variableSize, int fileHandle, bool useTaskSampleTime, string symbolName,
            bool forceOversampling, uint oversample, bool oversampleArray, bool symbolBased, bool isArray)
            : this(targetPort, dataType, 0, 0, variableSize, fileHandle, useTaskSampleTime, forceOversampling, oversample, oversampleArray, symbolBased, isArray)
        {
            AdsSymbolName = symbolName ?? "";
        }

        internal ChannelDescription(BinaryReader r)
            : this(r.ReadInt32(), (Scope2DataType)r.ReadInt32(), r.ReadUInt32(), r.ReadUInt32(), r.ReadUInt32(), r.ReadInt32(),
                  r.ReadBoolean(), r.ReadBoolean(), r.ReadUInt32(), r.ReadBoolean(), r.ReadBoolean(), r.ReadBoolean())
        {
            AdsSymbolName = r.ReadString();
            UseTaskContext = r.ReadBoolean();
            ContextMask = r.ReadInt32();
        }

        public int TargetPort { get; }
        public Scope2DataType DataType { get; }
        public uint IndexGroup { get; }
        public uint IndexOffset { get; }
        public uint VariableSize { get; }
        public int FileHandle { get; }
        public bool UseTaskSampleTime { get; }
        public bool ForceOversampling { get; }
        public uint Oversample { get; }
        public bool OversampleArray { get; }
        public bool SymbolBased { get; }
        public bool IsArray { get; }
        public string AdsSymbolName { get; }
        public bool UseTaskContext { get; set; }
        public int ContextMask { get; set; }

        internal override void Write(BinaryWriter w)
        {
            w.Write(TargetPort);
            w.Write((int)DataType);
            w.Write(IndexGroup);
            w.Write(IndexOffset);
            w.Write(VariableSize);
            w.Write(FileHandle);
            w.Write(UseTaskSampleTime);
            w.Write(ForceOversampling);
            w.Write(Oversample);
            w.Write(OversampleArray);
            w.Write(SymbolBased);
            w.Write(IsArray);
            w.Write(AdsSymbolName);
            w.Write(UseTaskContext);
            w.Write(ContextMask);
        }
    }

    /// <summary>Sample and notification times of a channel, in 100 ns; Handle is its server handle.</summary>
    public class ChannelRecordTimes : ScopeMessage
    {
        public ChannelRecordTimes() { }

        internal ChannelRecordTimes(BinaryReader r)
        {
            Handle = r.ReadInt32();
            TargetSampleTime = r.ReadInt64();
            TargetNotificationDelay = r.ReadInt64();
            TargetNotificationSamples = r.ReadInt64();
        }

        public int Handle { get; set; }
        public long TargetSampleTime { get; set; }
        public long TargetNotificationDelay { get; set; }
        public long TargetNotificationSamples { get; set; }

        internal override void Write(BinaryWriter w)
        {
            w.Write(Handle);
            w.Write(TargetSampleTime);
            w.Write(TargetNotificationDelay);
            w.Write(TargetNotificationSamples);
        }
    }

    public class RunModeDescription : ScopeMessage
    {
        public RunModeDescription(long recordTime, ChannelRecordTimes[] channels)
        {
            RecordTime = recordTime;
            Channels = channels;
        }

        internal RunModeDescription(BinaryReader r)
        {
            RecordTime = r.ReadInt64();
            Channels = new ChannelRecordTimes[r.ReadInt32()];
            for (int i = 0; i < Channels.Length; i++)
                Channels[i] = new ChannelRecordTimes(r);
        }

        public long RecordTime { get; }
        public ChannelRecordTimes[] Channels { get; }

        internal override void Write(BinaryWriter w)
        {
            w.Write(RecordTime);
            w.Write(Channels.Length);
            foreach (ChannelRecordTimes c in Channels)
                c.Write(w);
        }
    }

    /// <summary>How a group's frames are cut: sample time, samples and span of a frame, info period.</summary>
    public class SendFrameTimes : ScopeMessage
    {
        public SendFrameTimes(int handle, long sampleTime, long samplesPerFrame, long dataFrameTime, long infoFrameTime)
        {
            Handle = handle;
            SampleTime = sampleTime;
            SamplesPerFrame = samplesPerFrame;
            DataFrameTime = dataFrameTime;
            InfoFrameTime = infoFrameTime;
        }

        internal SendFrameTimes(BinaryReader r) : this(r.ReadInt32(), r.ReadInt64(), r.ReadInt64(), r.ReadInt64(), r.ReadInt64()) { }

        public int Handle { get; }
        public long SampleTime { get; }
        public long SamplesPerFrame { get; }
        public long DataFrameTime { get; }
        public long InfoFrameTime { get; }

        internal override void Write(BinaryWriter w)
        {
            w.Write(Handle);
            w.Write(SampleTime);
            w.Write(SamplesPerFrame);
            w.Write(DataFrameTime);
            w.Write(InfoFrameTime);
        }
    }

    public class SendGroupDescription : ScopeMessage
    {
        public SendGroupDescription(SendFrameTimes frameTimes)
        {
            FrameTimes = frameTimes;
        }

        public SendFrameTimes FrameTimes { get; }

        internal override void Write(BinaryWriter w) => FrameTimes.Write(w);
    }

    public class DisplayModeDescription : ScopeMessage
    {
        public DisplayModeDescription(long start, SendFrameTimes frameTimes)
        {
            Start = start;
            FrameTimes = frameTimes;
        }

        internal DisplayModeDescription(BinaryReader r) : this(r.ReadInt64(), new SendFrameTimes(r)) { }

        public long Start { get; }
        public SendFrameTimes FrameTimes { get; }

        internal override void Write(BinaryWriter w)
        {
            w.Write(Start);
            FrameTimes.Write(w);
        }
    }

    /// <summary>Asks for the recorded samples of a group between Start and End.</summary>
    public class ReqDisplayFrame : ScopeMessage
    {
        public ReqDisplayFrame(long start, long end, SendFrameTimes frameTimes, long readBufferSize, int handle)
        {
            Start = start;
            End = end;
            FrameTimes = frameTimes;
            ReadBufferSize = readBufferSize;
            Handle = handle;
        }

        internal ReqDisplayFrame(BinaryReader r) : this(r.ReadInt64(), r.ReadInt64(), new SendFrameTimes(r), r.ReadInt64(), r.ReadInt32()) { }

        public long Start { get; }
        public long End { get; }
        public SendFrameTimes FrameTimes { get; }
        public long ReadBufferSize { get; }
        public int Handle { get; }

        internal override void Write(BinaryWriter w)
        {
            w.Write(Start);
            w.Write(End);
            FrameTimes.Write(w);
            w.Write(ReadBufferSize);
            w.Write(Handle);
        }
    }

    /// <summary>
    /// Samples of a group: the header, then per channel its server handle (Int32), its sample count
    /// (Int64) and the samples, each an Int64 time followed by the value.
    /// </summary>
    public class ResDisplayFrame : ScopeMessage
    {
        public const int HeaderLength = 52;

        internal ResDisplayFrame(int handle, ServerStatusTimes times, long frameStartTime, long frameEndTime, byte[] data)
        {
            Handle = handle;
            ServerStatusTimes = times;
            FrameStartTime = frameStartTime;
            FrameEndTime = frameEndTime;
            DataBuffer = data;
        }

        public ResDisplayFrame(Stream stream) : this(new BinaryReader(stream)) { }

        ResDisplayFrame(BinaryReader r) : this(r.ReadInt32(), new ServerStatusTimes(r), r.ReadInt64(), r.ReadInt64(), null)
        {
            DataBuffer = r.ReadBytes((int)r.ReadInt64());
        }

        public int Handle { get; }
        public ServerStatusTimes ServerStatusTimes { get; }
        public long FrameStartTime { get; }
        public long FrameEndTime { get; }
        public byte[] DataBuffer { get; }
        public long DataLength => DataBuffer.Length;

        internal override void Write(BinaryWriter w)
        {
            w.Write(Handle);
            ServerStatusTimes.Write(w);
            w.Write(FrameStartTime);
            w.Write(FrameEndTime);
            w.Write(DataLength);
            w.Write(DataBuffer);
        }
    }

    /// <summary>The times of a group without samples.</summary>
    public class DisplayInfoSet : ScopeMessage
    {
        public const int Size = 28;

        internal DisplayInfoSet(int handle, ServerStatusTimes times)
        {
            Handle = handle;
            ServerStatusTimes = times;
        }

        public DisplayInfoSet(Stream stream) : this(new BinaryReader(stream)) { }

        DisplayInfoSet(BinaryReader r) : this(r.ReadInt32(), new ServerStatusTimes(r)) { }

        public int Handle { get; }
        public ServerStatusTimes ServerStatusTimes { get; }

        internal override void Write(BinaryWriter w)
        {
            w.Write(Handle);
            ServerStatusTimes.Write(w);
        }
    }

    public class TriggerActionTime : ScopeMessage
    {
        public TriggerActionTime(long time, TriggerEventAction action)
        {
            Time = time;
            Action = action;
        }

        internal TriggerActionTime(BinaryReader r) : this(r.ReadInt64(), (TriggerEventAction)r.ReadInt32()) { }

        public long Time { get; }
        public TriggerEventAction Action { get; }

        internal override void Write(BinaryWriter w)
        {
            w.Write(Time);
            w.Write((int)Action);
        }
    }

    /// <summary>A trigger set: released when a sample of the channel reaches the threshold.</summary>
    public class BindSingleTriggerSettings : ScopeMessage
    {
        public BindSingleTriggerSettings(uint handle, int channelHandle, TriggerReleaseOptions releaseOption, double threshold)
        {
            Handle = handle;
            ChannelHandle = channelHandle;
            ReleaseOption = releaseOption;
            Threshold = threshold;
        }

        internal BindSingleTriggerSettings(BinaryReader r) : this(r.ReadUInt32(), r.ReadInt32(), (TriggerReleaseOptions)r.ReadInt32(), r.ReadDouble()) { }

        public uint Handle { get; }
        public int ChannelHandle { get; }
        public TriggerReleaseOptions ReleaseOption { get; }
        public double Threshold { get; }

        internal override void Write(BinaryWriter w)
        {
            w.Write(Handle);
            w.Write(ChannelHandle);
            w.Write((int)ReleaseOption);
            w.Write(Threshold);
        }
    }

    public class BindTriggerGroupSettings : ScopeMessage
    {
        public BindTriggerGroupSettings(uint groupHandle, BindSingleTriggerSettings[] settings)
        {
            GroupHandle = groupHandle;
            Settings = settings;
        }

        internal BindTriggerGroupSettings(BinaryReader r)
        {
            GroupHandle = r.ReadUInt32();
            Settings = new BindSingleTriggerSettings[r.ReadInt32()];
            for (int i = 0; i < Settings.Length; i++)
                Settings[i] = new BindSingleTriggerSettings(r);
        }

        public uint GroupHandle { get; }
        public BindSingleTriggerSettings[] Settings { get; }

        internal override void Write(BinaryWriter w)
        {
            w.Write(GroupHandle);
            w.Write(Settings.Length);
            foreach (BindSingleTriggerSettings s in Settings)
                s.Write(w);
        }
    }

    public class TriggerNotificationSample
    {
        public uint singleTriggerHandle;
        public long timeStamp;
    }

    /// <summary>The released sets of a trigger group: group handle, count, then per set its handle and time.</summary>
    public class TriggerNotificationHeader : ScopeMessage
    {
        public uint triggerGroupHandle;
        public TriggerNotificationSample[] triggerSamples;

        internal TriggerNotificationHeader(uint groupHandle, TriggerNotificationSample[] samples)
        {
            triggerGroupHandle = groupHandle;
            triggerSamples = samples;
        }

        public TriggerNotificationHeader(Stream stream)
        {
            BinaryReader r = new BinaryReader(stream);
            triggerGroupHandle = r.ReadUInt32();
            triggerSamples = new TriggerNotificationSample[r.ReadInt32()];
            for (int i = 0; i < triggerSamples.Length; i++)
                triggerSamples[i] = new TriggerNotificationSample { singleTriggerHandle = r.ReadUInt32(), timeStamp = r.ReadInt64() };
        }

        public static int GetBufferSize(int samples) => 8 + 12 * samples;

        internal override void Write(BinaryWriter w)
        {
            w.Write(triggerGroupHandle);
            w.Write(triggerSamples.Length);
            foreach (TriggerNotificationSample s in triggerSamples)
            {
                w.Write(s.singleTriggerHandle);
                w.Write(s.timeStamp);
            }
        }
    }

    /// <summary>A sub-record: the recorded data from StartTime on, DataSaveLength long or up to StopTime.</summary>
    public class AdditionalRecordOutput : ScopeMessage
    {
        public AdditionalRecordOutput(long startTime, long dataSaveLength, long stopTime)
        {
            StartTime = startTime;
            DataSaveLength = dataSaveLength;
            StopTime = stopTime;
        }

        internal AdditionalRecordOutput(BinaryReader r) : this(r.ReadInt64(), r.ReadInt64(), r.ReadInt64())
        {
            r.ReadInt32();
        }

        public long StartTime { get; set; }
        public long DataSaveLength { get; set; }
        public long StopTime { get; set; }
        /// <summary>Set by the client once the server has stopped the sub-record.</summary>
        public bool StopRecording { get; set; }

        internal override void Write(BinaryWriter w)
        {
            w.Write(StartTime);
            w.Write(DataSaveLength);
            w.Write(StopTime);
            w.Write(0);
        }
    }

    public class SaveDataRequest : ScopeMessage
    {
        public const int BufferSize = 8;

        public SaveDataRequest(int channelHandle, int blockIndex)
        {
            ChannelHandle = channelHandle;
            BlockIndex = blockIndex;
        }

        internal SaveDataRequest(BinaryReader r) : this(r.ReadInt32(), r.ReadInt32()) { }

        public int ChannelHandle { get; }
        public int BlockIndex { get; }

        internal override void Write(BinaryWriter w)
        {
            w.Write(ChannelHandle);
            w.Write(BlockIndex);
        }
    }

    /// <summary>One block of a channel's saved samples (Int64 time, then the value) and the count of blocks.</summary>
    public class SaveDataResponse : ScopeMessage
    {
        public const int MaxBlockSize = 0x10000;
        public const int MaxDataSize = MaxBlockSize - 8;

        internal SaveDataResponse(int frameCount, byte[] data)
        {
            FrameCount = frameCount;
            Data = data;
        }

        public SaveDataResponse(Stream stream)
        {
            BinaryReader r = new BinaryReader(stream);
            FrameCount = r.ReadInt32();
            Data = r.ReadBytes(r.ReadInt32());
        }

        public int FrameCount { get; }
        public byte[] Data { get; }

        internal override void Write(BinaryWriter w)
        {
            w.Write(FrameCount);
            w.Write(Data.Length);
            w.Write(Data);
        }
    }

    public class DataConfigChannelInfo
    {
        public int Handle;
        public long ChannelStart;
        public long ChannelSize;
    }

    /// <summary>
    /// Head of a data file: where each channel's saved samples lie (by the channel's file handle),
    /// and where the configuration lies.
    /// </summary>
    public class DataConfigFileHeader
    {
        public DataConfigFileHeader(int channels)
        {
            ChannelInfos = new DataConfigChannelInfo[channels];
            for (int i = 0; i < channels; i++)
                ChannelInfos[i] = new DataConfigChannelInfo();
        }

        public DataConfigFileHeader(Stream stream) : this(new BinaryReader(stream)) { }

        DataConfigFileHeader(BinaryReader r) : this(r.ReadInt32())
        {
            ConfigStart = r.ReadInt64();
            ConfigSize = r.ReadInt64();
            foreach (DataConfigChannelInfo info in ChannelInfos)
            {
                info.Handle = r.ReadInt32();
                info.ChannelStart = r.ReadInt64();
                info.ChannelSize = r.ReadInt64();
            }
        }

        public DataConfigChannelInfo[] ChannelInfos { get; }
        public int Channels => ChannelInfos.Length;
        public long ConfigStart { get; set; }
        public long ConfigSize { get; set; }
        public long BufferSize => 20 + 20L * Channels;

        public void ToStream(Stream stream) => ToStream(new BinaryWriter(stream));

        public void ToStream(BinaryWriter w)
        {
            w.Write(Channels);
            w.Write(ConfigStart);
            w.Write(ConfigSize);
            foreach (DataConfigChannelInfo info in ChannelInfos)
            {
                w.Write(info.Handle);
                w.Write(info.ChannelStart);
                w.Write(info.ChannelSize);
            }
            w.Flush();
        }
    }

    public class ReconnectClientData : ScopeMessage
    {
        public ReconnectClientData(int oldClientPort, int newClientPort)
        {
            OldClientPort = oldClientPort;
            NewClientPort = newClientPort;
        }

        public int OldClientPort { get; }
        public int NewClientPort { get; }

        internal override void Write(BinaryWriter w)
        {
            w.Write(OldClientPort);
            w.Write(NewClientPort);
        }
    }

    public class ClientLiveCycleData : ScopeMessage
    {
        public ClientLiveCycleData(long cycleTime, int maxMissingCycles)
        {
            CycleTime = cycleTime;
            MaxMissingCycles = maxMissingCycles;
        }

        public long CycleTime { get; }
        public int MaxMissingCycles { get; }

        internal override void Write(BinaryWriter w)
        {
            w.Write(CycleTime);
            w.Write(MaxMissingCycles);
        }
    }

    public class ExecuteReportSettings { }

    /// <summary>Reads one sample value of type T.</summary>
    public interface ISampleOperations<T>
    {
        T Read(AdsBinaryReader reader);
    }

    public static class SampleOperations
    {
        static readonly Dictionary<Type, Delegate> readers = new Dictionary<Type, Delegate>
        {
            { typeof(bool), (Func<BinaryReader, bool>)(r => r.ReadBoolean()) },
            { typeof(sbyte), (Func<BinaryReader, sbyte>)(r => r.ReadSByte()) },
            { typeof(byte), (Func<BinaryReader, byte>)(r => r.ReadByte()) },
            { typeof(short), (Func<BinaryReader, short>)(r => r.ReadInt16()) },
            { typeof(ushort), (Func<BinaryReader, ushort>)(r => r.ReadUInt16()) },
            { typeof(int), (Func<BinaryReader, int>)(r => r.ReadInt32()) },
            { typeof(uint), (Func<BinaryReader, uint>)(r => r.ReadUInt32()) },
            { typeof(long), (Func<BinaryReader, long>)(r => r.ReadInt64()) },
            { typeof(ulong), (Func<BinaryReader, ulong>)(r => r.ReadUInt64()) },
            { typeof(float), (Func<BinaryReader, float>)(r => r.ReadSingle()) },
            { typeof(double), (Func<BinaryReader, double>)(r => r.ReadDouble()) },
        };

        public static ISampleOperations<T> InitSampleOperations<T>() => new Operations<T>((Func<BinaryReader, T>)readers[typeof(T)]);

        class Operations<T> : ISampleOperations<T>
        {
            readonly Func<BinaryReader, T> read;

            public Operations(Func<BinaryReader, T> read)
            {
                this.read = read;
            }

            public T Read(AdsBinaryReader reader) => read(reader);
        }
    }
}
