using System.Collections.Generic;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionSix.Tlv
{
    /// <summary>
    /// One type-length-value entry read from the TLV data of a source.
    /// </summary>
    public class FwTlvDataEntry
    {
        public uint Source { get; set; }

        public string SourceName { get; set; }

        public uint Type { get; set; }

        public uint Length { get; set; }

        public IEnumerable<byte> Value { get; set; }
    }
}
