using System.Collections.Generic;
using Evdaren.Data.Region;

namespace Evdaren.Data.Memory
{
    /// <summary>
    /// Yoyo Data interface for a memory region dump
    /// </summary>
    public interface IFwMemoryRegionData : IFwRegionData
    {
        /// <summary>
        /// The region id the memory came from
        /// </summary>
        uint MemoryType { get; }

        IEnumerable<MemoryDataEntry> MemoryData { get; }
    }

    /// <summary>
    /// Yoyo Data interface for a virtual memory region dump: its ranges are listed from offset 0.
    /// </summary>
    public interface IFwVirtualMemoryRegionData : IFwMemoryRegionData
    {
    }
}
