/*
 * Joins each value as "0x" plus eight uppercase hex digits, each followed by a space, so [16]
 * gives "0x00000010 ".
 */
using System.Collections.Generic;
using System.Text;
using Types.Extensions.Integer;

namespace Types.Extensions.List
{
    public static class UintListExtensions
    {
        public static string ToHexString(this List<uint> inDwordArr)
        {
            var strBuilder = new StringBuilder();
            foreach (var dword in inDwordArr)
            {
                strBuilder.Append(dword.ToHexString() + " ");
            }

            return strBuilder.ToString();
        }
    }
}
