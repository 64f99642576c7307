using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
using Etw.Core.Api.WiFi.Data.FwData.VersionFive.DeviceMemory;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionSix.DeviceMemory
{
    /// <summary>
    /// Version 6 shared memory info, event 10. Same layout as version 5.
    /// </summary>
    [EventType(10, 6)]
    public class SharedMemVersionSixConfigurationInfo : DumpSharedMemVersionFiveConfigurationInfo
    {
        internal SharedMemVersionSixConfigurationInfo(byte[] arr) : base(arr)
        {
        }
    }
}
