/*
 * Parses a debug buffer-allocation TLV: after the eight-byte debug header handled by the base,
 * five uint32 fields follow at offsets 8, 12, 16, 20 and 24. Only struct version 1 is declared, so
 * any other header version reports "UnKnown" as the struct name.
 */
using System;
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Tlv.Types
{
    [FwTlvType(FwTlvTypes.FwTlvTypeDbgBufferAllocation)]
    [FwTlvStructDebugType("FW_TLV_DEBUG_BUFFER_ALLOCATION_API_S_VER_1", 1)]
    public class FwTlvTypeDbgBufferAllocation : FwTlvDebugTypeBase
    {
        internal FwTlvTypeDbgBufferAllocation(byte[] byteArray) : base(byteArray)
        {
            // The index moves on whether or not a read happens, so a 20-byte payload fills
            // AllocationId, BufferLocation and RequestedBufferSize and leaves the last two fields
            // at 0.
            if (byteArray.Length >= ParsingIndex + 4)
                AllocationId = BitConverter.ToUInt32(byteArray, ParsingIndex);
            ParsingIndex += 4;
            if (byteArray.Length >= ParsingIndex + 4)
                BufferLocation = BitConverter.ToUInt32(byteArray, ParsingIndex);
            ParsingIndex += 4;
            if (byteArray.Length >= ParsingIndex + 4)
                RequestedBufferSize = BitConverter.ToUInt32(byteArray, ParsingIndex);
            ParsingIndex += 4;
            if (byteArray.Length >= ParsingIndex + 4)
                MaxNumOfFragments = BitConverter.ToUInt32(byteArray, ParsingIndex);
            ParsingIndex += 4;
            if (byteArray.Length >= ParsingIndex + 4)
                MinBufferSize = BitConverter.ToUInt32(byteArray, ParsingIndex);
        }

        public uint AllocationId { get; }
        public uint BufferLocation { get; }
        public uint RequestedBufferSize { get; }
        public uint MaxNumOfFragments { get; }
        public uint MinBufferSize { get; }
    }
}
