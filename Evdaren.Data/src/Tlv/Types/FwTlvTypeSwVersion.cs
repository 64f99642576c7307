/*
 * Reads a software version triple of major, minor and local build as three UInt32 values at
 * offsets 0, 4 and 8.
 */
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;
using System;

namespace Evdaren.Data.Tlv.Types
{
    /// <summary>
    /// FW_TLV_SW_VERSION_S
    /// </summary>
    [FwTlvType(FwTlvTypes.FwTlvTypeSwVersion)]
    [FwTlvStructType("FW_TLV_SW_VERSION_S")]
    public class FwTlvTypeSwVersion : FwTlvTypeBase
    {
        #region const members
        #endregion

        #region local and static properties
        public UInt32 VersionMajor { get; }
        public UInt32 VersionMinor { get; }
        public UInt32 LocalBuild { get; }
        #endregion

        #region constructors
        internal FwTlvTypeSwVersion(Byte[] byteArray)
        {
            var index = 0;
            // Each part falls back to zero when its four bytes are missing, so an 8-byte payload
            // yields major and minor with LocalBuild 0.
            if (byteArray.Length >= index + 4)
            {
                VersionMajor = BitConverter.ToUInt32(byteArray, index);
            }
            index += sizeof(UInt32);
            if (byteArray.Length >= index + 4)
            {
                VersionMinor = BitConverter.ToUInt32(byteArray, index);
            }
            index += sizeof(UInt32);
            // LocalBuild needs at least 12 bytes; anything beyond is ignored.
            if (byteArray.Length >= index + 4)
            {
                LocalBuild = BitConverter.ToUInt32(byteArray, index);
            }
        }
        #endregion
    }
}
