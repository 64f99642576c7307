using System.Collections.Generic;

namespace Evdaren.Data.Fifo
{
    /// <summary>
    /// One FIFO: its index, its registers and its content.
    /// </summary>
    public class FiFoDataEntry
    {
        public uint FifoIndex { get; set; }

        public IEnumerable<FifoRegisterDataEntry> Registers { get; set; }

        public IEnumerable<byte> FifoData { get; set; }
    }

    /// <summary>
    /// One FIFO register. FifoName names the pointer a configuration region reported it as; it is
    /// empty for registers read from a dump.
    /// </summary>
    public class FifoRegisterDataEntry
    {
        public uint Address { get; set; }

        public uint Value { get; set; }

        public string FifoName { get; set; } = string.Empty;
    }
}
