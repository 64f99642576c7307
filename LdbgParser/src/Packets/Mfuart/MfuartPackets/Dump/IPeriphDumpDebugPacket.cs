using System.Collections.Generic;

namespace LdbgParser.Packets.Mfuart.MfuartPackets.Dump
{
    /// <summary>
    ///     Interface that declares the needs of periph dump information
    /// </summary>
    public interface IPeriphDumpDebugPacket
    {
        /// <summary>
        ///     Parsed periph dump
        /// </summary>
        IEnumerable<PeriphDumpData>? PeriphDumpData { get; }
    }
}
