using System;
using System.Collections.Generic;
using System.Linq;
using Evdaren.Data.Defs;
using Evdaren.Data.Formatter.File.Dump.Data;
using Evdaren.Data.Memory;
using Evdaren.Data.Region;

namespace Evdaren.Data.Fifo.Container
{
    public interface IFiFoFromSpecialRegionContainer : IDisposable
    {
        void AddFwTxFifoConfigRegionData(YoyoRegionHeader regionHeader, IFwTxFifoConfigRegion txFifoConfigRegion);

        void AddFwRxFifoConfigRegionData(YoyoRegionHeader regionHeader, IFwRxFifoConfigRegion rxFifoConfigRegion);

        void AddFifoMemoryData(IFwMemoryRegionData memoryRegionData);

        /// <summary>
        /// Base address and size of the shared memory; FIFO addresses below the size are offsets in it.
        /// </summary>
        void SetSharedMemAddress(int address, int size);

        /// <summary>
        /// Tx FIFO regions rebuilt from the Tx configurations and the memory regions.
        /// </summary>
        IEnumerable<YoyoDumpData<IFwRegionData>> GetTxFifoRegionData();

        /// <summary>
        /// Rx FIFO regions rebuilt from the Rx configuration and the memory regions.
        /// </summary>
        IEnumerable<YoyoDumpData<IFwRegionData>> GetRxFifoRegionData();
    }

    /// <summary>
    /// Rebuilds FIFO regions from the FIFO configuration regions: each configured FIFO's content
    /// is cut from the memory regions that cover its address range, and its pointers become its
    /// registers. A FIFO whose range no memory region covers is left out.
    /// </summary>
    public class FiFoFromSpecialRegionContainer : IFiFoFromSpecialRegionContainer
    {
        /// <summary>
        /// Each configuration keeps its region header. Only the first header supplies RegionId and
        /// Version for the rebuilt region.
        /// </summary>
        private readonly List<Tuple<YoyoRegionHeader, IFwTxFifoConfigRegion>> m_TxFifoConfigs = new List<Tuple<YoyoRegionHeader, IFwTxFifoConfigRegion>>();
        private readonly List<Tuple<YoyoRegionHeader, IFwRxFifoConfigRegion>> m_RxFifoConfigs = new List<Tuple<YoyoRegionHeader, IFwRxFifoConfigRegion>>();
        /// <summary>
        /// These are the memory entries from every added region, searched in the order they were
        /// added. The first entry that covers a FIFO's whole range supplies its data.
        /// </summary>
        private readonly List<MemoryDataEntry> m_Memory = new List<MemoryDataEntry>();
        private uint m_SharedMemAddress;
        private uint m_SharedMemSize;

        public static IFiFoFromSpecialRegionContainer CreateNew() => new FiFoFromSpecialRegionContainer();

        internal FiFoFromSpecialRegionContainer()
        {
        }

        public void AddFwTxFifoConfigRegionData(YoyoRegionHeader regionHeader, IFwTxFifoConfigRegion txFifoConfigRegion)
        {
            // A null region or a null parameter list is dropped here, so the getters never have to
            // check for null.
            if (txFifoConfigRegion?.TxFifoConfigParams != null)
            {
                m_TxFifoConfigs.Add(Tuple.Create(regionHeader, txFifoConfigRegion));
            }
        }

        public void AddFwRxFifoConfigRegionData(YoyoRegionHeader regionHeader, IFwRxFifoConfigRegion rxFifoConfigRegion)
        {
            // As on the Tx side, a null region or a null parameter list is dropped.
            if (rxFifoConfigRegion?.TxFifoConfigParams != null)
            {
                m_RxFifoConfigs.Add(Tuple.Create(regionHeader, rxFifoConfigRegion));
            }
        }

        public void AddFifoMemoryData(IFwMemoryRegionData memoryRegionData)
        {
            if (memoryRegionData?.MemoryData != null)
            {
                // Entries with null Data are left out, because ReadMemory calls Data.ToArray on
                // every entry.
                m_Memory.AddRange(memoryRegionData.MemoryData.Where(entry => entry?.Data != null));
            }
        }

        public void SetSharedMemAddress(int address, int size)
        {
            // The cast keeps the bit pattern, so an int of -1 becomes 0xFFFFFFFF. A size of 0
            // turns off the offset translation in ReadMemory.
            m_SharedMemAddress = (uint)address;
            m_SharedMemSize = (uint)size;
        }

        public IEnumerable<YoyoDumpData<IFwRegionData>> GetTxFifoRegionData()
        {
            var entries = new List<FiFoDataEntry>();
            // Tx FIFOs are numbered by their position across all configurations, and skipped FIFOs
            // still take a number. If the second of three FIFOs has no memory, the result holds
            // indices 0 and 2.
            var fifoIndex = 0u;
            foreach (var config in m_TxFifoConfigs)
            {
                foreach (var param in config.Item2.TxFifoConfigParams)
                {
                    var entry = CreateFifoDataEntry(fifoIndex++, param, true);
                    if (entry != null)
                    {
                        entries.Add(entry);
                    }
                }
            }

            // The first Tx configuration's header supplies RegionId and Version, even when all the
            // entries come from later configurations.
            return CreateRegion<FwTxFiFoRegionData>(entries, m_TxFifoConfigs.Select(c => c.Item1).FirstOrDefault(),
                FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeDeviceTxFifo, "txf_$");
        }

