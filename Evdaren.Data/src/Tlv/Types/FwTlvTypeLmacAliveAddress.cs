/*
 * Turns an alive-address payload into eight 32-bit values read in sequence from offset 0, four
 * bytes apart, so StFwrdSize occupies bytes 28 to 31. Each value has its own length check. The
 * offset still advances when a check fails, which keeps every field at its fixed position and
 * leaves unread ones at zero.
 */
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;
using System;

namespace Evdaren.Data.Tlv.Types
{
    /// <summary>
    /// FW_TLV_LMAC_ALIVE_ADDRS_S
    /// </summary>
    [FwTlvType(FwTlvTypes.FwTlvTypeLmacAliveAddrs)]
    [FwTlvStructType("FW_TLV_LMAC_ALIVE_ADDRS_S")]
    public class FwTlvTypeLmacAliveAddress : FwTlvTypeBase
    {
        #region const members
        #endregion

        #region local and static properties
        public UInt32 LogErrAddr { get; }
        public UInt32 PrintSramAddr { get; }
        public UInt32 CpuRegsAddr { get; }
        public UInt32 DebugMonitorCfgAddr { get; }
        public UInt32 AliveCounterAddr { get; }
        public UInt32 ScdBaseAddr { get; }
        public UInt32 StFwrdAddr { get; }
        public UInt32 StFwrdSize { get; }
        #endregion

        #region constructors
        internal FwTlvTypeLmacAliveAddress(Byte[] byteArray)
        {
            var index = 0;
            // Every field follows the same pattern: read only if index + 4 fits within the array,
            // then add four regardless.
            if (byteArray.Length >= index + 4)
            {
                LogErrAddr = BitConverter.ToUInt32(byteArray, index);
            }
            index += sizeof(UInt32);
            if (byteArray.Length >= index + 4)
            {
                PrintSramAddr = BitConverter.ToUInt32(byteArray, index);
            }
            index += sizeof(UInt32);
            if (byteArray.Length >= index + 4)
            {
                CpuRegsAddr = BitConverter.ToUInt32(byteArray, index);
            }
            index += sizeof(UInt32);
            if (byteArray.Length >= index + 4)
            {
                DebugMonitorCfgAddr = BitConverter.ToUInt32(byteArray, index);
            }
            index += sizeof(UInt32);
            if (byteArray.Length >= index + 4)
            {
                AliveCounterAddr = BitConverter.ToUInt32(byteArray, index);
            }
            index += sizeof(UInt32);
            if (byteArray.Length >= index + 4)
            {
                ScdBaseAddr = BitConverter.ToUInt32(byteArray, index);
            }
            index += sizeof(UInt32);
            if (byteArray.Length >= index + 4)
            {
                StFwrdAddr = BitConverter.ToUInt32(byteArray, index);
            }
            index += sizeof(UInt32);
            // Example: a 30-byte payload fills the first seven fields, with StFwrdAddr at bytes
            // 24–27, and leaves StFwrdSize zero, since 28 + 4 exceeds 30.
            if (byteArray.Length >= index + 4)
            {
                StFwrdSize = BitConverter.ToUInt32(byteArray, index);
            }
        }
        #endregion
    }
}
