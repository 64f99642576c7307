/*
 * Formats a result's packet-type counts as one "Name packets: N" line each, then a "Time span"
 * line; e.g. {Data: 3} with 1.5 gives two lines. A null dictionary returns an empty string with no
 * time span.
 */
using System.Linq;
using System.Text;

namespace LdbgParser
{
    public static class LdbgParserResultExtension
    {
        public static string GetStats(this LdbgParserResult ldbgParserResult)
        {
            if (ldbgParserResult.PacketTypeCountDict == null)
            {
                return string.Empty;
            }

            StringBuilder stats = new StringBuilder();

            foreach (var keyValuePair in ldbgParserResult.PacketTypeCountDict)
            {
                stats.Append($"{keyValuePair.Key} packets: {keyValuePair.Value}\n");
            }

            stats.Append("Time span: " + ldbgParserResult.TimeSpan.ToString() + "\n");
            return stats.ToString();
        }
    }
}
