/*
 * Reads an error recovery record as two consecutive UInt32 values, Address at offset 0 and Size at
 * offset 4, counting from the first byte of the array.
 */
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;
using System;

namespace Evdaren.Data.Tlv.Types
{
    /// <summary>
    /// FW_TLV_ERR_RECOVERY_INFO_S
    /// </summary>
    [FwTlvType(FwTlvTypes.FwTlvTypeErrorRecoveryInfo)]
    [FwTlvStructType("FW_TLV_ERR_RECOVERY_INFO_S")]
    public class FwTlvTypeErrorRecoveryInfo : FwTlvTypeBase
    {
        #region const members
        #endregion

        #region local and static properties
        public UInt32 Address { get; }
        public UInt32 Size { get; }
        #endregion

        #region constructors
        internal FwTlvTypeErrorRecoveryInfo(Byte[] byteArray)
        {
            var index = 0;
            // A payload shorter than four bytes leaves Address zero. One of four to seven bytes
            // sets Address and leaves Size zero, because index is 4 by then.
            if (byteArray.Length >= index + 4)
            {
                Address = BitConverter.ToUInt32(byteArray, index);
            }
            index += sizeof(UInt32);
            if (byteArray.Length >= index + 4)
            {
                Size = BitConverter.ToUInt32(byteArray, index);
            }
        }
        #endregion
    }
}
