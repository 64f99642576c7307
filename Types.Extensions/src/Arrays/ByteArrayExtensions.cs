using System;
using System.Linq;
using System.Text;

namespace Types.Extensions.Arrays
{
    public static class ByteArrayExtensions
    {
        /// <summary>
        /// Upper-case two-character hex text of every byte value, indexed by the value ("00".."FF").
        /// </summary>
        public static readonly string[] HexStringTable =
            Enumerable.Range(0, 256).Select(value => value.ToString("X2")).ToArray();

        /// <summary>
        /// The bytes as one run of hex text in array order, with no separators.
        /// </summary>
        public static string ToHexStringFlat(this byte[] bytes)
        {
            var stringBuilder = new StringBuilder(bytes.Length * 2);

            foreach (var value in bytes)
            {
                stringBuilder.Append(HexStringTable[value]);
            }

            return stringBuilder.ToString();
        }
    }
}
