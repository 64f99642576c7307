/*
 * Parses a debug preset-override TLV: seven uint32 fields follow the eight-byte debug header at
 * offsets 8 through 32, and every byte from offset 36 onward is kept unparsed in Data.
 */
using System;
using System.Linq;
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Tlv.Types
{
    [FwTlvType(FwTlvTypes.FwTlvTypeDbgPresetOverride)]
    [FwTlvStructDebugType("FW_TLV_DEBUG_PRESET_OVERRIDE_API_S_VER_1", 1)]
    public class FwTlvTypeDbgPresetOverride : FwTlvDebugTypeBase
    {
        internal FwTlvTypeDbgPresetOverride(byte[] byteArray) : base(byteArray)
        {
            // Each field is read only when its four bytes fit, and the offset grows by four either
            // way, so fields keep fixed positions and missing ones stay 0.
            if (byteArray.Length >= ParsingIndex + 4)
                TimePoint = BitConverter.ToUInt32(byteArray, ParsingIndex);
            ParsingIndex += 4;
            if (byteArray.Length >= ParsingIndex + 4)
                RequestedPreset = BitConverter.ToUInt32(byteArray, ParsingIndex);
            ParsingIndex += 4;
            if (byteArray.Length >= ParsingIndex + 4)
                RequestDelayUsec = BitConverter.ToUInt32(byteArray, ParsingIndex);
            ParsingIndex += 4;
            if (byteArray.Length >= ParsingIndex + 4)
                RequestLimit = BitConverter.ToUInt32(byteArray, ParsingIndex);
            ParsingIndex += 4;
            if (byteArray.Length >= ParsingIndex + 4)
                IgnoreConsecUsec = BitConverter.ToUInt32(byteArray, ParsingIndex);
            ParsingIndex += 4;
            if (byteArray.Length >= ParsingIndex + 4)
                ResetFwMode = BitConverter.ToUInt32(byteArray, ParsingIndex);
            ParsingIndex += 4;
            if (byteArray.Length >= ParsingIndex + 4)
                MultiDutPreset = BitConverter.ToUInt32(byteArray, ParsingIndex);
            ParsingIndex += 4;

            // ParsingIndex is 36 here for any payload length; Skip past the end returns nothing,
            // so a payload of 36 bytes or fewer gives an empty Data array rather than an
            // exception.
            Data = byteArray.Skip(ParsingIndex).ToArray();
        }

        public uint TimePoint { get; }
        public uint RequestedPreset { get; }
        public uint RequestDelayUsec { get; }
        public uint RequestLimit { get; }
        public uint IgnoreConsecUsec { get; }
        public uint ResetFwMode { get; }
        public uint MultiDutPreset { get; }
        public byte[] Data { get; }
    }
}
