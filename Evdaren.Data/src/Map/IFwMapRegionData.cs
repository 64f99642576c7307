using System.Collections.Generic;
using Evdaren.Data.Region;

namespace Evdaren.Data.Map
{
    /// <summary>
    /// Yoyo Data interface for a register map region dump
    /// </summary>
    public interface IFwMapRegionData : IFwRegionData
    {
        IEnumerable<MapDataEntry> MapData { get; }
    }

    public class FwMapRegionData : IFwMapRegionData
    {
        public int EventReason { get; set; }

        public IEnumerable<MapDataEntry> MapData { get; set; }
    }
}
