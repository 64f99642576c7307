/*
 * Holds a PHY integration version as text decoded from the entire payload.
 */
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;
using System;
using System.Text;

namespace Evdaren.Data.Tlv.Types
{
    /// <summary>
    /// FW_TLV_TYPE_PHY_INTG_VERSION_S
    /// </summary>
    [FwTlvType(FwTlvTypes.FwTlvTypePhyIntegrationVersion)]
    [FwTlvStructType("FW_TLV_TYPE_PHY_INTG_VERSION_S")]
    public class FwTlvTypePhyIntegrationVersion : FwTlvTypeBase
    {
        #region const members
        #endregion

        #region local and static properties
        public String VersionString { get; }
        #endregion

        #region constructors
        internal FwTlvTypePhyIntegrationVersion(Byte[] byteArray)
        {
            // ASCII decoding maps bytes above 0x7F to '?'. Trim removes NULs only at both ends, so
            // padding disappears while an embedded NUL stays. An empty array gives an empty
            // string.
            VersionString = Encoding.ASCII.GetString(byteArray, 0, byteArray.Length).Trim('\0');
        }
        #endregion
    }
}
