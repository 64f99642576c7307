/*
 * Holds the device-information reply that WiFiInfoService requests with a query OID. The service
 * reads the hardware revision registers, the PHY flags and the build tag from it.
 */
namespace WiFi.Core.Imp.Service.Info.Data
{
    internal class DeviceInfoData
    {
        internal byte BuildDay { get; set; }
        internal byte BuildMonth { get; set; }
        internal ushort BuildYear { get; set; }
        internal byte UcodeBuildType { get; set; }
        internal byte UcodeBuildSubType { get; set; }
        internal ushort Reserved { get; set; }
        internal uint HwRevReg { get; set; }
        internal uint HwRevRadio { get; set; }
        internal uint UcodeMajorVersion { get; set; }
        internal uint UcodeMinorVersion { get; set; }
        internal uint UmacMajorVersion { get; set; }
        internal uint UmacMinorVersion { get; set; }
        internal uint PhyJacket { get; set; }
        internal uint PhyCdb { get; set; }
        /// <summary>
        /// Starts as a 64-byte buffer. WiFiInfoService decodes it as text and trims NUL characters
        /// from both ends.
        /// </summary>
        internal byte[] BuildTag { get; set; } = new byte[64];
    }
}
