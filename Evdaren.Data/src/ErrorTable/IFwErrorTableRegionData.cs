using Evdaren.Data.Memory;
using Evdaren.Data.Region;

namespace Evdaren.Data.ErrorTable
{
    /// <summary>
    /// A firmware error table layout. Its properties are the table's fields, in table order.
    /// </summary>
    public interface IErrorTable
    {
    }

    /// <summary>
    /// Yoyo Data interface for an error table region dump: the decoded table and the raw words at
    /// the table's base address.
    /// </summary>
    public interface IFwErrorTableRegionData : IFwRegionData
    {
        IErrorTable ErrorTable { get; }

        MemoryDataEntry MemoryData { get; }
    }

    public class FwErrorTableRegionData : IFwErrorTableRegionData
    {
        public int EventReason { get; set; }

        public IErrorTable ErrorTable { get; set; }

        public MemoryDataEntry MemoryData { get; set; }
    }
}
