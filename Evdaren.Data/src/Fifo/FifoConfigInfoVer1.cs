using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evdaren.Data.Defs;
using Evdaren.Data.Map;

namespace Evdaren.Data.Fifo
{
    /// <summary>
    /// Version 1 of the Tx FIFO configuration payload, as the dump writer lays it out: first a
    /// base address and size (4 bytes each) per FIFO, then the four pointers (write, host-bus
    /// write, read, fence; 4 bytes each) per FIFO, in the same FIFO order.
    /// </summary>
    public class TxFifoConfigInfoVer1
    {
        private const int ParamsSize = 2 * sizeof(uint);
        private const int PointersSize = 4 * sizeof(uint);

        public TxFifoConfigInfoVer1(byte[] data)
        {
            var count = data.Length / (ParamsSize + PointersSize);
            var pointersStart = count * ParamsSize;
            var fifos = new List<FifoConfigParams>();
            for (var i = 0; i < count; i++)
            {
                var p = pointersStart + i * PointersSize;
                fifos.Add(new FifoConfigParams
                {
                    FifoIndex = (uint)i,
                    FifoParams = new FifoParams
                    {
                        BaseAddress = BitConverter.ToUInt32(data, i * ParamsSize),
                        Size = BitConverter.ToUInt32(data, i * ParamsSize + 4)
                    },
                    FifoRegisterDataEntry = new FifoPointers
                    {
                        WrPtr = BitConverter.ToUInt32(data, p),
                        HBusWrPtr = BitConverter.ToUInt32(data, p + 4),
                        RdPtr = BitConverter.ToUInt32(data, p + 8),
                        FencePtr = BitConverter.ToUInt32(data, p + 12)
                    }
                });
            }

            FifoConfigInfo = fifos;
        }

        public IEnumerable<FifoConfigParams> FifoConfigInfo { get; }
    }

    /// <summary>
    /// Version 1 of the Rx FIFO configuration: the register values of the "rxf_config" region, five
    /// per FIFO (base address, size, write, read and fence pointer). The first two FIFOs are the
    /// LMAC ones (index 0 and 1), the rest UMAC ones (index 1, 2, ... with UmacRxFiFoBit).
    /// </summary>
    public class RxFifoConfigInfoVer1
    {
        private const int ValuesPerFifo = 5;
        private const int LmacFifosCount = 2;

        public RxFifoConfigInfoVer1(IEnumerable<MapDataEntry> mapData)
        {
            var values = mapData.Select(entry => entry.Value).ToList();
            if (values.Count == 0 || values.Count % ValuesPerFifo != 0)
            {
                throw new InvalidDataException($"Rx fifo configuration has {values.Count} values, not a multiple of {ValuesPerFifo}");
            }

            FifoConfigInfo = Enumerable.Range(0, values.Count / ValuesPerFifo).Select(i => new FifoConfigParams
            {
                FifoIndex = i < LmacFifosCount ? (uint)i : FifoDefs.UmacRxFiFoBit | (uint)(i - LmacFifosCount + 1),
                FifoParams = new FifoParams { BaseAddress = values[i * ValuesPerFifo], Size = values[i * ValuesPerFifo + 1] },
                FifoRegisterDataEntry = new FifoPointers
                {
                    WrPtr = values[i * ValuesPerFifo + 2],
                    RdPtr = values[i * ValuesPerFifo + 3],
                    FencePtr = values[i * ValuesPerFifo + 4]
                }
            }).ToList();
        }

        public IEnumerable<FifoConfigParams> FifoConfigInfo { get; }
    }
}
