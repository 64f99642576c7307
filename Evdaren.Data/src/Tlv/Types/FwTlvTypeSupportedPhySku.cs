/*
 * Keeps the supported PHY SKU as a single UInt32 read from offset 0.
 */
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;
using System;

namespace Evdaren.Data.Tlv.Types
{
    /// <summary>
    /// FW_TLV_TYPE_SUPPORTED_PHY_SKU
    /// </summary>
    [FwTlvType(FwTlvTypes.FwTlvTypeSupportedPhySku)]
    [FwTlvStructType("FW_TLV_TYPE_SUPPORTED_PHY_SKU")]
    public class FwTlvTypeSupportedPhySku : FwTlvTypeBase
    {
        #region const members
        #endregion

        #region local and static properties
        public UInt32 PhySku { get; }
        #endregion

        #region constructors
        internal FwTlvTypeSupportedPhySku(Byte[] byteArray)
        {
            // Payloads under four bytes throw from BitConverter; the value is read in host byte
            // order.
            PhySku = BitConverter.ToUInt32(byteArray, 0);
        }
        #endregion
    }
}
