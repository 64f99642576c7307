/*
 * Packs a command's fields one after another into a byte buffer and returns it as a flat hex
 * string. The overall size and each field size are given in bits and converted to whole bytes by
 * dividing by 8.
 */
using System;
using System.Text;
using Newtonsoft.Json.Linq;
using Types.Extensions.String;
using Types.Extensions.Arrays;
using Types.Extensions.Integer;
using Prinerel.HostCommandService.Net.Data;

namespace Prinerel.HostCommandService.Net.StreamBuilder
{
    internal class HostCommandStreamBuilder : IHostCommandStreamBuilder
    {
        private HostCommandStreamBuilder() { }
        
        public static IHostCommandStreamBuilder CreateNew() => new HostCommandStreamBuilder();

        public string GetStringFromCommandValues(CommandValues commandValues)
        {
            byte[] bytes = GetBytesFromCommandValues(commandValues);

            return bytes.ToHexStringFlat();
        }

        public byte[] GetBytesFromCommandValues(CommandValues commandValues)
        {
            // Integer division drops leftover bits, so a size of 20 gives a 2-byte buffer.
            uint byteSize = commandValues.size / 8;
            byte[] byteData = new byte[byteSize];
            uint byteIndex = 0;
            foreach (CommandValuesField field in commandValues.fields)
            {
                // A field whose value or size is missing is skipped without advancing byteIndex,
                // so the fields after it move forward; ToObject throws on a value that is not a
                // valid uint.
                uint? val = field?.value?.ToObject<uint>();
                uint? fieldSize = field?.size?.ToObject<uint>() / 8;

                if (!(val.HasValue && fieldSize.HasValue))
                {
                    continue;
                }
                
                // BitConverter yields 4 bytes in machine byte order, and only the first fieldSize
                // bytes are copied. On a little-endian host, value 0x1234 with size 16 writes 0x34
                // then 0x12. A field wider than 4 bytes, or fields that run past the buffer, throw
                // IndexOutOfRangeException.
                byte[] valueBytes = BitConverter.GetBytes(val.Value);
                for (uint i = 0; i < fieldSize; i++)
                {
                    byteData[byteIndex + i] = valueBytes[i];
                }
                byteIndex += fieldSize.Value;
            }

            return byteData;
        }
    }
}
