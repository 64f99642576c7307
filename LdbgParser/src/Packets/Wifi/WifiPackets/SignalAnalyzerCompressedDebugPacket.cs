/*
 * Decodes a compressed signal-analyzer packet into a list of signal rise and fall events. Each
 * data dword holds four one-byte change records, and the set bits of the header's event id name
 * the group for each block of 32 signal numbers. The constructor sets the names from the analyzer
 * index the factory passes, builds SignalsList, and then adds one field per data dword; each field
 * receives the whole list and that dword's byte offset.
 */
using LdbgParser.Packets.Attributes;
using LdbgParser.Printers;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace LdbgParser.Packets.Wifi.WifiPackets
{
    [PacketData(Name = "Signal analyzer")]
    internal class SignalAnalyzerCompressedDebugPacket : WifiDebugPacket
    {
        /// <summary>
        /// Returns the index of the lowest set bit, so 0b1100 gives 2; zero and negative input also
        /// give 0, the same as input 1.
        /// </summary>
        private int GetLsbIndex(long x)
        {
            int idx = 0;
            for (long i = x; i > 0; i >>= 1)
            {
                if ((i & 1) != 0)
                {
                    return idx;
                }
                idx++;
            }
            return 0;
        }

        /// <summary>
        /// The lowest set bit of EventId is the group for signals 0–31, the next one for 32–63, and
        /// the third for 64 and up. Example: EventId 0x0A has bits 1 and 3 set, so signal 40 is in
        /// group 3; a block with no matching bit returns 0xff.
        /// </summary>
        private char CalculateGroupNumber(uint signalNumber)
        {
            char calculatedGroup0 = '\xff';
            char calculatedGroup1 = '\xff';
            char calculatedGroup2 = '\xff';

            long currentEventId = EventId;

            calculatedGroup0 = (char)GetLsbIndex(currentEventId);
            // Clearing the bit just found lets the next GetLsbIndex call find the next-lowest one.
            currentEventId &= ~(1 << calculatedGroup0);
            if (currentEventId > 0)
            {
                calculatedGroup1 = (char)GetLsbIndex(currentEventId);
                currentEventId &= ~(1 << calculatedGroup1);
            }
            if (currentEventId > 0)
            {
                calculatedGroup2 = (char)GetLsbIndex(currentEventId);
            }

            if (signalNumber <= 31)
            {
                return calculatedGroup0;
            }
            else if (signalNumber < 64)
            {
                return calculatedGroup1;
            }
            else
            {
                return calculatedGroup2;
            }
        }
        [JsonIgnore] public List<SignalChange> SignalsList;
        public enum SignalChangeType
        {
            SignalFall = 0,
            SignalRise
        }
        public struct SignalChange
        {
            public uint SignalNumber;
            public SignalChangeType Type;
            public char GroupNumber;
            public bool Valid;
        }

        private void ConstructSignalsChangeList()
        {
            SignalsList = new List<SignalChange>();

            for (int dw = 0; dw < DataArray.Length; dw++)
            {
                uint rawChange = DataArray[dw];

                // The bytes are taken from the low end, so bits 0–7 give the first change in each
                // dword.
                for (int i = 0; i < 4; i++)
                {
                    SignalChange currentSignalCandidate = default;

                    char currentByte = (char)(rawChange & 0xff);

                    // A byte of 0xff marks an unused slot and adds no entry to the list.
                    currentSignalCandidate.Valid = currentByte != 255;

                    if (currentSignalCandidate.Valid)
                    {
                        // Example: byte 0xA5 has bit 7 set, so it is a rise of signal 0x25 = 37;
                        // that signal is in the second group and is stored as signal 5.
                        currentSignalCandidate.SignalNumber = (ushort)(currentByte & 0x7f);
                        currentSignalCandidate.Type = (currentByte & 0x80) == 0 ? SignalChangeType.SignalFall : SignalChangeType.SignalRise;
                        currentSignalCandidate.GroupNumber = CalculateGroupNumber(currentSignalCandidate.SignalNumber);
                        // The group is computed from the full number first, so the stored number
                        // is the signal's position within its group.
                        currentSignalCandidate.SignalNumber %= 32;
                        SignalsList.Add(currentSignalCandidate);
                    }

                    rawChange >>= 8;
                }
            }
        }

        [JsonIgnore] public uint Index;
        [JsonIgnore] public string PrintName;

        internal SignalAnalyzerCompressedDebugPacket(DebugPacketInfo debugPacketInfo, uint analyzerIndex) : base(debugPacketInfo)
        {
            DebugpacketStringbuilder = new SignalAnalyzerCompressedDebugPacketPrinter();
            debugPacketInfo.Parser.AddParser("SignalAnalyzerNamesMap", debugPacketInfo.Config);

            if (ValidSample)
            {
                Index = analyzerIndex;
                // Index 1 (ENG0) and index 6 (StaticAnalyzer) print under the same name.
                if (Index == 1)
                {
                    PrintName = " WIFI_ANALYZER ANALYZER_GRP";
                    SourceName = "WIFI_ANALYZER";
                }
                else if (Index >= 2 && Index <= 4)
                {
                    PrintName = " WIFI_ANALYZER" + Index + " ANALYZER_GRP";
                    SourceName = "WIFI_ANALYZER" + Index;
                }
                else if (Index == 5)
                {
                    PrintName = " WIFI_ANALYZER_RDBG ANALYZER_GRP";
                    SourceName = "WIFI_ANALYZER_RDBG";
                }
                else if (Index == 6)
                {
                    PrintName = " WIFI_ANALYZER ANALYZER_GRP";
                    SourceName = "WIFI_ANALYZER";
                }

                EventName = "ANALYZER_GRP" + GetLdbgPrintName();
                PrintName += GetLdbgPrintName();

                ConstructSignalsChangeList();
                for (int i = 0; i < DataArray.Length; i++)
                {
                    // 4 * i is the byte offset of dword i within the data.
                    GenericField field = new GenericField(this, "new_analyzer", Timestamp, DataArray[i], SignalsList, 4 * i, debugPacketInfo.Parser.GetSignalAnalyzerNamesMap());
                    Fields.Add(field);
                }
            }
        }
    }
}
