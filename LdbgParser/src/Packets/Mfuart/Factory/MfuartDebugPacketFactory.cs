/*
 * Chooses the MFUART packet class from the first dword of a raw packet. Its initiator id picks the
 * family, and for initiator 14 the event id picks a dump, log-error, logger or generic uSniffer
 * packet. Null or empty input gives null, as does any initiator other than 12, 13 or 14. Any
 * exception from a packet constructor is caught and replaced by an MfuartErrorDebugPacket, so
 * callers get null, a parsed packet or an error packet.
 */
using LdbgParser.Packets.Mfuart.MfuartPackets;
using LdbgParser.Packets.Mfuart.MfuartPackets.Dump;

namespace LdbgParser.Packets.Mfuart.Factory
{
    public class MfuartDebugPacketFactory : IMfuartDebugPacketFactory
    {
        public IMfuartDebugPacket CreateDebugPacket(
            DebugPacketInfo debugPacketInfo)
        {
            IMfuartDebugPacket debugPacket = null;

            if (debugPacketInfo.RawDebugPacket == null ||
                debugPacketInfo.RawDebugPacket.Length == 0)
                return null;

            var dataArray = debugPacketInfo.RawDebugPacket;

            // first debugPacketInfo dword contains eventIndex and tag information
            var tagIndexDword = dataArray[0];

            var initiatorId = tagIndexDword.GetInitiatorId();

            try
            {
                switch (initiatorId)
                {
                    case 12:
                        debugPacket =
                            new AhbPeriphTraceDebugPacket(debugPacketInfo);
                        break;

                    case 13:
                        debugPacket = new MfuartPcSamplingPacket(debugPacketInfo);
                        break;

                    case 14:
                        var eventId = tagIndexDword.GetEventId();
                        // Event ids 0 to 254 form the uSniffer group. Ids 2, 3 and 4 are the
                        // memory dump, peripheral dump and log-error variants, and every other id
                        // in this range gets the generic uSniffer packet.
                        if (eventId <= 254)
                        {
                            if (eventId == 2)
                                debugPacket =
                                    new MfuartUsnifferMemoryDumpDebugPacket(
                                        debugPacketInfo);
                            else if (eventId == 3)
                                debugPacket =
                                    new MfuartUsnifferPeriphDumpDebugPacket(
                                        debugPacketInfo);
                            else if (eventId == 4)
                                debugPacket =
                                    new MfuartUsnifferLogErrorDebugPacket(
                                        debugPacketInfo);
                            else
                                debugPacket =
                                    new MfuartUsnifferDebugPacket(
                                        debugPacketInfo);
                        }

                        // Event id 255 lies outside the range above, so it is handled separately
                        // and selects the logger packet.
                        if (eventId == 255)
                            debugPacket =
                                new MfuartLoggerDebugPacket(debugPacketInfo);
                        break;
                }
            }

            catch
            {
                return new MfuartErrorDebugPacket(debugPacketInfo);
            }

            return debugPacket;
        }
    }
}
