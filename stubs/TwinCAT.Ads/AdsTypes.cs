// Stand-in for the TwinCAT.Ads device protocol types (streams, addresses, errors, notifications).
using System;
using System.IO;

namespace TwinCAT.Ads
{
    /// <summary>
    /// Types of the device protocol: error codes, addresses, byte streams and notification
    /// arguments.
    /// </summary>
    public enum AdsErrorCode
    {
        NoError = 0,
        InternalError = 1,
        TargetPortNotFound = 6,
        TargetMachineNotFound = 7,
        PortDisabled = 0x10,
        DeviceServiceNotSupported = 0x11,
        DeviceInvalidGroup = 0x12,
        ClientSyncTimeOut = 0x20
    }

    public enum AdsTransMode { None, Cyclic, OnChange }

    public enum AmsRouterState { Stop, Start, Removed }

    public enum AdsDatatypeId { ADST_VOID = 0, ADST_INT16 = 2, ADST_INT32 = 3, ADST_REAL32 = 4, ADST_REAL64 = 5, ADST_INT8 = 16, ADST_UINT8 = 17, ADST_UINT16 = 18, ADST_UINT32 = 19, ADST_INT64 = 20, ADST_UINT64 = 21, ADST_BIT = 33 }

    public class AdsErrorException : Exception
    {
        public AdsErrorException(AdsErrorCode errorCode) : base("ADS error " + ((int)errorCode).ToString("X"))
        {
            ErrorCode = errorCode;
        }

        public AdsErrorCode ErrorCode { get; }
    }

    /// <summary>A stream of fixed length whose buffer can be handed out.</summary>
    public class AdsStream : MemoryStream
    {
        public AdsStream(int length) : this(new byte[length]) { }

        public AdsStream(byte[] buffer) : base(buffer, 0, buffer.Length, true, true) { }
    }

    public class AdsBinaryReader : BinaryReader
    {
        public AdsBinaryReader(Stream stream) : base(stream) { }
    }

    public class AdsBinaryWriter : BinaryWriter
    {
        public AdsBinaryWriter(Stream stream) : base(stream) { }
    }

    public class AmsNetId
    {
        readonly string id;

        /// <summary>
        /// Any text is kept as given, where the library parses six dotted bytes and throws on bad
        /// text; equality here compares the text.
        /// </summary>
        public AmsNetId(string id)
        {
            this.id = id;
        }

        public static readonly AmsNetId Local = new AmsNetId("127.0.0.1.1.1");

        public override string ToString() => id;
        public override bool Equals(object obj) => obj is AmsNetId other && other.id == id;
        public override int GetHashCode() => id.GetHashCode();
        public static bool operator ==(AmsNetId a, AmsNetId b) => Equals(a, b);
        public static bool operator !=(AmsNetId a, AmsNetId b) => !Equals(a, b);
    }

    public class AmsAddress
    {
        public AmsAddress(int port) : this(AmsNetId.Local, port) { }

        public AmsAddress(AmsNetId netId, int port)
        {
            NetId = netId;
            Port = port;
        }

        public AmsNetId NetId { get; }
        public int Port { get; }
        public override string ToString() => NetId + ":" + Port;
    }

    public struct StateInfo
    {
        public StateInfo(short deviceState)
        {
            DeviceState = deviceState;
        }

        public short DeviceState;
    }

    /// <summary>
    /// Carries only the handle and the stream; the library's arguments also give a time stamp and
    /// user data.
    /// </summary>
    public class AdsNotificationEventArgs : EventArgs
    {
        public AdsNotificationEventArgs(int notificationHandle, AdsStream dataStream)
        {
            NotificationHandle = notificationHandle;
            DataStream = dataStream;
        }

        public int NotificationHandle { get; }
        public AdsStream DataStream { get; }
        public int Length => (int)DataStream.Length;
    }

    public delegate void AdsNotificationEventHandler(object sender, AdsNotificationEventArgs e);

    public class AmsRouterNotificationEventArgs : EventArgs
    {
        public AmsRouterNotificationEventArgs(AmsRouterState state)
        {
            State = state;
        }

        public AmsRouterState State { get; }
    }

    public delegate void AmsRouterNotificationEventHandler(object sender, AmsRouterNotificationEventArgs e);
}

namespace TwinCAT.Ads.TypeSystem
{
    internal static class NamespaceMarker { }
}
