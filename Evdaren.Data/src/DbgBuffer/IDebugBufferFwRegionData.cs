using System.Collections.Generic;
using Evdaren.Data.Memory.Special;
using Evdaren.Data.Region;

namespace Evdaren.Data.DbgBuffer
{
    /// <summary>
    /// Yoyo Data interface for the debug buffer configuration region (special device memory)
    /// </summary>
    public interface IDebugBufferFwRegionData : IFwRegionData
    {
        /// <summary>
        /// This is a read-only view. DebugBufferConfig implements it with setters, so a holder of
        /// the interface can see the values change.
        /// </summary>
        SpecialDeviceMemoryData SpecialDeviceMemoryData { get; }
        DebugBufferAddressAndPtr SramBufferConfig { get; }
        uint SramBufferWrpCnt { get; }
        /// <summary>
        /// The expected length is one of the interface counts in DbgBufferDefs: 4, 5 or 6.
        /// </summary>
        IEnumerable<DebugBufferAddressAndPtr> DbgcIfBufferCfgs { get; }
        IEnumerable<DebugBufferPtr> DramPtrs { get; }
        /// <summary>
        /// For every nullable member below, null means the value is absent. Callers check HasValue
        /// before they use the value.
        /// </summary>
        ushort? AuxINcfType { get; }
        ushort? AuxRNcfType { get; }
        uint? WrdmClkMaster { get; }
        uint? WrdmClkSlave { get; }
        uint? WrdmGp2RefClkMaster { get; }
        uint? WrdmGp2RefClkSlave { get; }
        uint? ScuRClk { get; }
        uint? ScuRGp2RefClk { get; }
        uint? ScuRClkSlave { get; }
        uint? ScuRGp2RefClkSlave { get; }
        uint? ScuIClk { get; }
        uint? ScuIGp2RefClk { get; }
        uint? ScuIClkBt { get; }
        uint? ScuIGp2RefClkBt { get; }
        uint? DbgiClk { get; }
        uint? DbgiGp2RefClk { get; }
        ushort? IriILsbVect0 { get; }
        ushort? IriIMsbVect1 { get; }
        ushort? IriRLsbVect0 { get; }
        ushort? IriRMsbVect1 { get; }
        byte? JacketMdrngCfg { get; }
        byte? JacketScuCfg { get; }
        ushort? JacketMfPcieCfgGrp16 { get; }
        ushort? JacketMfPcieCfgGrp17 { get; }
        ushort? JacketMfPcieCfgGrp18 { get; }
        ushort? JacketMfPcieCfgGrp19 { get; }
        ushort? JacketMfPcieCfgGrp20 { get; }
        ushort? JacketMfPcieCfgGrp21 { get; }
        ushort? JacketMfPcieCfgGrp22 { get; }
        uint? DebugBufferSize { get; }
        uint? DbgBuffLocation { get; }
    }
}
