/*
 * Decodes an Rx FIFO dump. Seven 32-bit header values are read in sequence from LastIndex, then
 * SetFiFoEntry reads the FIFO contents that follow as 32-bit words. SetFiFoEntry depends on
 * NumberOfEntries already being set, so its call must stay last in the constructor. The virtual
 * BufferSize decides how many bytes each entry spans.
 */
using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using Logger.Core;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionFour.FiFo
{
    [EventType(9, 4)]
    public class DumpRxFifoInfo : GenericInfo
    {
        internal DumpRxFifoInfo(byte[] arr): base(arr)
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
            NumberOfEntries = BitConverter.ToInt32(arr, LastIndex);
            LastIndex += 4;
            SetFiFoEntry();
        }

        private void SetFiFoEntry()
        {
            var fifoEntries = new List<int>();
            // The total entry size is NumberOfEntries times BufferSize, read 4 bytes at a time.
            // For example, 3 entries of 4 bytes give 12 bytes, so i takes 0, 4 and 8 and three
            // words are read. A count of zero or less reads nothing.
            int arraySize = NumberOfEntries * BufferSize;
            for (int i = 0; i < arraySize; i += 4)
            {
                try
                {
                    fifoEntries.Add(BitConverter.ToInt32(ArrBytes, LastIndex));
                    LastIndex += 4;
                }
                catch (ArgumentOutOfRangeException)
                {
                    break;
                }
            }
            fifoEntries.TrimExcess();
            FifoEntry = fifoEntries.ToArray();
        }

        internal int FiFoNumber { get; }
        public int WritePtr { get; }
        public int ReadPtr { get; }
        public int FencePtr { get; }
        internal int FenceMode { get; }
        internal int AvailableForRead { get; }
        internal int NumberOfEntries { get; }
        public int[] FifoEntry { get; private set; }
        protected virtual int BufferSize => 4;
    }
}
