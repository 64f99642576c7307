using System.Collections.Generic;

namespace ValvoTix.TraceParser.Net.Api.Packet.DebugPackets
{
    /// <summary>
    /// Chooses what the JSON output holds. An empty or null list keeps everything of its kind.
    /// </summary>
    public class Filters
    {
        /// <summary>
        /// Only packets with one of these names are written.
        /// </summary>
        public IList<string> PacketNames { get; set; } = new List<string>();

        /// <summary>
        /// Only fields with one of these names are written for each packet.
        /// </summary>
        public IList<string> FieldNames { get; set; } = new List<string>();
    }
}
