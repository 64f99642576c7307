/*
 * Prints each of the three packet families (Wi-Fi, MFUART and auxiliary) in both a text form and a
 * JSON form.
 */
using System.Collections.Generic;
using LdbgParser.Packets;
using LdbgParser.Packets.Auxiliary.AuxiliaryPackets;
using LdbgParser.Packets.Mfuart.MfuartPackets;
using LdbgParser.Packets.Wifi.WifiPackets;

namespace LdbgParser.Printer
{
    public interface IDebugPacketPrinter
    {
        public void PrintWifiDebugPackets(IEnumerable<IWifiDebugPacket> debugPackets);
        public void PrintMfuartDebugPackets(IEnumerable<IMfuartDebugPacket> debugPackets);
        public void PrintAuxiliaryDebugPackets(IEnumerable<IAuxiliaryDebugPacket> debugPackets);

        /// <summary>
        /// JSON counterparts of the three text printers above, one per packet family.
        /// </summary>
        public void PrintJsonWifiDebugPackets(IEnumerable<IWifiDebugPacket> debugPackets);
        public void PrintJsonMfuartDebugPackets(IEnumerable<IMfuartDebugPacket> debugPackets);
        public void PrintJsonAuxiliaryDebugPackets(IEnumerable<IAuxiliaryDebugPacket> debugPackets);
    }
}
