/*
 * Wraps a packet sequence together with the configuration and parser that produced it. Enumeration
 * hands out the stored sequence's own enumerator without copying, so a deferred query such as the
 * provider's sort is evaluated again on each pass.
 */
using System.Collections;
using System.Collections.Generic;
using LdbgParser.Packets;
using LdbgParser.Parsers;

namespace LdbgParser.Provider.DebugPacketContainers
{
    public abstract class DebugPacketContainer<T> : IEnumerable<T> where T : IDebugPacket
    {
        private readonly IEnumerable<T> m_DebugPackets;

        internal DebugPacketContainer(IEnumerable<T> debugPackets, ContextConfiguration contextConfiguration, IParser parser)
        {
            m_DebugPackets = debugPackets;
            ContextConfiguration = contextConfiguration;
            Parser = parser;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return m_DebugPackets.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_DebugPackets.GetEnumerator();
        }

        internal IParser Parser { get; }
        internal ContextConfiguration ContextConfiguration { get; }
    }
}
