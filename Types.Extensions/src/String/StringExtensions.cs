/*
 * Parses and classifies numeric and hex strings, turns hex text into bytes, exposes the C-style
 * formatter, and rewrites rooted paths into long-path form. Hex parsing strips an optional "0x",
 * in either case, before calling Convert; ToInt and ToUint first use IsHexString to choose between
 * decimal and hex. The path methods normalize through TryValidateCompatibleFilePath and add a
 * long-path prefix once a path reaches a length threshold.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Types.Extensions.Arrays;
using Types.Extensions.String.DataFormatter;

namespace Types.Extensions.String
{
    public static class StringExtensions
    {
        private static readonly IDictionary<string, byte> HexStringToByteArrayTable;
        private static readonly IDataFormatter CStyleDataFormatter;
        private static readonly Regex HexRegEx = new Regex("^[a-fA-F0-9]+$");
        /// <summary>
        /// Unanchored at the start, so it finds the run of hex digits that ends the string.
        /// </summary>
        private static readonly Regex AnyHexRegEx = new Regex("[a-fA-F0-9]+$");
        private static readonly Regex NumericRegEx = new Regex(@"^[\-\+]{0,1}[0-9]+$");
        /// <summary>
        /// Allows whitespace after the leading minus, so "-1 2" matches.
        /// </summary>
        private static readonly Regex NegativeNumericRegEx = new Regex(@"^[\-]{1}[0-9\s]+$");

        internal static readonly int MaxDirectoryPathSize = 247;
        internal static readonly int MaxFilePathSize = 260;
        internal static readonly string LongPathPrefix = @"\\?\";
        internal static readonly string UncLongPathPrefix = @"\\?\UNC\";
        internal static readonly string UncPathPrefix = @"\\";

        static StringExtensions()
        {
            CStyleDataFormatter = new CStyleDataFormatter();
            // Maps each string in ByteArrayExtensions.HexStringTable to its value parsed as a hex
            // byte; FromHexString looks up its two-character pairs here.
            HexStringToByteArrayTable = ByteArrayExtensions.HexStringTable.AsEnumerable().ToDictionary(k => k,
                v => byte.Parse(v, NumberStyles.HexNumber, CultureInfo.InvariantCulture));
        }

        /// <summary>
        ///     Converts hex string to unsigned integer
        /// </summary>
        /// <param name="input">Hex string</param>
        /// <returns></returns>
        public static uint HexToUint(this string input)
        {
            // Null or empty input gives 0 instead of an exception.
            if (string.IsNullOrEmpty(input))
            {
                return 0;
            }

            var noPrefixString = input.RemoveHexPrefix();

            return Convert.ToUInt32(noPrefixString, 16);
        }

        /// <summary>
        ///     Converts hex string to integer
        /// </summary>
        /// <param name="input">Hex string</param>
        /// <returns></returns>
        public static int HexToInt(this string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return 0;
            }

            var noPrefixString = input.RemoveHexPrefix();

            // Base-16 parsing reads the digits as a 32-bit two's complement value, so "FFFFFFFF"
            // gives -1.
            return Convert.ToInt32(noPrefixString, 16);
        }

        public static uint ToUint(this string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return 0;
            }

            // Plain digits with an optional sign count as decimal, so "10" gives 10. "1A" and
            // "0x10" are read as hex and give 26 and 16.
            if (!IsHexString(input))
            {
                return Convert.ToUInt32(input);
            }

            var noPrefixString = input.RemoveHexPrefix();

            return Convert.ToUInt32(noPrefixString, 16);
        }

        public static int ToInt(this string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return 0;
            }

            if (!IsHexString(input))
            {
                return Convert.ToInt32(input);
            }

            var noPrefixString = input.RemoveHexPrefix();

            return Convert.ToInt32(noPrefixString, 16);
        }

        /// <summary>
        ///     Determines whether the string is a hex string.
        /// </summary>
        /// <param name="input"></param>
        /// <returns>
        ///     <c>true</c> if has hex character; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsHexString(this string input)
        {
            // A prefix alone decides, whatever follows. After that, all-digit text is decimal and
            // text made only of hex digits is hex: "ABC" and "12A" are hex, while "123" and "-5"
            // are not.
            if (StartsWithHexPrefix(input))
            {
                return true;
            }

            if (NumericRegEx.IsMatch(input))
            {
                return false;
            }

            return HexRegEx.IsMatch(input);
        }

        public static bool StartsWithHexPrefix(this string str)
        {
            const string hexPrefix = "0x";
            return !string.IsNullOrEmpty(str) && str.StartsWith(hexPrefix, StringComparison.InvariantCultureIgnoreCase);
        }

        public static string RemoveHexPrefix(this string str)
        {
            const string hexPrefix = "0x";
            if (!StartsWithHexPrefix(str))
            {
                return str;
            }

            return str.Remove(0, hexPrefix.Length);
        }

        public static string GetHexString(this string str)
        {
            var matchCollection = AnyHexRegEx.Matches(str);
            // Without a match the input comes back unchanged. "0x1F" gives "1F", since the "x"
            // breaks the run that reaches the end.
            return matchCollection.Count != 1 ? str : matchCollection[0].Value;
        }

        public static bool IsNumericString(this string input) => !IsHexString(input) && NumericRegEx.IsMatch(input);

        public static bool IsNegative(this string input) => !IsHexString(input) && NegativeNumericRegEx.IsMatch(input);

        /// <summary>
        /// \A anchors at the start and \b needs a word boundary after the digits, so "101 xyz"
        /// counts as binary but "102" does not.
        /// </summary>
        public static bool IsBinary(this string input) =>
            !string.IsNullOrEmpty(input) && Regex.IsMatch(input, @"\b\A[0-1]+\b");

        public static string FromCStyleFormat(this string cStyleFormat, params object[] arguments) =>
            CStyleDataFormatter.FormatData(cStyleFormat, arguments);

        public static string AlignFilePathToLongPath(this string filePath)
        {
            if (!TryValidateCompatibleFilePath(filePath, out var validatedPath))
            {
                return filePath;
            }

            return FilePathToLongFilePath(validatedPath);
        }

        public static string AlignPathToLongPath(this string path)
        {
            // Tests the path as passed in, before normalization: a trailing separator with no
            // extension marks a directory.
            bool IsPathDirectory() => (path.EndsWith(@"\") || path.EndsWith("/")) && !Path.HasExtension(path);

            if (!TryValidateCompatibleFilePath(path, out var validatedPath))
            {
                return path;
            }

            if (IsPathDirectory())
            {
                if (validatedPath.Length < MaxDirectoryPathSize)
                {
                    return validatedPath;
                }
                else
                {
                    // The UNC branch drops the path's own leading "\\" before adding the long
                    // prefix.
                    return new Uri(validatedPath).IsUnc
                        ? $"{UncLongPathPrefix}{validatedPath.Substring(UncPathPrefix.Length)}"
                        : $"{LongPathPrefix}{validatedPath}";
                }
            }

            return FilePathToLongFilePath(validatedPath);
        }

        public static IEnumerable<byte> FromHexString(this string hexStr)
        {
            // As an iterator, the upper-casing, the length check and the lookups run only once
            // enumeration starts. An odd length therefore throws ArgumentException at the first
            // MoveNext, and a pair that is not a table key throws KeyNotFoundException.
            hexStr = hexStr.ToUpper();
            if ((hexStr.Length % 2) != 0)
            {
                throw new ArgumentException("Length must be an even number");
            }

            for (var index = 0; index < hexStr.Length; index += 2)
            {
                yield return HexStringToByteArrayTable[hexStr.Substring(index, 2)];
            }
        }

        private static string FilePathToLongFilePath(string filePath)
        {
            // Paths shorter than MaxFilePathSize are returned unchanged; a 300-character "C:\..."
            // path gets "\\?\" in front.
            if (filePath.Length < MaxFilePathSize)
            {
                return filePath;
            }

            if (new Uri(filePath).IsUnc)
            {
                var unsizedFilePath = filePath.Replace(UncPathPrefix, string.Empty);
                return $"{UncLongPathPrefix}{unsizedFilePath}";
            }

            return $"{LongPathPrefix}{filePath}";
        }

        private static bool IsPathCompatibleFilePath(string path)
        {
            // Only rooted paths qualify; for relative ones the Align methods return their input
            // unchanged.
            if (!Path.IsPathRooted(path))
            {
                return false;
            }

            return !string.IsNullOrEmpty(path);
        }

        private static bool TryValidateCompatibleFilePath(string filePath, out string validatedPath)
        {
            // Left empty when the path is rejected.
            validatedPath = string.Empty;
            var isValid = IsPathCompatibleFilePath(filePath);
            if (isValid)
            {
                // The UNC long prefix is tested first because it also begins with the plain long
                // prefix. Stripping either prefix lets GetFullPath normalize the path, and the
                // result is then checked for rootedness again.
                var path = Path.GetFullPath(filePath.StartsWith(UncLongPathPrefix)
                    ? filePath.Replace(UncLongPathPrefix,
                        $"{Path.DirectorySeparatorChar}{Path.DirectorySeparatorChar}")
                    : filePath.StartsWith(LongPathPrefix) ? filePath.Replace(LongPathPrefix, string.Empty) : filePath);
                isValid = IsPathCompatibleFilePath(path);
                if (isValid)
                {
                    validatedPath = path != filePath ? path : filePath;
                }
            }

            return isValid;
        }
    }
}
