// Stand-in for the enums that the scope client and the scope server share; synonyms share one value.
using System;

namespace TwinCAT.Scope2.Communications
{
    public enum Scope2DataType
    {
        UNKNOWN = 0, UNSUPPORTED = UNKNOWN, DUMMY = UNKNOWN,
        BIT = 1,
        BOOL = 2, BOOLEAN = BOOL, BIT8 = BOOL, SCOPE2_DATATYPE_BOOL = BOOL,
        INT8 = 3, SBYTE = INT8, INT_8 = INT8, SCOPE2_DATATYPE_INT8 = INT8,
        UINT8 = 4, BYTE = UINT8, UINT_8 = UINT8, SCOPE2_DATATYPE_UINT8 = UINT8, SCOPE2_DATATYPE_BYTE = UINT8,
        INT16 = 5, INT_16 = INT16, SCOPE2_DATATYPE_INT16 = INT16,
        UINT16 = 6, UINT_16 = UINT16, SCOPE2_DATATYPE_UINT16 = UINT16,
        INT32 = 7, INT_32 = INT32, SCOPE2_DATATYPE_INT32 = INT32,
        UINT32 = 8, UINT_32 = UINT32, SCOPE2_DATATYPE_UINT32 = UINT32,
        INT64 = 9, INT_64 = INT64, SCOPE2_DATATYPE_INT64 = INT64,
        UINT64 = 10, UINT_64 = UINT64, SCOPE2_DATATYPE_UINT64 = UINT64,
        REAL32 = 11, SINGLE = REAL32, REAL_32 = REAL32,
        REAL64 = 12, DOUBLE = REAL64, REAL_64 = REAL64
    }

    /// <summary>Error codes of the scope server: the low byte of an error it answers with.</summary>
    public enum ScopeServerErrorCode
    {
        OK = 0, Succes = OK,
        GeneralError = 0xA0,
        InternError = 0xA1,
        TimeOut = 0xA2,
        ConnectNotSupported = 0xA4,
        TargetPortNotConnected = 0xA5,
        DataTypeNotSupported = 0xA6,
        ArrayTypeIsNotSupported = 0xA7,
        SymbolnameNotFound = 0xA8,
        InvalidaSampletime = 0xA9,
        AdsPortCommunicationError = 0xAA,
        FileSizeIsOverflow = 0xAB,
        NoValidWorkfolder = 0xAC
    }

    public enum ScopeServerState
    {
        POWERON = 0,
        CONNECTED = 1,
        RUNNING = 2,
        RECORD = 3,
        REPLY = 4,
        SERVERRESET = 5,
        OVERLOADSTOP = 6,
        UNEXPECTEDSTOP = 7
    }

    public enum ScopeServerProductLevel : ushort { Unknown = 0 }

    [Flags]
    public enum RunMode
    {
        SaveConfig = 0x1,
        LogTime = 0x2,
        /// <summary>Records from the run start on, by time.</summary>
        TimeRun = SaveConfig | LogTime,
        /// <summary>Records from a start trigger on.</summary>
        TriggeredRun = 0x4, REQUEST = TriggeredRun, AutoStart = TriggeredRun,
        /// <summary>
        /// Serves a saved recording: the server is in REPLY once the record mode is set. The client
        /// reduces any run mode that holds this bit to it alone.
        /// </summary>
        LoadData = 0x10, SingleSync = LoadData, TriggeredSingleShot = LoadData, TriggerRecord = LoadData
    }

    public enum StopMode
    {
        /// <summary>Stops by itself once the record length is recorded.</summary>
        AutoStop = 0, SINGLE_SHOT = AutoStop, MaxTime = AutoStop,
        /// <summary>Keeps the last record length until stopped.</summary>
        RING = 1
    }

    /// <summary>How a live display moves: ROLL, the free-running recorder chart, scrolls with the record.</summary>
    public enum scopeDisplayModes { Frame, ROLL, chartFreeRecording = ROLL, SWEEP, CHASE }

    /// <summary>What a trigger group does when released; the server binds the groups in this order.</summary>
    public enum TriggerEventAction
    {
        OnLeave = 0, StopClient = OnLeave, TriggerEventActionStop = OnLeave, RING = OnLeave,
        OnEnter = 1, StartRecord = OnEnter, Start = OnEnter, REPORT = OnEnter,
        SingleOnEnter = 2, StopDisplay = SingleOnEnter,
        ExtendedOnEnter = 3, ExecuteReport = ExtendedOnEnter,
        SequencePartOnEnter = 4, StartSubSave = SequencePartOnEnter, NOTIFY = SequencePartOnEnter,
        SequenceFinalOnEnter = 5, StopSubSave = SequenceFinalOnEnter, FinishPartialOutput = SequenceFinalOnEnter, SUBDISK = SequenceFinalOnEnter,
        OnRestart = 6, StartDisplay = OnRestart,
        DISK = 7
    }

    public enum TriggerCombineOptions { None = 0, ANDING = 1 }

    /// <summary>None: released when a sample reaches the threshold.</summary>
    public enum TriggerReleaseOptions { None = 0 }
}

namespace TwinCAT.Scope2.Communications.Client
{
    internal static class NamespaceMarker { }
}

namespace TwinCAT.Scope2.Communications.Client.Session
{
    internal static class NamespaceMarker { }
}

namespace TwinCAT.Scope2.Communications.Scope
{
    internal static class NamespaceMarker { }
}
