// Stand-in for the device protocol client's members that the view control calls: symbol and device information.
using System;

namespace TwinCAT.Ads
{
    /// <summary>Ports of the device's services.</summary>
    public enum AmsPort
    {
        SystemService = 10000
    }

    /// <summary>Description of a variable of the device.</summary>
    public class TcAdsSymbolInfo
    {
        public string Name { get; set; }
        public string Comment { get; set; } = "";
        public long IndexGroup { get; set; }
        public long IndexOffset { get; set; }
        public int Size { get; set; }
        public AdsDatatypeId Datatype { get; set; }
    }

    /// <summary>Name and version of a device.</summary>
    public struct DeviceInfo
    {
        public string Name { get; set; }
        public AdsVersion Version { get; set; }
    }

    public struct AdsVersion
    {
        public int Version { get; set; }
        public int Revision { get; set; }
        public int Build { get; set; }
    }

    public partial class TcAdsClient
    {
        /// <summary>The stand-in device answers with its name and the version of this library.</summary>
        public DeviceInfo ReadDeviceInfo()
        {
            Version v = typeof(TcAdsClient).Assembly.GetName().Version;
            return new DeviceInfo { Name = "Stand-in device", Version = new AdsVersion { Version = 3, Revision = v.Minor, Build = v.Build } };
        }
    }
}
