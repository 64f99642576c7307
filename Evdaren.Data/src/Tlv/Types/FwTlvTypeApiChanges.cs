/*
 * Parses an API-changes TLV payload as two consecutive uint32 values, Set at offset 0 and Flags at
 * offset 4; a field whose four bytes are absent stays 0.
 */
using System;
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Tlv.Types
{
    [FwTlvType(FwTlvTypes.FwTlvTypeApiChanges)]
    [FwTlvStructType("FW_TLV_API_CHANGES_S")]
    public class FwTlvTypeApiChanges : FwTlvTypeBase
    {
        internal FwTlvTypeApiChanges(byte[] byteArray)
        {
            var index = 0;
            if (byteArray.Length >= index + 4)
                Set = BitConverter.ToUInt32(byteArray, index);
            index += 4;
            if (byteArray.Length >= index + 4)
                Flags = BitConverter.ToUInt32(byteArray, index);
        }

        public uint Set { get; }
        public uint Flags { get; }
    }
}
