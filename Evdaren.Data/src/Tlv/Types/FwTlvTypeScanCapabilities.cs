/*
 * Decodes scan capability limits as thirteen consecutive UInt32 values starting at offset 0, each
 * four bytes after the previous one, for 52 bytes in all. A property is filled only when its whole
 * four-byte slot lies inside the array; otherwise it stays zero. The running index advances even
 * after a failed check, so a truncated payload yields filled leading properties and zeros for the
 * rest, never a shifted layout.
 */
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;
using System;

namespace Evdaren.Data.Tlv.Types
{
    /// <summary>
    /// FW_TLV_GSCAN_CAPABILTIES_S
    /// </summary>
    [FwTlvType(FwTlvTypes.FwTlvTypeGscanCapabilties)]
    [FwTlvStructType("FW_TLV_GSCAN_CAPABILTIES_S")]
    public class FwTlvTypeScanCapabilities : FwTlvTypeBase
    {
        #region const members
        #endregion

        #region local and static properties
        public UInt32 MaxScanCacheSize { get; }
        public UInt32 MaxScanBuckets { get; }
        public UInt32 MaxApCachePerScan { get; }
        public UInt32 MaxRssiSampleSize { get; }
        public UInt32 MaxScanReportingThreshold { get; }
        public UInt32 MaxHotlistAps { get; }
        public UInt32 MaxSignificantWifiChangeAps { get; }
        public UInt32 MaxBssidHistoryEntries { get; }
        public UInt32 MaxHotlistSsids { get; }
        public UInt32 MaxEpnoNetworks { get; }
        public UInt32 MaxEpnoNetworksBySsid { get; }
        public UInt32 MaxWhiteListedSsids { get; }
        public UInt32 MaxBlackListedSsids { get; }
        #endregion

        #region constructors
        /// <summary>
        /// Bytes after offset 52 are ignored.
        /// </summary>
        internal FwTlvTypeScanCapabilities(Byte[] byteArray)
        {
            var index = 0;
            // The field at position n (counting from zero) sits at offset 4n: MaxScanCacheSize at
            // 0, MaxHotlistAps at 20, MaxBlackListedSsids at 48.
            if (byteArray.Length >= index + 4)
            {
                MaxScanCacheSize = BitConverter.ToUInt32(byteArray, index);
            }
            index += sizeof(UInt32);
            if (byteArray.Length >= index + 4)
            {
                MaxScanBuckets = BitConverter.ToUInt32(byteArray, index);
            }
            index += sizeof(UInt32);
            if (byteArray.Length >= index + 4)
            {
                MaxApCachePerScan = BitConverter.ToUInt32(byteArray, index);
            }
            index += sizeof(UInt32);
            if (byteArray.Length >= index + 4)
            {
                MaxRssiSampleSize = BitConverter.ToUInt32(byteArray, index);
            }
            index += sizeof(UInt32);
            if (byteArray.Length >= index + 4)
            {
                MaxScanReportingThreshold = BitConverter.ToUInt32(byteArray, index);
            }
            index += sizeof(UInt32);
            if (byteArray.Length >= index + 4)
            {
                MaxHotlistAps = BitConverter.ToUInt32(byteArray, index);
            }
            index += sizeof(UInt32);
            if (byteArray.Length >= index + 4)
            {
                MaxSignificantWifiChangeAps = BitConverter.ToUInt32(byteArray, index);
            }
            index += sizeof(UInt32);
            if (byteArray.Length >= index + 4)
            {
                MaxBssidHistoryEntries = BitConverter.ToUInt32(byteArray, index);
            }
            index += sizeof(UInt32);
            if (byteArray.Length >= index + 4)
            {
                MaxHotlistSsids = BitConverter.ToUInt32(byteArray, index);
            }
            index += sizeof(UInt32);
            // With a 40-byte payload, MaxEpnoNetworks at offset 36 is the last field read, since
            // 36 + 4 = 40 passes this check and the next one does not.
            if (byteArray.Length >= index + 4)
            {
                MaxEpnoNetworks = BitConverter.ToUInt32(byteArray, index);
            }
            index += sizeof(UInt32);
            if (byteArray.Length >= index + 4)
            {
                MaxEpnoNetworksBySsid = BitConverter.ToUInt32(byteArray, index);
            }
            index += sizeof(UInt32);
            if (byteArray.Length >= index + 4)
            {
                MaxWhiteListedSsids = BitConverter.ToUInt32(byteArray, index);
            }
            index += sizeof(UInt32);
            // The final field requires the full 52 bytes.
            if (byteArray.Length >= index + 4)
            {
                MaxBlackListedSsids = BitConverter.ToUInt32(byteArray, index);
            }
        }
        #endregion
    }
}
