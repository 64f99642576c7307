/*
 * Converts between BitArray contents and unsigned integers and renders the bits as binary, hex or
 * decimal text. Bit index 0 is the least significant bit throughout. The To* methods give
 * ConvertTo a lambda that shifts each set bit into place and a lambda that ORs the results
 * together. The From* methods give ConvertFrom a test for each bit. Conversions read or write at
 * most as many bits as the integer type holds, and ConvertFrom clears the array first, so bits
 * past that width end up false.
 */
using System;
using System.Collections;
using System.Text;

namespace Types.Extensions.Arrays
{
    public static class BitArrayExtensions
    {
        public static ulong ToUlong(this BitArray array)
        {
            var size = array.Length <= 64 ? array.Length : 64;
            return array.ConvertTo(size,
                (ind, state) => (ulong)(array[ind] ? 1 : 0) << ind,
                (v1, v2) => v1 | v2);
        }

        public static uint ToUint(this BitArray array)
        {
            var size = array.Length <= 32 ? array.Length : 32;
            return array.ConvertTo(size,
                (ind, state) => (uint)(array[ind] ? 1 : 0) << ind,
                (v1, v2) => v1 | v2);
        }

        public static ushort ToUshort(this BitArray array)
        {
            var size = array.Length <= 16 ? array.Length : 16;
            // The ushort shift promotes to int, so T is int here and the cast narrows the result
            // back to 16 bits.
            return (ushort)array.ConvertTo(size,
                (ind, state) => (ushort)(array[ind] ? 1 : 0) << ind,
                (v1, v2) => v1 | v2);
        }

        public static byte ToByte(this BitArray array)
        {
            var size = array.Length <= 8 ? array.Length : 8;
            return (byte)array.ConvertTo(size,
                (ind, state) => (byte)(array[ind] ? 1 : 0) << ind,
                (v1, v2) => v1 | v2);
        }

        /// <summary>
        /// Starts from new T(), which is zero for the numeric types used here, and folds bits 0
        /// through min(Length, tSize)-1 together with orOperator. The lambdas in this class ignore
        /// their second argument and read array[ind] themselves. Example: bits true, false, true
        /// give 1 | 4 = 5.
        /// </summary>
        public static T ConvertTo<T>(this BitArray array, int tSize, Func<int, int, T> shiftOperator, Func<T, T, T> orOperator) where T : new()
        {
            var posVal = new T();
            var end = array.Length <= tSize ? array.Length : tSize;
            for (var i = 0; i < end; i++)
            {
                posVal = orOperator.Invoke(array[i] ? shiftOperator.Invoke(i, 1) : shiftOperator.Invoke(i, 0), posVal);
            }
            return posVal;
        }

        public static void ConvertFrom<T>(this BitArray array, T target, Func<int, T, bool> andFunc)
        {
            array.SetAll(false);
            for (var i = 0; i < array.Count; i++)
            {
                array[i] |= andFunc.Invoke(i, target);
            }
        }

        public static void FromUint(this BitArray array, uint target)
        {
            array.ConvertFrom(target, (ind, v) => ind < 32 && (int)(v & (1 << ind)) == (int)(1 << ind));
        }

        public static void FromUshort(this BitArray array, ushort target)
        {
            array.ConvertFrom(target, (ind, v) => ind < 16 && (ushort)(v & (ushort)(1 << ind)) == (ushort)(1 << ind));
        }

        public static void FromByte(this BitArray array, byte target)
        {
            array.ConvertFrom(target, (ind, v) => ind < 8 && (byte)(v & (byte)(1 << ind)) == (byte)(1 << ind));
        }

        public static string ToBinaryString(this BitArray array)
        {
            var builder = new StringBuilder();
            // Writes index 0 first, so the least significant bit is leftmost: a 4-bit array
            // holding 1 yields "1000".
            for (var i = 0; i < array.Count; i++)
            {
                builder.Append(array[i] ? '1' : '0');
            }
            return builder.ToString();
        }

        public static string ToHexString(this BitArray array, int size)
        {
            if (size <= 0)
            {
                return string.Empty;
            }
            
            // size only picks the width of the text: 16 digits from ToUlong when above 32,
            // otherwise 8 digits from ToUint. It does not limit which bits are read.
            return size > 32 ? $"0x{array.ToUlong():X16}" : $"0x{array.ToUint():X8}";
        }
        public static string ToDecimalString(this BitArray array, int size) => size <= 0 ? string.Empty : (size > 32 ? $"{array.ToUlong()}" : $"{array.ToUint()}");

        public static void CopyFrom(this BitArray array, BitArray fromArray)
        {
            // Copies the shorter of the two lengths. If the source is empty, nothing is copied
            // and the target is left cleared.
            var count = Math.Min(array.Count, fromArray.Count);
            array.SetAll(false);
            for (var i = 0; i < count; i++)
            {
                array[i] = fromArray[i];
            }
        }

        public static void CopyFrom(this BitArray array, bool[] fromArray)
        {
            var count = Math.Min(array.Count, fromArray.Length);
            array.SetAll(false);
            for (var i = 0; i < count; i++)
            {
                array[i] = fromArray[i];
            }
        }
    }
}
