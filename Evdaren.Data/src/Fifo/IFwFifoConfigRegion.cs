using System.Collections.Generic;
using Evdaren.Data.Map;
using Evdaren.Data.Region;

namespace Evdaren.Data.Fifo
{
    /// <summary>
    /// Yoyo Data interface for the Tx FIFO configuration (a special device memory region)
    /// </summary>
    public interface IFwTxFifoConfigRegion : IFwRegionData
    {
        int SpecialMemoryType { get; }

        uint BaseAddress { get; }

        uint Size { get; }

        IEnumerable<FifoConfigParams> TxFifoConfigParams { get; }
    }

    /// <summary>
    /// Yoyo Data interface for the Rx FIFO configuration (the "rxf_config" register region).
    /// Its FIFO list is named TxFifoConfigParams, as on the Tx configuration.
    /// </summary>
    public interface IFwRxFifoConfigRegion : IFwRegionData
    {
        uint Size { get; }

        IEnumerable<MapDataEntry> MapData { get; }

        IEnumerable<FifoConfigParams> TxFifoConfigParams { get; }
    }

    public class FwTxFifoConfigRegion : IFwTxFifoConfigRegion
    {
        public int EventReason { get; set; }

        public int SpecialMemoryType { get; set; }

        public uint BaseAddress { get; set; }

        public uint Size { get; set; }

        public IEnumerable<FifoConfigParams> TxFifoConfigParams { get; set; }
    }

    public class FwRxFifoConfigRegion : IFwRxFifoConfigRegion
    {
        public int EventReason { get; set; }

        public uint Size { get; set; }

        public IEnumerable<MapDataEntry> MapData { get; set; }

        public IEnumerable<FifoConfigParams> TxFifoConfigParams { get; set; }
    }

    /// <summary>
    /// Where one FIFO lies and its pointers.
    /// </summary>
    public class FifoConfigParams
    {
        public uint FifoIndex { get; set; }

        public FifoParams FifoParams { get; set; }

        public FifoPointers FifoRegisterDataEntry { get; set; }
    }

    public class FifoParams
    {
        public uint BaseAddress { get; set; }

        public uint Size { get; set; }
    }

    public class FifoPointers
    {
        public uint WrPtr { get; set; }

        public uint HBusWrPtr { get; set; }

        public uint RdPtr { get; set; }

        public uint FencePtr { get; set; }
    }
}
