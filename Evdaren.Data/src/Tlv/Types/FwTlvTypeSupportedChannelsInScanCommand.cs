/*
 * Exposes one 32-bit channel value taken from the first four payload bytes.
 */
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;
using System;

namespace Evdaren.Data.Tlv.Types
{
    /// <summary>
    /// FW_TLV_SUPPORTED_CHANNELS_IN_SCAN_COMMAND_S
    /// </summary>
    [FwTlvType(FwTlvTypes.FwTlvTypeSupportedChannelsInScanCommand)]
    [FwTlvStructType("FW_TLV_SUPPORTED_CHANNELS_IN_SCAN_COMMAND_S")]
    public class FwTlvTypeSupportedChannelsInScanCommand : FwTlvTypeBase
    {
        #region const members
        #endregion

        #region local and static properties
        public UInt32 Channels { get; }
        #endregion

        #region constructors
        internal FwTlvTypeSupportedChannelsInScanCommand(Byte[] byteArray)
        {
            // There is no length guard, so fewer than four bytes make BitConverter throw
            // ArgumentException; extra bytes are ignored.
            Channels = BitConverter.ToUInt32(byteArray, 0);
        }
        #endregion
    }
}
