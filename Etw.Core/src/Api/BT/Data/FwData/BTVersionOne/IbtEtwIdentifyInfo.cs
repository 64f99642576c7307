/*
 * Decodes several small firmware-dump events from raw bytes. Two of them read zero-terminated
 * strings and then a length-prefixed byte block, using the shared GenericInfo cursor. Two others
 * read a single integer at byte 0, and the configuration event also regroups its block into 32-bit
 * values.
 */
using System.Collections.Generic;
using System.Linq;
using Etw.Core.Api.BT.Data.FwData.General;
using Etw.Core.Api.BT.Data.FwData.General.Attributes;

namespace Etw.Core.Api.BT.Data.FwData.BTVersionOne
{
    [EventType(52021, 1)]
    public class IbtEtwDumpFwReadVersionInfo : GenericInfo
    {
        /// <summary>
        /// Base parsing leaves the cursor at 12, so the version string starts there; the increment
        /// steps over its zero terminator before the 4-byte length.
        /// </summary>
        public IbtEtwDumpFwReadVersionInfo(byte[] arr) : base(arr)
        {
            this.FwReadVersion = this.GetString(arr);
            this.LastIndex++;

            this.bufferSize = System.BitConverter.ToInt32(arr, this.LastIndex);
            this.LastIndex += 4;
            this.buffer = new byte[this.bufferSize];

            // Copies exactly bufferSize bytes after the length, so the array must hold them all; a
            // negative length throws when the byte array is created.
            for (var i = 0; i < this.bufferSize; i++)
            {
                this.buffer[i] = arr[this.LastIndex];
                this.LastIndex++;
            }
        }

        public string FwReadVersion { get; }

        public int bufferSize { get; set; }

        public byte[] buffer { get; set; }
    }

    [EventType(7778, 1)]
    public class IbtEtwDumpPciDbgBuffWrapArnd : GenericInfo
    {
        public IbtEtwDumpPciDbgBuffWrapArnd(byte[] arr) : base(Enumerable.Empty<byte>().ToArray())
        {
            this.wrapCnt = System.BitConverter.ToInt32(arr, 0);
        }

        public int wrapCnt { get; }
    }

    [EventType(7779, 1)]
    public class IbtEtwDumpPciDbgBuffWrPtrOffset : GenericInfo
    {
        public IbtEtwDumpPciDbgBuffWrPtrOffset(byte[] arr) : base(Enumerable.Empty<byte>().ToArray())
        {
            this.wrPtr = System.BitConverter.ToInt32(arr, 0);
        }

        public int wrPtr { get; }
    }

    [EventType(7777, 1)]
    public class IbtEtwBTDumpVersionOneConfigurationInfo : GenericInfo
    {
        /// <summary>
        /// The base gets an empty array, so the cursor starts at 0: Transport is read from byte 0,
        /// SKU right after its terminator, and then the length and block.
        /// </summary>
        public IbtEtwBTDumpVersionOneConfigurationInfo(byte[] arr) : base(Enumerable.Empty<byte>().ToArray())
        {
            this.Transport = this.GetString(arr);
            this.LastIndex++;
            this.SKU = this.GetString(arr);
            this.LastIndex++;

            this.bufferSize = System.BitConverter.ToInt32(arr, this.LastIndex);
            this.LastIndex += 4;
            this.buffer = new byte[this.bufferSize];
            // One slot per full 4-byte group; bytes beyond a multiple of four get no slot.
            this.dRambuffer = new uint[this.bufferSize / 4];

            for (var i = 0; i < this.bufferSize; i++)
            {
                this.buffer[i] = arr[this.LastIndex];
                this.LastIndex++;
            }

            this.ConvertDWordAndReverse();
        }

        ////BitConverter output is LittleEndian (reset)
        /// <summary>
        /// Apply bit convertor and reset all 
        /// Ex: System.BitConverter.ToString(new byte[] { 1, 2, 3, 4 }, 0)
        /// </summary>
        private void ConvertDWordAndReverse()
        {
            var dataLen = this.buffer.Length;
            var lNibbleBuffer = new List<byte>();
            var readBufferIndex = 0;

            // Each group's bytes are taken from last to first, split high nibble then low, and
            // rebuilt into a uint, so bytes 01 02 03 04 give 0x04030201. A trailing group shorter
            // than four bytes makes the indexing throw, and the catch skips it.
            for (var splitCnt = 0; splitCnt < dataLen; splitCnt += 4)
            {
                try
                {
                    for (var bufferIndex = 3; bufferIndex >= 0; bufferIndex--)
                    {
                        lNibbleBuffer.Add((byte)((this.buffer[splitCnt + bufferIndex] >> 4) & 0x0F));
                        lNibbleBuffer.Add((byte)(this.buffer[splitCnt + bufferIndex] & 0x0F));
                    }

                    this.dRambuffer[readBufferIndex++] = this.convertNibBufferToUINT(lNibbleBuffer);
                    lNibbleBuffer.Clear();

                }
                catch (System.IndexOutOfRangeException)
                {
                    continue;
                }
                catch (System.ArgumentOutOfRangeException)
                {
                    continue;
                }
            }
        }

        private uint convertNibBufferToUINT(List<byte> buffer)
        {
            var tempUint = 0U;

            for (var nibIndex = 0; nibIndex < 8; nibIndex++)
            {
                tempUint = (tempUint << 4) + buffer[nibIndex];
            }

            return tempUint;
        }

        public string Transport { get; }

        public string SKU { get; }

        public int bufferSize { get; set; }

        public byte[] buffer { get; set; }

        public uint[] dRambuffer { get; }
    }
}
