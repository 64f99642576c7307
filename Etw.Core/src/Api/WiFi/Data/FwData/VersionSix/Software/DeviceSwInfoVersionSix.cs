using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
using Etw.Core.Api.WiFi.Data.FwData.VersionFour.Software;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionSix.Software
{
    /// <summary>
    /// Version 6 device software info, event 11, as read with the version 5 debug events. Same layout
    /// as the version 4 event.
    /// </summary>
    [EventType(11, 6)]
    public class DeviceSwInfoVersionSix : DumpDeviceSwInfo
    {
        internal DeviceSwInfoVersionSix(byte[] arr) : base(arr)
        {
        }
    }
}
