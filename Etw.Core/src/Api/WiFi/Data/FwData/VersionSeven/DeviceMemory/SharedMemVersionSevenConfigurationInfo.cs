/*
 * Extends the version-six shared-memory parse with one more control address and size pair, read
 * after the LMAC entries that the base class parsed.
 */
using System;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
using Etw.Core.Api.WiFi.Data.FwData.VersionFive.DeviceMemory;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.DeviceMemory;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionSeven.DeviceMemory
{
    [EventType(10, 7)]
    public class SharedMemVersionSevenConfigurationInfo : SharedMemVersionSixConfigurationInfo
    {
        private const int MaxLmacIds = 3;

        internal SharedMemVersionSevenConfigurationInfo(byte[] arr) : base(arr)
        {
            if (LmacSharedMem?.Length == 0)
                return;
            // When the entry count is not three, LastIndex moves by (3 - count) times the first
            // entry's Size; for example, 2 entries of Size 24 skip 24 bytes.
            if (LmacSharedMem?.Length != MaxLmacIds)
            {
                LastIndex += (MaxLmacIds - LmacSharedMem.Length) * LmacSharedMem[0].Size;
                if (LastIndex >= arr.Length)
                    return;
            }
            RxFiFo2ControlAddress = BitConverter.ToInt32(arr, LastIndex) & LmacSharedMemConfig.SharedMemMask;
            LastIndex += 4;
            RxFiFo2ControlSize = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += 4;
        }
    }
}
