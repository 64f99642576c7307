/*
 * Declares a parser that returns its result as a byte sequence.
 */
using Etw.Core.Api.Buffer;
using System.Collections.Generic;

namespace Etw.Core.Api.WiFi.Pcap
{
    public interface IPcapVersionParser
    {
        IEnumerable<byte> GetData();
    }
}
