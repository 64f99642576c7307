/*
 * Holds the special device-memory form of a region configuration; the parser sets its fields from
 * offsets 0, 2, 4, 8 and 12 of the union start.
 */
namespace Evdaren.Data.Tlv.Types
{
    public class FwTlvTypeDbgRegionSpecialDeviceAddress
    {
        public ushort SpecialAddrType { get; internal set; }
        public ushort SpecialStructVersion { get; internal set; }
        public uint BaseAddress { get; internal set; }
        public uint SizeInBytes { get; internal set; }
        public uint AddressOffset { get; internal set; }
    }
}
