using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.Tlv;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionSeven.Tlv
{
    /// <summary>
    /// Version 7 TLV record, event 20. It parses exactly as the version 6 TLV record.
    /// </summary>
    [EventType(20, 7)]
    public class FwTlvDataVersionSeven : FwTlvData
    {
        internal FwTlvDataVersionSeven(byte[] arr) : base(arr)
        {
        }
    }
}
