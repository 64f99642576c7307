/*
 * Reads a firmware capability entry as two UInt32 values, Set from bytes 0–3 and Capa from bytes
 * 4–7, each left at zero when its bytes are absent.
 */
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;
using System;

namespace Evdaren.Data.Tlv.Types
{
    /// <summary>
    /// FW_TLV_FW_CAPABILITIES_S
    /// </summary>
    [FwTlvType(FwTlvTypes.FwTlvTypeFwCapabilities)]
    [FwTlvStructType("FW_TLV_FW_CAPABILITIES_S")]
    public class FwTlvTypeFwCapabilities : FwTlvTypeBase
    {
        #region const members
        #endregion

        #region local and static properties
        public UInt32 Set { get; }
        public UInt32 Capa { get; }
        #endregion

        #region constructors
        internal FwTlvTypeFwCapabilities(Byte[] byteArray)
        {
            var index = 0;
            if (byteArray.Length >= index + 4)
            {
                Set = BitConverter.ToUInt32(byteArray, index);
            }
            index += sizeof(UInt32);
            // For a 6-byte payload, Set has been read, but this check fails because 6 < 4 + 4, so
            // Capa stays zero.
            if (byteArray.Length >= index + 4)
            {
                Capa = BitConverter.ToUInt32(byteArray, index);
            }
        }
        #endregion
    }
}
