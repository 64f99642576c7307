/*
 * Provides the same helpers for uint, but here MaskedInt masks before it shifts and ToHexString
 * gives eight uppercase digits.
 */
using System;
using System.Linq;

namespace Types.Extensions.Integer
{
    public static class UintExtensions
    {
        public static string ToBinString(this uint number) => (Convert.ToString(number, 2) ?? "").PadLeft(32).Replace(" ", "0");

        /// <summary>
        /// The string is reversed before the mapping, so element 0 is the least significant bit: 5
        /// gives true, false, true and then 29 false values.
        /// </summary>
        public static bool[] ToBooleanArray(this uint i) => Convert.ToString(i, 2).PadLeft(32).Replace(' ', '0').Reverse().ToArray().AsEnumerable().Select(s => s.Equals('1')).ToArray();

        public static uint MaskedInt(this uint number, int position, uint mask)
        {
            if (position < 0 || position >= 32)
            {
                return number;
            }

            // Example: number 0x3F, mask 0x0F and position 4 give 0xF0.
            return (number & mask) << position;
        }

        public static uint AlignToHighDword(this uint length)
        {
            if (length % 4 != 0)
            {
                length += 4 - (length) % 4;
            }
            return length;
        }

        public static uint AlignToLowDword(this uint length)
        {
            if (length % 4 != 0)
            {
                // Rounds down, so 7 becomes 4.
                length -= length % 4;
            }
            return length;
        }

        public static string ToHexString(this uint dword) => $"0x{dword:X8}";
    }
}
