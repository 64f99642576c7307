/*
 * Splits a uSniffer peripheral dump into address and value pairs taken from consecutive data
 * dwords.
 */
using System.Collections.Generic;

namespace LdbgParser.Packets.Mfuart.MfuartPackets.Dump
{
    internal class MfuartUsnifferPeriphDumpDebugPacket : MfuartUsnifferDebugPacket,
        IPeriphDumpDebugPacket
    {
        public IEnumerable<PeriphDumpData> PeriphDumpData { get; private set; }

        internal MfuartUsnifferPeriphDumpDebugPacket(
            DebugPacketInfo debugPacketInfo)
            : base(debugPacketInfo)
        {
            var dumpDataList = new List<PeriphDumpData>();

            // The DataArray contains address + value pairs
            for (var i = 0; i < DataArray.Length - 1/*assert address-value pair*/; i += 2)
            {
                // Example: five dwords give pairs from indices 0-1 and 2-3. The loop bound Length
                // - 1 stops at i = 4, so a trailing odd dword is dropped.
                dumpDataList.Add(new PeriphDumpData()
                {
                    Address = DataArray[i],
                    Value = DataArray[i + 1]
                });
            }

            PeriphDumpData = dumpDataList;
        }
    }

    /// <summary>
    /// Holds one dumped peripheral address and the value read from it.
    /// </summary>
    public class PeriphDumpData
    {
        public uint Address { get; set; }
        public uint Value { get; set; }
    }
}
