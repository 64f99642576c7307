/*
 * Holds the internal-buffer form of a region configuration: allocation id, base address and size,
 * filled by the region parser.
 */
namespace Evdaren.Data.Tlv.Types
{
    public class FwTlvTypeDbgRegionInternalBuffer
    {
        public uint AllocationId { get; internal set; }
        public uint BaseAddress { get; internal set; }
        public uint SizeInBytes { get; internal set; }
    }
}
