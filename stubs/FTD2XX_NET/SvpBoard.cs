// Stand-in for the SVP FPGA board behind the FTDI chip (part of the FTD2XX_NET stand-in).
// Command packet: 3 header bytes (0xAB, 0xBA auto-increment or 0xBB fixed address, 0x00 read or
// 0x01 write), the address and the byte count (both 32-bit little-endian), then a write's data.
// Memory is byte-addressed. The DBGI capture: writing 0x81 to the control register 0x1670 stops
// it and empties the FIFO; writing 0x80 starts it, and the capture is the content of the file
// named by SVP_DBGI_CAPTURE_FILE (zero-padded to whole 32-bit words). While the FIFO holds data,
// bit 0 of 0x200 is set and 0x202..0x204 hold its word count; once 0x201 bit 0 enables FIFO
// access, reads at 0x02600000 take the next bytes out of the FIFO.
using System;
using System.Collections.Generic;
using System.IO;

namespace FTD2XX_NET
{
    internal static class SvpBoard
    {
        internal const string Description = "SVP FTDI A";
        private const string CaptureFileVariable = "SVP_DBGI_CAPTURE_FILE";

        private const uint ControlRegister = 0x1670;
        private const uint FifoStatusRegister = 0x200;
        private const uint FifoControlRegister = 0x201;
        private const uint FifoCountRegister = 0x202;
        private const uint FifoAddress = 0x02600000;
        private const int HeaderSize = 11;

        private static readonly object SyncObj = new object();
        private static readonly Dictionary<uint, byte> Memory = new Dictionary<uint, byte>();
        private static readonly Queue<byte> Fifo = new Queue<byte>();

        internal static bool IsAttached => !string.IsNullOrEmpty(Environment.GetEnvironmentVariable(CaptureFileVariable));

        /// <summary>
        /// Runs one command packet; returns the read reply (empty for a write), or null for a
        /// malformed packet.
        /// </summary>
        internal static byte[] Execute(byte[] packet, int length)
        {
            if (length < HeaderSize || packet[0] != 0xAB || (packet[1] != 0xBA && packet[1] != 0xBB) || packet[2] > 1)
            {
                return null;
            }

            var increment = packet[1] == 0xBA;
            var isWrite = packet[2] == 1;
            var address = BitConverter.ToUInt32(packet, 3);
            var size = BitConverter.ToUInt32(packet, 7);

            lock (SyncObj)
            {
                if (!isWrite)
                {
                    var reply = new byte[size];
                    for (uint i = 0; i < size; i++)
                    {
                        reply[i] = ReadByte(address == FifoAddress, increment ? address + i : address);
                    }

                    return reply;
                }

                if (length - HeaderSize < size)
                {
                    return null;
                }

                for (uint i = 0; i < size; i++)
                {
                    WriteByte(increment ? address + i : address, packet[HeaderSize + i]);
                }

                return Array.Empty<byte>();
            }
        }

        private static byte ReadByte(bool fromFifo, uint address)
        {
            if (fromFifo && (Get(FifoControlRegister) & 0x01) != 0)
            {
                var value = Fifo.Count > 0 ? Fifo.Dequeue() : (byte)0;
                UpdateFifoRegisters();
                return value;
            }

            return Get(address);
        }

        private static void WriteByte(uint address, byte value)
        {
            Memory[address] = value;
            if (address != ControlRegister)
            {
                return;
            }

            if ((value & 0x01) != 0)
            {
                Fifo.Clear();
            }
            else if ((value & 0x80) != 0)
            {
                Capture();
            }

            UpdateFifoRegisters();
        }

        private static void Capture()
        {
            Fifo.Clear();
            var path = Environment.GetEnvironmentVariable(CaptureFileVariable);
            if (!File.Exists(path))
            {
                return;
            }

            var content = File.ReadAllBytes(path);
            Array.Resize(ref content, (content.Length + 3) / 4 * 4);
            foreach (var value in content)
            {
                Fifo.Enqueue(value);
            }
        }

        private static void UpdateFifoRegisters()
        {
            var words = (uint)Fifo.Count / 4;
            Memory[FifoStatusRegister] = (byte)(Fifo.Count > 0 ? 0x01 : 0x00);
            Memory[FifoCountRegister] = (byte)words;
            Memory[FifoCountRegister + 1] = (byte)(words >> 8);
            Memory[FifoCountRegister + 2] = (byte)(words >> 16);
        }

        private static byte Get(uint address) => Memory.TryGetValue(address, out var value) ? value : (byte)0;
    }
}
