using System.Collections.Generic;

namespace Evdaren.Data.Memory
{
    /// <summary>
    /// One memory range: its start address and its 32-bit words.
    /// </summary>
    public class MemoryDataEntry
    {
        public uint Address { get; set; }

        public IEnumerable<uint> Data { get; set; }
    }
}
