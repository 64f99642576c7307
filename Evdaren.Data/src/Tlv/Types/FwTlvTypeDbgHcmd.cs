/*
 * Parses a debug host-command TLV. After the eight-byte header come a uint32 time point and period
 * at offsets 8 and 12, one-byte id and group at 16 and 17, a uint16 sequence number at 18, and the
 * command body from offset 20 onward.
 */
using System;
using System.Linq;
using Types.Extensions.Arrays;
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Tlv.Types
{
    [FwTlvType(FwTlvTypes.FwTlvTypeDbgHcmd)]
    [FwTlvStructDebugType("FW_TLV_DEBUG_HCMD_API_S_VER_1", 1)]
    public class FwTlvTypeDbgHcmd : FwTlvDebugTypeBase
    {
        internal FwTlvTypeDbgHcmd(byte[] byteArray) : base(byteArray)
        {
            if (byteArray.Length >= ParsingIndex + 4)
                TimePoint = BitConverter.ToUInt32(byteArray, ParsingIndex);
            ParsingIndex += 4;
            if (byteArray.Length >= ParsingIndex + 4)
                PeriodMsec = BitConverter.ToUInt32(byteArray, ParsingIndex);
            ParsingIndex += 4;
            if (byteArray.Length >= ParsingIndex + 1)
                Id = byteArray[ParsingIndex];
            ParsingIndex += 1;
            if (byteArray.Length >= ParsingIndex + 1)
                Group = byteArray[ParsingIndex];
            ParsingIndex += 1;
            if (byteArray.Length >= ParsingIndex + 2)
                SeqNum = BitConverter.ToUInt16(byteArray, ParsingIndex);
            ParsingIndex += 2;

            // The remaining bytes become a hex string through the ToHexStringFlat extension; when
            // the payload ends before offset 20, Skip yields nothing and the body is built from an
            // empty array.
            CmdData = byteArray.Skip(ParsingIndex).ToArray().ToHexStringFlat();
        }

        public uint TimePoint { get; }
        public uint PeriodMsec { get; }
        public byte Id { get; }
        public byte Group { get; }
        public ushort SeqNum { get; }
        public string CmdData { get; }
    }
}
