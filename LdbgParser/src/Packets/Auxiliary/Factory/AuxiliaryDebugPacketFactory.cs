/*
 * Maps the initiator id in the first dword of a raw packet to a constructor for the matching
 * auxiliary packet type. CreateDebugPacket returns null for empty input or an unmapped id. It
 * turns any exception thrown while building a packet into an AuxiliaryErrorDebugPacket. Initiator
 * 9 is resolved further: the header's event id must equal AuxiliaryRUsnifferIndicator. The
 * initiator of the wrapped word then picks between the two R-uSniffer packet types, or null.
 */
using System;
using System.Collections.Generic;
using LdbgParser.Packets.Auxiliary.AuxiliaryPackets;
using LdbgParser.Packets.Auxiliary.ListGenerator;

namespace LdbgParser.Packets.Auxiliary.Factory
{
    public class AuxiliaryDebugPacketFactory : IAuxiliaryDebugPacketFactory
    {
        private static readonly IDictionary<uint,
                                            Func<DebugPacketInfo,
                                                IAuxiliaryDebugPacket>>
            AuxiliaryDebugPacketMap =
                new Dictionary<uint,
                    Func<DebugPacketInfo, IAuxiliaryDebugPacket>>()
                {
                    [4] = (debugPacketInfo) =>
                        new AuxiliaryIUsnifferDebugPacket(debugPacketInfo),
                    [9] = (debugPacketInfo) =>
                    {
                        var header = debugPacketInfo.RawDebugPacket[0];
                        if (header.GetEventId() !=
                            AuxiliaryRUsnifferIndicator)
                            return null;
                        // With a timestamp the packet reads header, timestamp, wrapped word, so
                        // index 2 is used. A packet too short for the chosen index throws, and the
                        // catch below turns it into an error packet.
                        var wrappedWord = header.HasTimestamp()
                            ? debugPacketInfo.RawDebugPacket[2]
                            : debugPacketInfo.RawDebugPacket[1];
                        if (wrappedWord.GetInitiatorId() == 13)
                            return new AuxiliaryRUsnifferDebugPacket(
                                debugPacketInfo);
                        
                        if (wrappedWord.GetInitiatorId() == 11)
                            return new AuxiliaryRNcfUsnifferDebugPacket(
                                debugPacketInfo);

                        return null;
                    }
                };

        internal const uint AuxiliaryRUsnifferIndicator = 0xE0;

        /// <summary>
        /// The auxiliary list generator accepts a header line with the 0xEEA signature only when
        /// its initiator id is in this list.
        /// </summary>
        internal static readonly IList<uint>
            AuxiliaryDebugPacketsInitiatorIds = new List<uint>()
            {
                4,
                13,
                11
            };

        public IAuxiliaryDebugPacket CreateDebugPacket(
            DebugPacketInfo debugPacketInfo)
        {
            if (debugPacketInfo.RawDebugPacket == null ||
                debugPacketInfo.RawDebugPacket.Length == 0)
                return null;

            var initiatorId =
                debugPacketInfo.RawDebugPacket[0].GetInitiatorId();

            try
            {
                return AuxiliaryDebugPacketMap.ContainsKey(initiatorId)
                    ? AuxiliaryDebugPacketMap[
                        initiatorId].Invoke(debugPacketInfo)
                    : null;
            }
            catch
            {
                return new AuxiliaryErrorDebugPacket(debugPacketInfo);
            }
        }
    }
}
