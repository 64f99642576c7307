/*
 * Reads the constant station-count TLV payload as one uint32 at offset 0 into Val; a payload under
 * four bytes makes BitConverter throw.
 */
using System;
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Tlv.Types
{
    [FwTlvType(FwTlvTypes.FwTlvTypeConstNumOfStations)]
    [FwTlvStructType("FW_TLV_CONSTANT_VALUE_S")]
    public class FwTlvTypeConstNumOfStations : FwTlvTypeBase
    {
        internal FwTlvTypeConstNumOfStations(byte[] byteArray)
        {
            Val = BitConverter.ToUInt32(byteArray, 0);
        }

        public uint Val { get; }
    }
}
