/*
 * Joins each byte as "0xNN" followed by a space, so the text keeps a trailing space: [1, 255]
 * gives "0x01 0xFF " and an empty list gives "".
 */
using System.Collections.Generic;
using System.Text;
using Types.Extensions.ByteExtensions;

namespace Types.Extensions.List
{
    public static class ByteListExtensions
    {
        public static string ToHexString(this List<byte> inByteArr)
        {
            var strBuilder = new StringBuilder();
            foreach (var singleByte in inByteArr)
            {
                strBuilder.Append(singleByte.ToHexString() + " ");
            }

            return strBuilder.ToString();
        }
    }
}
