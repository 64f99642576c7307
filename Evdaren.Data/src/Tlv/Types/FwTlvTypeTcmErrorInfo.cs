/*
 * Holds a single error-info address read from the first four bytes of the payload.
 */
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;
using System;

namespace Evdaren.Data.Tlv.Types
{
    /// <summary>
    /// FW_TLV_TCM_ERROR_INFO_S
    /// </summary>
    [FwTlvType(FwTlvTypes.FwTlvTypeTcmErrorInfo)]
    [FwTlvStructType("U32")]
    public class FwTlvTypeTcmErrorInfo : FwTlvTypeBase
    {
        #region const members
        #endregion

        #region local and static properties
        public UInt32 ErrorInfoAddr { get; }
        #endregion

        #region constructors
        internal FwTlvTypeTcmErrorInfo(Byte[] byteArray)
        {
            var index = 0;
            // The guard leaves ErrorInfoAddr at zero for payloads shorter than four bytes instead
            // of letting BitConverter throw.
            if (byteArray.Length >= index + 4)
            {
                ErrorInfoAddr = BitConverter.ToUInt32(byteArray, index);
            }
        }
        #endregion
    }
}
