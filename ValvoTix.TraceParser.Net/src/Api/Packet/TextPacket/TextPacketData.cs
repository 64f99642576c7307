using System.Collections.Generic;

namespace ValvoTix.TraceParser.Net.Api.Packet.TextPacket
{
    /// <summary>
    /// The text lines the parser wrote for one output (file) name.
    /// </summary>
    public class TextPacketData
    {
        public string Name { get; set; }

        public IEnumerable<string> Data { get; set; }
    }
}
