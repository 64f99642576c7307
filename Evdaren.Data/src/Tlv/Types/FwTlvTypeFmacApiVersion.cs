/*
 * Wraps a single 32-bit API version number read from the first four payload bytes.
 */
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;
using System;

namespace Evdaren.Data.Tlv.Types
{
    /// <summary>
    /// FW_TLV_FMAC_API_VERSION_S
    /// </summary>
    [FwTlvType(FwTlvTypes.FwTlvTypeFmacApiVersion)]
    [FwTlvStructType("FW_TLV_FMAC_API_VERSION_S")]
    public class FwTlvTypeFmacApiVersion : FwTlvTypeBase
    {
        #region const members
        #endregion

        #region local and static properties
        public UInt32 ApiVersion { get; }
        #endregion

        #region constructors
        internal FwTlvTypeFmacApiVersion(Byte[] byteArray)
        {
            // There is no length check: BitConverter throws ArgumentException when the array holds
            // fewer than four bytes, and bytes after the first four are ignored.
            ApiVersion = BitConverter.ToUInt32(byteArray, 0);
        }
        #endregion
    }
}