        public IEnumerable<YoyoDumpData<IFwRegionData>> GetRxFifoRegionData()
        {
            // Rx FIFOs keep the index from their parameters instead of a running count.
            var entries = m_RxFifoConfigs
                .SelectMany(config => config.Item2.TxFifoConfigParams)
                .Select(param => CreateFifoDataEntry(param.FifoIndex, param, false))
                .Where(entry => entry != null)
                .ToList();

            return CreateRegion<FwRxFiFoRegionData>(entries, m_RxFifoConfigs.Select(c => c.Item1).FirstOrDefault(),
                FwYoyoDbgRegionTypes.FwTlvDebugRegionTypeDeviceRxFifo, "rxf");
        }

        public void Dispose()
        {
            // Only the collected lists are cleared; the shared memory address and size stay set.
            // The instance keeps working if more data is added afterwards.
            m_TxFifoConfigs.Clear();
            m_RxFifoConfigs.Clear();
            m_Memory.Clear();
        }

        private static IEnumerable<YoyoDumpData<IFwRegionData>> CreateRegion<TFifoRegion>(List<FiFoDataEntry> entries,
            YoyoRegionHeader configHeader, FwYoyoDbgRegionTypes regionType, string regionName)
            where TFifoRegion : FwFiFoRegionData, new()
        {
            // When no FIFO had memory, no region is returned at all, rather than a region with
            // zero ranges.
            if (!entries.Any())
            {
                return Enumerable.Empty<YoyoDumpData<IFwRegionData>>();
            }

            return new[]
            {
                new YoyoDumpData<IFwRegionData>
                {
                    // NumberOfRanges counts the FIFOs that were kept, not the configured ones.
                    RegionHeader = new YoyoRegionHeader
                    {
                        RegionType = (int)regionType,
                        RegionId = configHeader?.RegionId ?? 0,
                        NumberOfRanges = entries.Count,
                        HeaderDescriptor = new YoyoRegionHeaderDescriptor
                        {
                            Version = configHeader?.HeaderDescriptor?.Version ?? 0,
                            RegionName = regionName
                        }
                    },
                    Data = new TFifoRegion { FiFoDataEntries = entries }
                }
            };
        }

        /// <summary>
        /// Tx entries list WrPtr, HBusWrPtr, RdPtr and FencePtr, and Rx entries leave out
        /// HBusWrPtr. The names are keys of FifoDefs.FifoRegisterNamesMap.
        /// </summary>
        private FiFoDataEntry CreateFifoDataEntry(uint fifoIndex, FifoConfigParams param, bool withHostBusPointer)
        {
            var fifoData = ReadMemory(param.FifoParams.BaseAddress, param.FifoParams.Size);
            if (fifoData == null)
            {
                return null;
            }

            var pointers = param.FifoRegisterDataEntry;
            var registers = new List<FifoRegisterDataEntry>
            {
                new FifoRegisterDataEntry { FifoName = nameof(FifoPointers.WrPtr), Value = pointers.WrPtr }
            };
            if (withHostBusPointer)
            {
                registers.Add(new FifoRegisterDataEntry { FifoName = nameof(FifoPointers.HBusWrPtr), Value = pointers.HBusWrPtr });
            }
            registers.Add(new FifoRegisterDataEntry { FifoName = nameof(FifoPointers.RdPtr), Value = pointers.RdPtr });
            registers.Add(new FifoRegisterDataEntry { FifoName = nameof(FifoPointers.FencePtr), Value = pointers.FencePtr });

            return new FiFoDataEntry { FifoIndex = fifoIndex, Registers = registers, FifoData = fifoData };
        }

        /// <summary>
        /// The bytes [address, address + size) from the one memory range that holds all of them,
        /// or null. An address below the shared memory size is taken as an offset in it.
        /// </summary>
        private byte[] ReadMemory(uint address, uint size)
        {
            // A FIFO of size zero yields null, so it is left out of the result.
            if (size == 0)
            {
                return null;
            }

            // Worked example: with a base of 0x1000 and a size of 0x800, address 0x10 becomes
            // 0x1010, while 0x900 is used unchanged.
            if (m_SharedMemSize != 0 && address < m_SharedMemSize)
            {
                address += m_SharedMemAddress;
            }

            foreach (var memory in m_Memory)
            {
                // Each range is checked on its own, so a FIFO that spans two adjacent ranges is
                // never put together and is left out.
                var words = memory.Data.ToArray();
                // The sum is computed in ulong, so address + length cannot wrap near 0xFFFFFFFF.
                var end = (ulong)memory.Address + (ulong)words.Length * sizeof(uint);
                if (address >= memory.Address && address + (ulong)size <= end)
                {
                    // Worked example: for memory at 0x1000, a FIFO at 0x1008 with size 4 skips 8
                    // bytes and takes 4. The words are turned back into bytes in the machine's
                    // byte order.
                    return words.SelectMany(BitConverter.GetBytes).Skip((int)(address - memory.Address)).Take((int)size).ToArray();
                }
            }

            return null;
        }
    }
}
