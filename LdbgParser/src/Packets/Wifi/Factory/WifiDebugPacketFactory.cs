/*
 * Turns one packet's raw dword array into a typed Wi-Fi debug-packet object, picking the class
 * from the initiator id and event id read from the first (header) dword. The list generator calls
 * CreateDebugPacket once for each packet it cuts from the text, and drops the packet when the
 * result is null. Any exception thrown by a packet constructor is caught here and turned into a
 * WifiErrorDebugPacket, so one malformed packet does not stop the rest of the file from being
 * parsed.
 */
using LdbgParser.Packets.Wifi.WifiPackets;
using LdbgParser.Printers;



namespace LdbgParser.Packets.Wifi.Factory
{
    /// <summary>
    /// TDD 0.3 - A factory for generating new debug-packets.
    /// </summary>
    public class WifiDebugPacketFactory : IWifiDebugPacketFactory
    {
        /// <summary>
        /// Returns null for a null or empty dword array, for an initiator id with no case below
        /// (such as 11), and for CommInterface event 0xe0.
        /// </summary>
        public IWifiDebugPacket CreateDebugPacket(DebugPacketInfo debugPacketInfo)
        {
            IWifiDebugPacket newPacket = null;
            if (debugPacketInfo.RawDebugPacket == null || debugPacketInfo.RawDebugPacket.Length == 0)
            {
                return null;
            }

            uint firstDword = debugPacketInfo.RawDebugPacket[0];
            uint eventId = firstDword.GetEventId();

            try
            {
                switch (firstDword.GetInitiatorId())
                {
                    case 0: // UMAC
                        newPacket = new UmacUsnifferDebugPacket(debugPacketInfo);
                        break;
                    case 5: // LARC
                        newPacket = new WifiUsnifferDebugPacket(debugPacketInfo);
                        break;
                    case 14: // CPU
                        // CPU events are split by event-id range: 0x00–0x0f go to LARC periphery
                        // traces, six ids in the 0x10 group go to TRM traces, 0x20–0x2f go to UMAC
                        // traces, 0x1c goes to L2P, and 0x5c–0x5f go to PC sampling; any other id
                        // falls through to LmacDebugPacket, so 0x12 and 0x30 both become
                        // LmacDebugPacket.
                        if (eventId <= 0xf)
                        {
                            // Within 0x00–0x0f, only 0x00, 0x01, 0x03, 0x08, 0x09 and 0x0b are
                            // plain periphery traces; the others, such as 0x05, are the compressed
                            // form.
                            if (eventId == 0 || eventId == 0x01 || eventId == 0x03 || eventId == 0x08 || eventId == 0x09 || eventId == 0x0b)
                            {
                                newPacket = new LarcPeriphTraceDebugPacket(debugPacketInfo);
                            }
                            else
                            {
                                newPacket = new CpuPeriphCompressedTraceDebugPacket(debugPacketInfo);
                            }
                        }
                        else if (eventId == 0x10 || eventId == 0x11 || eventId == 0x13 || eventId == 0x18 || eventId == 0x19 || eventId == 0x1b)
                        {
                            newPacket = new TrmPeriphTraceDebugPacket(debugPacketInfo);
                        }
                        else if (eventId >= 0x20 && eventId <= 0x2f)
                        {
                            // This is the same split as the 0x00 range shifted by 0x20. Ids such
                            // as 0x22 go to the compressed UMAC class, whose CalculateOperation
                            // accepts only 0x24, 0x25, 0x27, 0x2c, 0x2d and 0x2f and marks the
                            // rest invalid.
                            if (eventId == 0x20 || eventId == 0x21 || eventId == 0x23 || eventId == 0x28 || eventId == 0x29 || eventId == 0x2b)
                            {
                                newPacket = new UmacPeriphTraceDebugPacket(debugPacketInfo);
                            }
                            else
                            {
                                newPacket = new UmacCpuPeriphCompressedTraceDebugPacket(debugPacketInfo);
                            }
                        }
                        else if (eventId == 0x1c)
                        {
                            newPacket = new L2PPeriphTraceDebugPacket(debugPacketInfo);
                        }
                        else if (eventId >= 0x5c && eventId <= 0x5f)
                        {
                            newPacket = new PcSamplingPacket(debugPacketInfo, 0);
                        }
                        else
                        {
                            newPacket = new LmacDebugPacket(debugPacketInfo);
                        }
                        break;
                    case 1: // ENG0
                        // For every signal-analyzer initiator, event 254 is a sync packet and any
                        // other event is a compressed sample. The second argument is the analyzer
                        // index the packet uses for its names: 1–4 for ENG0–ENG3, 5 for RDBG and 6
                        // for StaticAnalyzer.
                        newPacket = eventId == 254 ? new SignalAnalyzerSyncDebugPacket(debugPacketInfo, 1) : new SignalAnalyzerCompressedDebugPacket(debugPacketInfo, 1);
                        break;
                    case 2: // ENG1
                        newPacket = eventId == 254 ? new SignalAnalyzerSyncDebugPacket(debugPacketInfo, 2) : new SignalAnalyzerCompressedDebugPacket(debugPacketInfo, 2);
                        break;
                    case 3: // ENG2
                        newPacket = eventId == 254 ? new SignalAnalyzerSyncDebugPacket(debugPacketInfo, 3) : new SignalAnalyzerCompressedDebugPacket(debugPacketInfo, 3);
                        break;
                    case 4: // ENG3
                        newPacket = eventId == 254 ? new SignalAnalyzerSyncDebugPacket(debugPacketInfo, 4) : new SignalAnalyzerCompressedDebugPacket(debugPacketInfo, 4);
                        break;
                    case 8: // RDBG
                        newPacket = eventId == 254 ? new SignalAnalyzerSyncDebugPacket(debugPacketInfo, 5) : new SignalAnalyzerCompressedDebugPacket(debugPacketInfo, 5);
                        break;
                    case 6: // RXFC
                        newPacket = new RxfcDebugPacket(debugPacketInfo);
                        break;
                    case 7: // StaticAnalyzer
                        newPacket = eventId == 254 ? new SignalAnalyzerSyncDebugPacket(debugPacketInfo, 6) : new SignalAnalyzerCompressedDebugPacket(debugPacketInfo, 6);
                        break;
                    case 9: // CommInterface
                        if (eventId == 0xe0) // DSP Micro counter
                        {
                            // newPacket stays null, so the list generator drops this event.
                            break;
                        }
                        newPacket = new DspDebugPacket(debugPacketInfo);
                        break;

                    case 10: // Host Target
                        newPacket = new HostTargetDebugPacket(debugPacketInfo);
                        break;
                }
            }
            catch
            {
                // An exception from any constructor above, such as indexing past a short data
                // array, yields an invalid error packet in place of the typed one.
                return new WifiErrorDebugPacket(debugPacketInfo);
            }

            return newPacket;
        }
    }
}
