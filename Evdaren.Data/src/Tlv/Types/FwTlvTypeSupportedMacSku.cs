/*
 * Keeps the supported MAC SKU as a single UInt32 read from offset 0.
 */
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;
using System;

namespace Evdaren.Data.Tlv.Types
{
    /// <summary>
    /// FW_TLV_TYPE_SUPPORTED_MAC_SKU
    /// </summary>
    [FwTlvType(FwTlvTypes.FwTlvTypeSupportedMacSku)]
    [FwTlvStructType("FW_TLV_TYPE_SUPPORTED_MAC_SKU")]
    public class FwTlvTypeSupportedMacSku : FwTlvTypeBase
    {
        #region const members
        #endregion

        #region local and static properties
        public UInt32 MacSku { get; }
        #endregion

        #region constructors
        internal FwTlvTypeSupportedMacSku(Byte[] byteArray)
        {
            // Payloads under four bytes throw from BitConverter; the value is read in host byte
            // order.
            MacSku = BitConverter.ToUInt32(byteArray, 0);
        }
        #endregion
    }
}
