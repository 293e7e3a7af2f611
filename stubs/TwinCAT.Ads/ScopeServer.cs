// Stand-in for the scope server on port 14001 of a device.
namespace TwinCAT.Ads
{
    internal class ScopeServer : AdsPortHandler
    {
        readonly AdsDevice device;

        internal ScopeServer(AdsDevice device)
        {
            this.device = device;
        }

        internal override byte[] ReadWrite(TcAdsClient client, int indexGroup, int indexOffset, byte[] data, int readLength)
            => throw new AdsErrorException(AdsErrorCode.DeviceServiceNotSupported);
    }
}
