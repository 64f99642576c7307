/*
 * Extracts the address and length of a recovery buffer from a payload laid out as two back-to-back
 * 32-bit values in host byte order.
 */
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;
using System;

namespace Evdaren.Data.Tlv.Types
{
    /// <summary>
    /// FW_TLV_FMAC_ERROR_RECOVERY_INFO_S
    /// </summary>
    [FwTlvType(FwTlvTypes.FwTlvTypeFmacErrorRecoveryInfo)]
    [FwTlvStructType("FW_TLV_FMAC_ERROR_RECOVERY_INFO_S")]
    public class FwTlvTypeFmacErrorRecoveryInfo : FwTlvTypeBase
    {
        #region const members
        #endregion

        #region local and static properties
        public UInt32 FmacRecoverBufferAddress { get; }
        public UInt32 FmacRecoverBufferLength { get; }
        #endregion

        #region constructors
        internal FwTlvTypeFmacErrorRecoveryInfo(Byte[] byteArray)
        {
            var index = 0;
            // Each read needs four bytes at its offset; a short payload leaves the field at zero
            // instead of throwing.
            if (byteArray.Length >= index + 4)
            {
                FmacRecoverBufferAddress = BitConverter.ToUInt32(byteArray, index);
            }
            index += sizeof(UInt32);
            // index is 4 here whether or not the address was read, so the length always comes from
            // bytes 4 to 7.
            if (byteArray.Length >= index + 4)
            {
                FmacRecoverBufferLength = BitConverter.ToUInt32(byteArray, index);
            }
        }
        #endregion
    }
}
