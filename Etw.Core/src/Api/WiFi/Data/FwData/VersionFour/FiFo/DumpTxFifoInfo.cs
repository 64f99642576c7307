/*
 * Decodes a Tx FIFO dump. Seven 32-bit header values are read from LastIndex, the last one being
 * the declared buffer size, and the bytes after them become BufferBytes. When fewer bytes remain
 * than declared, BufferSize falls back to a per-FIFO default taken from TxFifoArrSize.
 */
using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
using System;
using System.Linq;
using Logger.Core;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionFour.FiFo
{
    [EventType(8, 4)]
    public class DumpTxFifoInfo : GenericInfo
    {
        /// <summary>
        /// Fallback sizes indexed by FiFoNumber, valid for 0 through 7. Any other number throws
        /// IndexOutOfRangeException when the fallback is needed.
        /// </summary>
        private static readonly int[] TxFifoArrSize = { 8 * 1024, 12 * 1024, 12 * 1024, 8 * 1024, 8 * 1024, 2560, 1536, 512 };

        internal DumpTxFifoInfo(byte[] arr) : base(arr)
        {
            FiFoNumber = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += 4;
            WritePtr = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += 4;
            ReadPtr = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += 4;
            FencePtr = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += 4;
            FenceMode = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += 4;
            AvailableForRead = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += 4;
            BufferSize = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += 4;
            var bufferBytes = ArrBytes.Skip(LastIndex);
            // For example, FiFoNumber 1 declaring 20000 with 5000 bytes left gives a BufferSize of
            // 12288. Take then yields the 5000 bytes that are available and never pads.
            if (bufferBytes.Count() < BufferSize)
                BufferSize = TxFifoArrSize[FiFoNumber];
            BufferBytes = bufferBytes.Take(BufferSize).ToArray();
        }

        internal int FiFoNumber { get; }
        public int WritePtr { get; }
        public int ReadPtr { get; }
        public int FencePtr { get; }
        internal int FenceMode { get; }
        internal int AvailableForRead { get; }
        internal int BufferSize { get; }
        public byte[] BufferBytes { get; }

    }
}
