/*
 * Holds the FIFO form of a region configuration; FifoIds is created with room for exactly two ids,
 * which the parser writes in place.
 */
namespace Evdaren.Data.Tlv.Types
{
    public class FwTlvTypeDbgRegionFifos
    {
        public uint[] FifoIds { get; } = new uint[2];
        public uint SkipFifoDataExtraction { get; internal set; }
        public uint AddressOffset { get; internal set; }
        public uint[] Addresses { get; internal set; }
    }
}
