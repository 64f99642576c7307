/*
 * Parses exactly as DumpPeripheryInfo but is tagged EventType 16 with 4 instead of 3.
 */
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionFour.Periphery
{
    [EventType(16, 4)]
    public class DumpLmac2PeripheryInfo : DumpPeripheryInfo
    {
        internal DumpLmac2PeripheryInfo(byte[] arr) : base(arr)
        {

        }

    }
}
