/*
 * Formats ints as hex, binary text or bool arrays, and shifts, masks and rounds them to 4-byte
 * boundaries.
 */
using System;
using System.Linq;

namespace Types.Extensions.Integer
{
    public static class IntExtensions
    {
        /// <summary>
        /// Convert.ToString gives lowercase two's complement digits, which are padded to 16: 255
        /// becomes "0x00000000000000ff" and -1 becomes "0x00000000ffffffff".
        /// </summary>
        public static string ToHexString(this int number) => "0x" + Convert.ToString(number, 16).PadLeft(16).Replace(" ", "0");

        public static string ToBinString(this int number) => (Convert.ToString(number, 2) ?? "").PadLeft(32).Replace(" ", "0");

        public static bool[] ToBooleanArray(this int i) => Convert.ToString(i, 2).PadLeft(32).Replace(' ', '0').Reverse().ToArray().AsEnumerable().Select(s => s.Equals('1')).ToArray();

        public static int MaskedInt(this int number, int position, uint mask)
        {
            if (position < 0 || position >= 32)
            {
                return number;
            }
            
            // Shifts before masking: number 3, position 4 and mask 0xF0 give 0x30.
            return (int)((number << position) & mask);
        }

        public static int AlignToHighDword (this int length)
        {
            if (length % 4 != 0)
            {
                // Rounds a non-negative length up to the next multiple of 4, so 5 becomes 8.
                length += 4 - (length) % 4;
            }
            return length;
        }

        public static int AlignToLowDword(this int length)
        {
            if (length % 4 != 0)
            {
                length -= length % 4;
            }
            return length;
        }
    }
}
