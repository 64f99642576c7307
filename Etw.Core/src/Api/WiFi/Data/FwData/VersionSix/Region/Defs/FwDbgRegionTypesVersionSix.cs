/*
 * Enumerates debug region types, numbered implicitly upward from Invalid at 0.
 */
namespace Etw.Core.Api.WiFi.Data.FwData.VersionSix.Region.Defs
{
    public enum FwDbgRegionTypesVersionSix
    {
        FwDebugTlvRegionTypeInvalid = 0,
        FwDebugTlvRegionTypeDeviceMemory,
        FwDebugTlvRegionTypeDevicePeripheryMac,
        FwDebugTlvRegionTypeDevicePeripheryPhy,
        FwDebugTlvRegionTypeDevicePeripheryAux,
        FwDebugTlvRegionTypeDramBuffer,
        FwDebugTlvRegionTypeDramImr,
        FwDebugTlvRegionTypeInternalBuffer,
        FwDebugTlvRegionTypeDeviceTxFifo,
        FwDebugTlvRegionTypeDeviceRxFifo,
        /// <summary>
        /// Implicit counting makes Vm 10 and Csr 11.
        /// </summary>
        FwDebugTlvRegionTypeVm,
        FwDebugTlvRegionTypeCsr,
        /// <summary>
        /// The explicit 14 leaves 12 and 13 without a member, and UmacErrorTable becomes 15 by
        /// counting on from here.
        /// </summary>
        FwDebugTlvRegionTypeLmacErrorTable = 14,
        FwDebugTlvRegionTypeUmacErrorTable,

    }
}
