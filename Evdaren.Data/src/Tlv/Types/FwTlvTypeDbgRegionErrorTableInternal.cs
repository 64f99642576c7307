/*
 * Holds the error-table form of a region configuration, four words set by the region parser for
 * LMAC and UMAC error-table regions.
 */
using Evdaren.Data.Defs;

namespace Evdaren.Data.Tlv.Types
{
    public class FwTlvTypeDbgRegionErrorTableInternal
    {
        public uint StructVersion { get; internal set; }
        public uint BaseAddress { get; internal set; }
        public uint SizeInBytes { get; internal set; }
        public uint AddressOffset { get; internal set; }
    }
}
