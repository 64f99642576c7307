/*
 * Produces packets of each family from a context configuration and computes statistics over them:
 * the time span they cover and per-type counts.
 */
using System.Collections.Generic;
using LdbgParser.Packets;
using LdbgParser.Packets.Auxiliary.AuxiliaryPackets;
using LdbgParser.Packets.Mfuart.MfuartPackets;
using LdbgParser.Packets.Wifi.WifiPackets;

namespace LdbgParser.Provider
{
    public interface ILdbgDebugPacketProvider
    {
        IEnumerable<IMfuartDebugPacket> GetMfuartDebugPackets(ContextConfiguration contextConfiguration);
        IEnumerable<IWifiDebugPacket> GetWifiDebugPackets(ContextConfiguration contextConfiguration);
        IEnumerable<IAuxiliaryDebugPacket> GetAuxiliaryDebugPackets(ContextConfiguration contextConfiguration);
        /// <summary>
        /// Accepts packets of any family, since all of them share IDebugPacket.
        /// </summary>
        double GetDebugPacketsTimeSpan(IEnumerable<IDebugPacket> debugPackets);
        /// <summary>
        /// One counter method per family, each returning counts keyed by a string.
        /// </summary>
        Dictionary<string, int> GetMfuartPacketTypeCounterDict(IEnumerable<IMfuartDebugPacket> debugPackets);
        Dictionary<string, int> GetWifiPacketTypeCounterDict(IEnumerable<IWifiDebugPacket> debugPackets);
        Dictionary<string, int> GetAuxiliaryPacketTypeCounterDict(IEnumerable<IAuxiliaryDebugPacket> debugPackets);
    }
}
