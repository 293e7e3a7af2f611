// Stand-in for the TwinCAT.Ads protocol client: reaches the in-process device of a net id.
using System;
using System.Threading;

namespace TwinCAT.Ads
{
    public partial class TcAdsClient : IDisposable
    {
        static int lastClientPort = 32000;
        AdsPortHandler target;

        public TcAdsClient()
        {
            ClientPort = Interlocked.Increment(ref lastClientPort);
        }

        public bool Synchronize { get; set; } = true;
        /// <summary>
        /// Stored but never used in this stub, whereas the real client waits at most this many
        /// milliseconds for an answer.
        /// </summary>
        public int Timeout { get; set; } = 5000;
        public bool IsConnected => target != null;
        public bool IsLocal { get; private set; }
        public AmsNetId ClientNetID => AmsNetId.Local;
        public int ClientPort { get; }
        public AmsRouterState RouterState => AmsRouterState.Start;

        public event AdsNotificationEventHandler AdsNotification;
        public event AmsRouterNotificationEventHandler AmsRouterNotification;

        AdsPortHandler Target => target ?? throw new AdsErrorException(AdsErrorCode.PortDisabled);

        public void Connect(AmsNetId netId, int port)
        {
            IsLocal = netId == AmsNetId.Local;
            target = AdsDevice.Get(netId).Port(port);
        }

        public int Read(int indexGroup, int indexOffset, AdsStream dataStream) => Answer(indexGroup, indexOffset, dataStream, new byte[0]);

        public void Write(int indexGroup, int indexOffset) => Target.ReadWrite(this, indexGroup, indexOffset, new byte[0], 0);

        public void Write(int indexGroup, int indexOffset, AdsStream dataStream) => Target.ReadWrite(this, indexGroup, indexOffset, dataStream.ToArray(), 0);

        public int ReadWrite(int indexGroup, int indexOffset, AdsStream readStream, AdsStream writeStream) => Answer(indexGroup, indexOffset, readStream, writeStream.ToArray());

        int Answer(int indexGroup, int indexOffset, AdsStream readStream, byte[] data)
        {
            byte[] answer = Target.ReadWrite(this, indexGroup, indexOffset, data, (int)readStream.Length) ?? new byte[0];
            int length = Math.Min(answer.Length, (int)readStream.Length);
            readStream.Position = 0;
            readStream.Write(answer, 0, length);
            readStream.Position = 0;
            return length;
        }

        /// <summary>
        /// The stub ignores transMode, maxDelay and userData, whereas the real client uses the mode
        /// to choose cyclic or on-change notifications and returns userData in the event arguments.
        /// </summary>
        public int AddDeviceNotification(int indexGroup, int indexOffset, AdsStream dataStream, AdsTransMode transMode, int cycleTime, int maxDelay, object userData)
            => Target.AddNotification(this, indexGroup, indexOffset, (int)dataStream.Length, cycleTime);

        public void DeleteDeviceNotification(int notificationHandle) => Target.DeleteNotification(this, notificationHandle);

        public StateInfo ReadState() => new StateInfo(Target.DeviceState);

        internal void Notify(int notificationHandle, byte[] data)
            => AdsNotification?.Invoke(this, new AdsNotificationEventArgs(notificationHandle, new AdsStream(data)));

        public void Dispose()
        {
            target?.Disconnected(this);
            target = null;
        }
    }
}
