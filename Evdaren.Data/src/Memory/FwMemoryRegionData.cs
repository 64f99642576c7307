using System.Collections.Generic;

namespace Evdaren.Data.Memory
{
    public class FwMemoryRegionData : IFwMemoryRegionData
    {
        public int EventReason { get; set; }

        public uint MemoryType { get; set; }

        public IEnumerable<MemoryDataEntry> MemoryData { get; set; }
    }

    /// <summary>
    /// This class adds no members, so only its type tells it apart from the base.
    /// </summary>
    public class FwVirtualMemoryRegionData : FwMemoryRegionData, IFwVirtualMemoryRegionData
    {
    }
}
