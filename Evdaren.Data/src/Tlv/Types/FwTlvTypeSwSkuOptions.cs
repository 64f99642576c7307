/*
 * Holds a single 32-bit Flags value read from the first four payload bytes.
 */
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;
using System;

namespace Evdaren.Data.Tlv.Types
{
    /// <summary>
    /// FW_TLV_SW_SKU_OPTIONS_S
    /// </summary>
    [FwTlvType(FwTlvTypes.FwTlvTypeSwSkuOptions)]
    [FwTlvStructType("FW_TLV_SW_SKU_OPTIONS_S")]
    public class FwTlvTypeSwSkuOptions : FwTlvTypeBase
    {
        #region const members
        #endregion

        #region local and static properties
        public UInt32 Flags { get; }
        #endregion

        #region constructors
        internal FwTlvTypeSwSkuOptions(Byte[] byteArray)
        {
            // Payloads under four bytes throw from BitConverter; bytes after the first four are
            // ignored.
            Flags = BitConverter.ToUInt32(byteArray, 0);
        }
        #endregion
    }
}
