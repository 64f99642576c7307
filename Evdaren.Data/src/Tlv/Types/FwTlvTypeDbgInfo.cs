/*
 * Parses a debug-info TLV: a uint32 image type at offset 8, after the debug header, then a fixed
 * 64-byte UTF-8 configuration name at offset 12 with NUL padding stripped.
 */
using System;
using System.Text;
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Tlv.Types
{
    [FwTlvType(FwTlvTypes.FwTlvTypeDbgInfo)]
    [FwTlvStructDebugType("FW_TLV_DEBUG_INFO_API_S_VER_1", 1)]
    public class FwTlvTypeDbgInfo : FwTlvDebugTypeBase
    {
        internal FwTlvTypeDbgInfo(byte[] byteArray) : base(byteArray)
        {
            if (byteArray.Length >= ParsingIndex + 4)
                ImageType = BitConverter.ToUInt32(byteArray, ParsingIndex);

            ParsingIndex += 4;

            // The name is read only when all 64 bytes are present; otherwise DebugConfigName stays
            // null rather than empty.
            if (byteArray.Length >= ParsingIndex + 64)
                DebugConfigName = Encoding.UTF8.GetString(byteArray, ParsingIndex, 64).Replace("\0", string.Empty) ?? "";
        }

        public uint ImageType { get; }
        public string DebugConfigName { get; }
    }
}
