/*
 * Parses two UInt32 addresses from the payload, ErrorInfoAddr at offset 0 and DbgPrintBuffAddr at
 * offset 4, in host byte order.
 */
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;
using System;

namespace Evdaren.Data.Tlv.Types
{
    /// <summary>
    /// FW_TLV_UMAC_ALIVE_ADDRS_S
    /// </summary>
    [FwTlvType(FwTlvTypes.FwTlvTypeUmacAliveAddrs)]
    [FwTlvStructType("UMAC_DEBUG_ADDRS_API_S_VER_1")]
    public class FwTlvTypeUmacAliveAddress : FwTlvTypeBase
    {
        #region const members
        #endregion

        #region local and static properties
        public UInt32 ErrorInfoAddr { get; }
        public UInt32 DbgPrintBuffAddr { get; }
        #endregion

        #region constructors
        internal FwTlvTypeUmacAliveAddress(Byte[] byteArray)
        {
            var index = 0;
            // Short payloads leave the affected address at zero, and bytes past offset 7 are not
            // read.
            if (byteArray.Length >= index + 4)
            {
                ErrorInfoAddr = BitConverter.ToUInt32(byteArray, index);
            }
            index += sizeof(UInt32);
            // index is 4 here whether or not the first address was read.
            if (byteArray.Length >= index + 4)
            {
                DbgPrintBuffAddr = BitConverter.ToUInt32(byteArray, index);
            }
        }
        #endregion
    }
}
