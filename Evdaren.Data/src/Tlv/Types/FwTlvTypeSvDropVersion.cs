/*
 * Exposes one 32-bit value, SvDrop, read from the start of the payload.
 */
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;
using System;

namespace Evdaren.Data.Tlv.Types
{
    /// <summary>
    /// FW_TLV_TYPE_SV_DROP_VERSION
    /// </summary>
    [FwTlvType(FwTlvTypes.FwTlvTypeSvDropVersion)]
    [FwTlvStructType("FW_TLV_TYPE_SV_DROP_VERSION")]
    public class FwTlvTypeSvDropVersion : FwTlvTypeBase
    {
        #region const members
        #endregion

        #region local and static properties
        public UInt32 SvDrop { get; }
        #endregion

        #region constructors
        internal FwTlvTypeSvDropVersion(Byte[] byteArray)
        {
            // Payloads under four bytes throw from BitConverter; bytes after the first four are
            // ignored.
            SvDrop = BitConverter.ToUInt32(byteArray, 0);
        }
        #endregion
    }
}
