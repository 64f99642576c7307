using System.Collections.Generic;
using Evdaren.Data.Region;

namespace Evdaren.Data.Fifo
{
    /// <summary>
    /// Yoyo Data interface for a FIFO region dump
    /// </summary>
    public interface IFwFifoRegionData : IFwRegionData
    {
        IEnumerable<FiFoDataEntry> FiFoDataEntries { get; }
    }

    /// <summary>
    /// Rx and Tx add no members. The text formatter picks the layout by which marker a region
    /// implements, and it checks Rx first.
    /// </summary>
    public interface IFwRxFifoRegionData : IFwFifoRegionData
    {
    }

    public interface IFwTxFifoRegionData : IFwFifoRegionData
    {
    }

    /// <summary>
    /// Shared storage for both directions. Only the Rx or Tx subclass is meant to be created.
    /// </summary>
    public abstract class FwFiFoRegionData : IFwFifoRegionData
    {
        public int EventReason { get; set; }

        public IEnumerable<FiFoDataEntry> FiFoDataEntries { get; set; }
    }

    public class FwRxFiFoRegionData : FwFiFoRegionData, IFwRxFifoRegionData
    {
    }

    public class FwTxFiFoRegionData : FwFiFoRegionData, IFwTxFifoRegionData
    {
    }
}
