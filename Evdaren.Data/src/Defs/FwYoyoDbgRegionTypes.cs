namespace Evdaren.Data.Defs
{
    /// <summary>
    /// Region types of a dump file, of the firmware debug-region TLV and of the ETW v7 region
    /// header. The writer stores the type in one byte, so every region type fits in a byte; the two
    /// image entries are written as a full int. Values 2, 9, 13 and 17 and the info type
    /// int.MinValue are the ones the writer uses. The FwDebugTlv* members are the older names that
    /// 009 uses; each stands for the same value as its newer name.
    /// </summary>
    public enum FwYoyoDbgRegionTypes
    {
        FwDebugTlvRegionTypeInvalid = 0,
        FwTlvDebugRegionTypeTlv = 1,
        FwTlvDebugRegionTypeInternalBuffer = 2,
        FwTlvDebugRegionTypeDramBuffer = 3,
        FwTlvDebugRegionTypeDeviceTxFifo = 4,
        FwTlvDebugRegionTypeDeviceRxFifo = 5,
        FwTlvDebugRegionTypeLmacErrorTable = 6,
        FwTlvDebugRegionTypeUmacErrorTable = 7,
        FwTlvDebugRegionTypeFwRspOrNotification = 8,
        FwTlvDebugRegionTypeDeviceMemory = 9,
        FwTlvDebugRegionTypeDevicePeripheryMac = 10,
        FwTlvDebugRegionTypeDevicePeripheryPhy = 11,
        FwTlvDebugRegionTypeDevicePeripheryAux = 12,
        FwTlvDebugRegionTypeVm = 13,
        FwTlvDebugRegionTypeCsr = 14,
        FwTlvDebugRegionTypeDramImr = 15,
        FwTlvDebugRegionTypePciIOsfConfig = 16,
        FwTlvDebugRegionTypeSpecialDeviceMemory = 17,
        FwTlvDebugRegionTypeDbgiSram = 18,
        FwTlvDebugRegionTypeDevicePeripheryMacRange = 19,
        FwTlvDebugRegionTypeDevicePeripheryPhyRange = 20,
        FwTlvDebugRegionTypeDevicePeripherySnpsDphyIp = 21,
        FwTlvDebugRegionTypeDevicePeripheryFh = 22,
        FwTlvDebugRegionTypeDevicePeripheryBusMonitor = 23,

        /// <summary>
        /// Software info region; the writer writes its type as int.MinValue.
        /// </summary>
        FwTlvDebugRegionTypeImageInfo = int.MinValue,
        FwTlvDebugRegionTypeImageName = int.MinValue + 1,
        FwTlvDebugRegionTypeNone = FwDebugTlvRegionTypeInvalid,

        FwDebugTlvRegionTypeDeviceMemory = FwTlvDebugRegionTypeDeviceMemory,
        FwDebugTlvRegionTypeDevicePeripheryMac = FwTlvDebugRegionTypeDevicePeripheryMac,
        FwDebugTlvRegionTypeDevicePeripheryPhy = FwTlvDebugRegionTypeDevicePeripheryPhy,
        FwDebugTlvRegionTypeDevicePeripheryAux = FwTlvDebugRegionTypeDevicePeripheryAux,
        FwDebugTlvRegionTypeDevicePeripheryAdr = FwTlvDebugRegionTypeDevicePeripheryMacRange,
        FwDebugTlvRegionTypeDevicePeripheryFh = FwTlvDebugRegionTypeDevicePeripheryFh,
        FwDebugTlvRegionTypeDevicePeripheryPeriphBusMonitorAndDumpSniffer = FwTlvDebugRegionTypeDevicePeripheryBusMonitor,
        FwDebugTlvRegionTypeDramBuffer = FwTlvDebugRegionTypeDramBuffer,
        FwDebugTlvRegionTypeDramImr = FwTlvDebugRegionTypeDramImr,
        FwDebugTlvRegionTypeInternalBuffer = FwTlvDebugRegionTypeInternalBuffer,
        FwDebugTlvRegionTypeDeviceTxFifo = FwTlvDebugRegionTypeDeviceTxFifo,
        FwDebugTlvRegionTypeDeviceRxFifo = FwTlvDebugRegionTypeDeviceRxFifo,
        FwDebugTlvRegionTypeVm = FwTlvDebugRegionTypeVm,
        FwDebugTlvRegionTypeCsr = FwTlvDebugRegionTypeCsr,
        FwDebugTlvRegionTypeLmacErrorTable = FwTlvDebugRegionTypeLmacErrorTable,
        FwDebugTlvRegionTypeUmacErrorTable = FwTlvDebugRegionTypeUmacErrorTable,
        FwDebugTlvRegionTypeUcodeNotification = FwTlvDebugRegionTypeFwRspOrNotification,
        FwDebugTlvRegionTypePciIOsf = FwTlvDebugRegionTypePciIOsfConfig,
        FwDebugTlvRegionTypeSpecialDeviceMemory = FwTlvDebugRegionTypeSpecialDeviceMemory,
        FwDebugTlvRegionTypeFwDbgBuffer = FwTlvDebugRegionTypeDbgiSram
    }

    /// <summary>
    /// Region type and sub type of the region that carries the firmware's debug data (the shared
    /// memory), as 009 looks it up among the ETW regions.
    /// </summary>
    public enum FwYoyoRegionTypes
    {
        DbgRegionsType = FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeDeviceMemory
    }

    public enum FwYoyoDbgRegionSubTypes
    {
        DbgDataRegionsSubType = 1
    }
}
