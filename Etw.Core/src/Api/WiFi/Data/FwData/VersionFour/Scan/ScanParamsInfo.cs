/*
 * Decodes three consecutive unsigned 32-bit values from LastIndex: SuspendTime,
 * FragmentationAllowed and FragmentedScan. LastIndex advances by 4 after each, so it ends 12 bytes
 * past its start.
 */
using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
using System;
using Logger.Core;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionFour.Scan
{
    [TriggerEventType(111, 4)]
    public class ScanParamsInfo : GenericInfo
    {
        internal ScanParamsInfo(byte[] arr) : base(arr)
        {
            this.SuspendTime = BitConverter.ToUInt32(arr, this.LastIndex);
            this.LastIndex += 4;
            // FragmentationAllowed and FragmentedScan are kept as raw uint values and are not
            // converted to bool.
            this.FragmentationAllowed = BitConverter.ToUInt32(arr, this.LastIndex);
            this.LastIndex += 4;
            this.FragmentedScan = BitConverter.ToUInt32(arr, this.LastIndex);
            this.LastIndex += 4;
        }

        internal uint SuspendTime { get; }
        internal uint FragmentationAllowed { get; }
        internal uint FragmentedScan { get; }
    }
}
