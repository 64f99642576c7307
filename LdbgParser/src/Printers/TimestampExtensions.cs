/*
 * Divides a timestamp by 1000 times frequency and formats it with three decimals: 12345 with
 * frequency 1 gives "12.345", and zero gives "0".
 */
using System.Globalization;

namespace LdbgParser.Printers
{
    internal static class TimestampExtensions
    {
        public static string GetTimestampInMsecString(this uint s, uint frequency = 1)
        {
            if (s == 0) { return "0"; }
            return (s / (1000.0d * frequency)).ToString("F3", CultureInfo.InvariantCulture);
        }
    }
}
