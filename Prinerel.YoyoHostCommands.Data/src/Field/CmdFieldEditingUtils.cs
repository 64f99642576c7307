/*
 * Converts between numbers and little-endian hex strings and cuts a hex string into per-field
 * slices, four bits per hex character, consumed front to back in field order.
 */
using System;
using System.Collections.Generic;

namespace Prinerel.YoyoHostCommands.Data.Field
{
    public class CmdFieldEditingUtils
    {
        /// <summary>
        /// Emits the low byte first, two uppercase hex digits per byte, always eight characters:
        /// 0x12345678 gives "78563412".
        /// </summary>
        public static string UIntToLittleEndianString(uint val)
        {
            string hexVal = string.Empty;
            for (int i = 0; i < 4; i++)
            {
                hexVal += $"{(val & 0xFF):X2}";
                val = val >> 8;
            }

            return hexVal;
        }

        public static uint ParseLittleEndianUInt(string str)
        {
            uint val = 0;
            int shift = 0;
            // Two characters per byte at rising shifts, with a last one or two characters at the
            // next shift: "abc" gives 0xCAB.
            while (str.Length > 2)
            {
                var pre = str.Substring(0, 2);
                str = str.Substring(2);
                var parsed = Convert.ToUInt32(pre, 16) << shift;
                val |= parsed;
                shift += 8;
            }
            if (str.Length > 0)
            {
                var rest = Convert.ToUInt32(str.Substring(0), 16) << shift;
                val |= rest;
            }

            return val;
        }

        /// <summary>
        /// Sets the lowest size bits: 3 gives 7, 0 gives 0.
        /// </summary>
        public static uint GetMaskFromSize(uint size)
        {
            int count = (int)size;
            uint mask = 0;
            while (count > 0)
                mask |= (uint)(1 << (--count));
            return mask;
        }

        public static IEnumerable<string> GetEditValues(IEnumerable<CmdField> fields, string fullValue)
        {
            var outValues = new List<string>();
            foreach (var field in fields)
            {
                outValues.Add(GetSizeValueFromString(field.GetSize(), ref fullValue));
            }
            return outValues;
        }

        public static string GetSizeValueFromString(uint size, ref string valString)
        {
            if (string.IsNullOrEmpty(valString))
            {
                return valString;
            }

            // Integer division: 16 bits take four characters, 6 bits take one; a shorter string
            // makes Substring throw.
            int charSize = (int) size / 4;
            var value = valString.Substring(0, charSize);
            valString = valString.Substring(charSize);

            return value;
        }
    }
}
