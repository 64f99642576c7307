namespace Evdaren.Data.Memory.Special.Defs
{
    /// <summary>
    /// Kinds of special device memory. The short names are the older ones that 009 uses; each
    /// stands for the same value as its longer name.
    /// </summary>
    public enum SpecialDeviceAddrTypes : ushort
    {
        /// <summary>
        /// The underlying type is ushort because the value is written as the two-byte address type
        /// field. Zero means no valid type.
        /// </summary>
        FwTlvDebugRegionSpecialDeviceAddrTypeInvalid = 0,
        FwTlvDebugRegionSpecialDeviceAddrTypeLmac1ErrorTable = 1,
        FwTlvDebugRegionSpecialDeviceAddrTypeLmac2ErrorTable = 2,
        FwTlvDebugRegionSpecialDeviceAddrTypeUmacErrorTable = 3,
        FwTlvDebugRegionSpecialDeviceAddrTypeDebuBuffConfig = 4,
        FwTlvDebugRegionSpecialDeviceAddrTypeLmac1TxfConfig = 5,
        FwTlvDebugRegionSpecialDeviceAddrTypeLmac2TxfConfig = 6,
        FwTlvDebugRegionSpecialDeviceAddrTypeUmacTxfConfig = 7,
        FwTlvDebugRegionSpecialDeviceAddrTypeTcm1ErrorTable = 8,
        FwTlvDebugRegionSpecialDeviceAddrTypeTcm2ErrorTable = 9,
        FwTlvDebugRegionSpecialDeviceAddrTypeRcm1ErrorTable = 10,
        FwTlvDebugRegionSpecialDeviceAddrTypeRcm2ErrorTable = 11,

        /// <summary>
        /// These aliases share their values with the names above, so converting a value to text may
        /// give either name. Compare values, not names.
        /// </summary>
        LmacUcode = FwTlvDebugRegionSpecialDeviceAddrTypeLmac1ErrorTable,
        LmacFwBase = FwTlvDebugRegionSpecialDeviceAddrTypeLmac2ErrorTable,
        UmacError = FwTlvDebugRegionSpecialDeviceAddrTypeUmacErrorTable,
        LmacDebugBuffer = FwTlvDebugRegionSpecialDeviceAddrTypeDebuBuffConfig,
        LmacTxf = FwTlvDebugRegionSpecialDeviceAddrTypeLmac1TxfConfig,
        LmacScd = FwTlvDebugRegionSpecialDeviceAddrTypeLmac2TxfConfig,
        UmacTxf = FwTlvDebugRegionSpecialDeviceAddrTypeUmacTxfConfig,
        LmacUnknown1 = FwTlvDebugRegionSpecialDeviceAddrTypeTcm1ErrorTable,
        LmacUnknown2 = FwTlvDebugRegionSpecialDeviceAddrTypeTcm2ErrorTable,
        LmacRcm = FwTlvDebugRegionSpecialDeviceAddrTypeRcm1ErrorTable,
        UmacRmc = FwTlvDebugRegionSpecialDeviceAddrTypeRcm2ErrorTable
    }
}
