/*
 * Picks a pcap parser for a set of buffers, taking concrete EtwBuffer objects rather than
 * IEtwBuffer.
 */
using Etw.Core.Api.Buffer;
using System.Collections.Generic;

namespace Etw.Core.Api.WiFi.Pcap
{
    public interface IPcapVersionParserFactory
    {
        IPcapVersionParser GetVersionPcapParser(IEnumerable<EtwBuffer> buffers);
    }
}
