// Stand-in for a device reached over the protocol: its memory on every port, its scope server on 14001.
using System.Collections.Generic;
using System.Threading;

namespace TwinCAT.Ads
{
    /// <summary>
    /// Keeps one simulated device per net id and, per device, one handler per port, each made on
    /// first use: the scope server on 14001 and byte memory elsewhere.
    /// </summary>
    internal abstract class AdsPortHandler
    {
        internal abstract byte[] ReadWrite(TcAdsClient client, int indexGroup, int indexOffset, byte[] data, int readLength);

        internal virtual int AddNotification(TcAdsClient client, int indexGroup, int indexOffset, int length, int cycleTime)
            => throw new AdsErrorException(AdsErrorCode.DeviceServiceNotSupported);

        internal virtual void DeleteNotification(TcAdsClient client, int notificationHandle) { }

        internal virtual short DeviceState => 5;

        internal virtual void Disconnected(TcAdsClient client) { }
    }

    internal class AdsDevice
    {
        internal const int ScopeServerPort = 14001;
        static readonly Dictionary<AmsNetId, AdsDevice> devices = new Dictionary<AmsNetId, AdsDevice>();
        static int lastHandle;
        readonly Dictionary<int, AdsPortHandler> ports = new Dictionary<int, AdsPortHandler>();

        internal static AdsDevice Get(AmsNetId netId)
        {
            lock (devices)
            {
                if (!devices.TryGetValue(netId, out AdsDevice device))
                    devices[netId] = device = new AdsDevice();
                return device;
            }
        }

        /// <summary>Unique, non-zero handles for the whole process.</summary>
        internal static int NewHandle() => Interlocked.Increment(ref lastHandle);

        internal AdsPortHandler Port(int port)
        {
            lock (ports)
            {
                if (!ports.TryGetValue(port, out AdsPortHandler handler))
                    ports[port] = handler = port == ScopeServerPort ? (AdsPortHandler)new ScopeServer(this) : new DeviceMemory();
                return handler;
            }
        }

        internal byte[] ReadMemory(int port, int indexGroup, int indexOffset, int length)
            => Port(port).ReadWrite(null, indexGroup, indexOffset, new byte[0], length);
    }

    /// <summary>Stores written bytes by index group and offset; unwritten bytes read as zero.</summary>
    internal class DeviceMemory : AdsPortHandler
    {
        readonly Dictionary<(int, long), byte> bytes = new Dictionary<(int, long), byte>();

        internal override byte[] ReadWrite(TcAdsClient client, int indexGroup, int indexOffset, byte[] data, int readLength)
        {
            long offset = (uint)indexOffset;
            byte[] answer = new byte[readLength];
            lock (bytes)
            {
                for (int i = 0; i < data.Length; i++)
                    bytes[(indexGroup, offset + i)] = data[i];
                for (int i = 0; i < readLength; i++)
                    bytes.TryGetValue((indexGroup, offset + i), out answer[i]);
            }
            return answer;
        }
    }
}
