/*
 * Writes a host command as one line of hex text through a file writer. The payload is serialized,
 * byte-swapped per 32-bit word, and appended after the command id, flags and length fields. The
 * writer is flushed straight away.
 */
using System;
using System.Linq;
using System.Text;
using WiFi.Core.Api.File;
using WiFi.Core.Api.Oids.Sender.Imp;
using WiFi.Core.Api.Serialization;
using Types.Extensions;
using Types.Extensions.Arrays;

namespace WiFi.Core.Api.Command.Sender.Linux
{
    public class SendLinuxCommand<T> : ISendCommand<T>
    {
        const uint SvFlagsResponseRequired = 0x00000002;
        readonly IPropertySerializer<T> m_PropertySerializer;
        readonly IFileWriter m_FileWriter;

        public SendLinuxCommand(IPropertySerializer<T> propertySerializer, IFileWriter streamWriter)
        {
            m_PropertySerializer = propertySerializer;
            m_FileWriter = streamWriter;
        }
        public int SendHostCommand(uint commandId, T commandData, bool responseRequired)
        {
            uint flags = 0x00000000;
            byte[] payloadBytes = m_PropertySerializer.SerializeObjectToByteArray(commandData);

            if (payloadBytes == null) throw new NullReferenceException("payloadBytes");

            int payloadLength=payloadBytes.Length;

            // Assumes the payload length is a multiple of four, since each group of four bytes
            // becomes one swapped word.
            UInt32[] swappedWords = new UInt32[payloadLength / 4];
            int j = 0;

            

            for (int i = 0; i < payloadLength; i += 4)
            {
                  swappedWords[j] = SwapBytes(BitConverter.ToUInt32(payloadBytes,i));
                j++;
            }

            // On a little-endian host each four-byte group ends up reversed: {01,02,03,04} reads
            // as 0x04030201, swaps to 0x01020304 and is written back as {04,03,02,01}.
            byte[] swappedBytes = swappedWords.SelectMany(BitConverter.GetBytes).ToArray();

            if (responseRequired)
            {
                flags |= SvFlagsResponseRequired;
            }

            // The header is 8 hex digits of id, 8 of flags and 4 of the unswapped payload length,
            // followed by the swapped payload as rendered by ToHexStringFlat. For example, id 0x1A
            // with a response requested and 8 bytes gives "0000001A000000020008".
            var cmdToWrite = new StringBuilder();
            cmdToWrite.Append($"{commandId:X8}");
            cmdToWrite.Append($"{flags:X8}");
            cmdToWrite.Append($"{payloadLength:X4}");
            cmdToWrite.Append(swappedBytes.ToHexStringFlat());

            m_FileWriter.Write(cmdToWrite.ToString());
            m_FileWriter.Flush();
            // Returns 1 whenever the write completes, so failures reach the caller only as
            // exceptions.
            return 1;
        }

        /// <summary>
        /// Reverses the byte order of a 32-bit value: 0x11223344 becomes 0x33441122 after the half
        /// swap, then 0x44332211.
        /// </summary>
        public static uint SwapBytes(uint x)
        {
            // swap adjacent 16-bit blocks
            x = (x >> 16) | (x << 16);
            // swap adjacent 8-bit blocks
            return ((x & 0xFF00FF00) >> 8) | ((x & 0x00FF00FF) << 8);
        }
    }
}
