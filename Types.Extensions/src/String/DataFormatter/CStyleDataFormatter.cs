/*
 * Turns a C-style printf pattern into a .NET composite format string and applies it with
 * string.Format. FormatData first escapes braces and "%%". It then rewrites each "%" specifier
 * into a placeholder from FormatMap, whose marker strings hold the slots for the argument index,
 * the alignment and the format digits. The text is split at the index marker, argument indices are
 * put into the gaps, and named strings stand in for missing arguments before the final Format
 * call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Types.Extensions.String.DataFormatter
{
    internal class CStyleDataFormatter : IDataFormatter
    {
        /// <summary>
        /// Marks where an argument index goes; splitting the rewritten text on it leaves one gap
        /// per placeholder.
        /// </summary>
        private const string DataIdentifier = "9ACEE749B82F";

        private const string PaddingIdentifier = "9ACEE749B820";

        private const string PaddingZeroIdentifier = "FC88A7CDE1EB";

        /// <summary>
        /// Stands for an escaped "%%" while the placeholders are rewritten.
        /// </summary>
        private const string PercentIdentifier = "5D2B6E17A43C";

        private const char FloatDataIdentifier = '.';

        private const string FormatIdentifier = "%";

        internal const string NoArgumentIndicator = "MissingArgument";

        private static readonly Dictionary<string, string> FormatMap;

        static CStyleDataFormatter()
        {
            // Both %x and %X map to the X specifier, so hex output is uppercase. The %.f entry has
            // no closing brace because the float branch appends the decimal zeros and the brace.
            FormatMap = new Dictionary<string, string>
            {
                {
                    "%d", $"{{{DataIdentifier},{PaddingIdentifier}:D{PaddingZeroIdentifier}}}"
                },
                {
                    "%u", $"{{{DataIdentifier},{PaddingIdentifier}:D{PaddingZeroIdentifier}}}"
                },
                {
                    "%X", $"{{{DataIdentifier}:X{PaddingZeroIdentifier}}}"
                },
                {
                    "%x", $"{{{DataIdentifier}:X{PaddingZeroIdentifier}}}"
                },
                {
                    "%ld", $"{{{DataIdentifier},{PaddingIdentifier}:L{PaddingZeroIdentifier}}}"
                },
                {
                    "%.f", $"{{{DataIdentifier},{PaddingIdentifier}:{PaddingZeroIdentifier}{FloatDataIdentifier}"
                },
                {
                    "%p", $"{{{DataIdentifier},{PaddingIdentifier}:X{PaddingZeroIdentifier}}}"
                },
                {
                    "%s", $"{{{DataIdentifier},{PaddingIdentifier}}}"
                }
            };
        }

        public string FormatData(string data, params object[] arguments)
        {
            if (arguments == null || !arguments.Any() || data.IndexOf(FormatIdentifier, StringComparison.InvariantCultureIgnoreCase) == -1)
            {
                return data;
            }

            // Doubling the braces stops literal braces from being read as placeholders by
            // string.Format. The "%%" marker keeps an escaped percent out of the specifier scan.
            data = data.Replace("{", "{{").Replace("}", "}}").Replace(FormatIdentifier + FormatIdentifier, PercentIdentifier);

            while (true)
            {
                // Each pass rewrites the first remaining "%", so the loop ends when no "%" is left
                // but one that ends the text. Any other "%" without a known key makes the lookup
                // below throw.
                var formatIdentifierIndex = data.IndexOf(FormatIdentifier, StringComparison.InvariantCultureIgnoreCase);
                if (formatIdentifierIndex == -1 || formatIdentifierIndex == data.Length - 1)
                {
                    break;
                }

                var paddingData = new StringBuilder();

                string padding;
                // Collects the flags and width after the "%" as long as each character is a "-" or
                // a digit: "%-5d" gives "-5" and "%05d" gives "05".
                while (true)
                {
                    padding = data[++formatIdentifierIndex].ToString();
                    if (padding != "-" && !padding.IsNumericString())
                    {
                        break;
                    }

                    paddingData.Append(padding);
                }

                padding = paddingData.ToString();
                formatIdentifierIndex -= paddingData.Length;
                data = data.Remove(formatIdentifierIndex, paddingData.Length);

                var key = $"{FormatIdentifier}{data[formatIdentifierIndex]}";
                var isFloatFormat = IsFloat(data, formatIdentifierIndex);
                var keyLength = key.Length;

                void HandleFormatPrefix()
                {
                    // Handles "%." with no later "f". The digits up to the next space become the
                    // width, and the character before that space, or the last character of the
                    // text, replaces the period in the key. So "%.2d " ends up as key "%d" with
                    // width "2".
                    if (data[formatIdentifierIndex] == FloatDataIdentifier)
                    {
                        data = data.Remove(formatIdentifierIndex, 1);
                        paddingData.Length = 0;
                        var i = formatIdentifierIndex;
                        for (; i < data.Length; i++)
                        {
                            if (data[i].ToString().IsNumericString())
                            {
                                paddingData.Append(data[i]);
                            }

                            if (data[i] == ' ')
                            {
                                break;
                            }
                        }

                        key = key.Replace(FloatDataIdentifier, data[i - 1]);
                        padding = paddingData.ToString();
                        keyLength = key.Length + padding.Length;
                    }
                }

                string format;
                if (isFloatFormat)
                {
                    // Counts the digits between the period and the first later "f". For "%.2f"
                    // this is 1, the key becomes "%.f", keyLength 4 covers the whole specifier,
                    // and two zeros are appended after the period.
                    var numberAfterPeriodCount = data.IndexOf('f', formatIdentifierIndex) - formatIdentifierIndex - 1;
                    key += "f";
                    keyLength = key.Length + numberAfterPeriodCount;
                    var padAfterPeriod = int.Parse(data.Substring(formatIdentifierIndex + 1, numberAfterPeriodCount));
                    format = FormatMap[key] + string.Empty.PadRight(padAfterPeriod, '0') + $"{"}"}";
                }
                else
                {
                    if (!FormatMap.ContainsKey(key))
                    {
                        HandleFormatPrefix();
                    }
                    format = FormatMap[key];
                }
                
                var formatPadding = CalculatePadding(key, padding);
                var formatZeroPadding = CalculateZeroPadding(key, padding, isFloatFormat);
                var finalFormatString = format.Replace(PaddingIdentifier, formatPadding)
                        .Replace(PaddingZeroIdentifier, formatZeroPadding);
                data = data.Remove(formatIdentifierIndex - 1, keyLength);
                data = data.Insert(formatIdentifierIndex - 1, finalFormatString);
            }

            data = data.Replace(PercentIdentifier, FormatIdentifier);
            // Each placeholder starts with "{" and ends with "}", so no piece is empty and there
            // is one more piece than there are placeholders: "a %d b" becomes "a {" and ",0:D0}
            // b".
            var dataArr = data.Split(new[]
            {
                DataIdentifier
            }, StringSplitOptions.RemoveEmptyEntries).ToList();
            // A difference above one means there are more placeholders than arguments. With "%d %d
            // %d" and one argument, arguments 2 and 3 become "MissingArgument2" and
            // "MissingArgument3".
            var difference = dataArr.Count - arguments.Length;
            if (difference > 1)
            {
                difference -= 1;
                Array.Resize(ref arguments, arguments.Length + difference);
                for (var i = arguments.Length - difference; i < arguments.Length; i++)
                {
                    arguments[i] = $"{NoArgumentIndicator}{i + 1}";
                }
            }

            for (var i = 0; i < arguments.Length; i++)
            {
                // Puts index i between piece i and piece i+1, turning "a {" and ",0:D0} b" into "a
                // {0,0:D0} b".
                dataArr.Insert((2 * i) + 1, i.ToString());
            }

            return FormatData(dataArr, arguments);
        }

        /// <summary>
        /// Returns the text after the format letter. For %x it is the width itself, so "%8X" gives
        /// "X8" and 255 prints as "000000FF". A width starting with "0" gives "D05" for "%05d"; for
        /// floats it gives that many integer zeros, so "%05.2f" prints 3.14159 as "00003.14".
        /// Otherwise it returns "0".
        /// </summary>
        private string CalculateZeroPadding(string key, string padding, bool isFloatFormat)
        {
            if (key.ToLower() == "%x")
            {
                return padding;
            }

            if (padding.StartsWith("0") && padding != string.Empty)
            {
                return isFloatFormat ? string.Empty.PadRight(int.Parse(padding), '0') : padding;
            }

            return "0";
        }

        /// <summary>
        /// Gives the alignment after the comma: none for %x, whose entry has no comma, and "0" for
        /// an empty or zero-led width. Otherwise it gives the width itself, so "%5d" prints 42 as "
        /// 42".
        /// </summary>
        private string CalculatePadding(string key, string padding)
        {
            if (key.ToLower() == "%x")
            {
                return string.Empty;
            }

            if (padding.StartsWith("0") || padding == string.Empty)
            {
                return "0";
            }

            return padding;
        }

        /// <summary>
        /// True only when the character after "%" is a period and an "f" appears anywhere later in
        /// the text.
        /// </summary>
        private bool IsFloat(string data, int formatIdentifierIndex)
        {
            if (data[formatIdentifierIndex] != FloatDataIdentifier)
            {
                return false;
            }

            for (var i = formatIdentifierIndex + 1; i < data.Length; i++)
            {
                if (data[i] == 'f')
                {
                    return true;
                }
            }

            return false;
        }

        private string FormatData(List<string> dataArr, params object[] arguments)
        {
            var finalString = string.Join(string.Empty, dataArr);
            return arguments != null ? string.Format(finalString, arguments) : null;
        }
    }
}
