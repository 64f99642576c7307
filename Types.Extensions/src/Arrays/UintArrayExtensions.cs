/*
 * Converts a UInt32 array into space-separated hex text or a flat byte array of four bytes per
 * value.
 */
using Types.Extensions.Integer;
using System;
using System.Collections.Generic;
using System.Text;

namespace Types.Extensions.Arrays
{
    public static class UintArrayExtensions
    {
        public static string ToHexString(this UInt32[] inDwordArr)
        {
            var stringBuilder = new StringBuilder();

            foreach (var dword in inDwordArr)
            {
                // Each value gets a trailing space, including the last.
                stringBuilder.Append(UintExtensions.ToHexString(dword) + " ");
            }

            return stringBuilder.ToString();
        }

        public static Byte[] ToByteArray(this UInt32[] inDwordArr)
        {
            var res = new Byte[inDwordArr.Length * 4];

            for (int i = 0; i < inDwordArr.Length; i++)
            {
                // Bytes follow BitConverter's machine byte order; element 1 lands at offsets 4 to
                // 7.
                BitConverter.GetBytes(inDwordArr[i]).CopyTo(res, i * 4);
            }

            return res;
        }
    }
}
