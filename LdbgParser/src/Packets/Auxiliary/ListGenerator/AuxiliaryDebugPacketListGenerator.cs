using LdbgParser.FileAccess;
using LdbgParser.Packets.Auxiliary.AuxiliaryPackets;
using LdbgParser.Packets.Auxiliary.AuxiliaryPackets.Defs;
using LdbgParser.Packets.Auxiliary.Factory;
using LdbgParser.Parsers;
using System;
using System.Collections.Generic;
using System.Linq;
using Types.Extensions.String;

namespace LdbgParser.Packets.Auxiliary.ListGenerator
{
    internal class AuxiliaryDebugPacketListGenerator :
        IAuxiliaryDebugPacketListGenerator
    {
        private bool LineStartsWithValidSignature(string curLine)
        {
            if (curLine == null)
                return false;

            if (!curLine.IsHexString())
                return false;

            var header = Convert.ToUInt32(curLine, 16);
            var signature = header.GetSignature();
            // 0xEEC and 0xEEB headers count as starts only when they carry the 0xE0 event id.
            if (signature == 0xEEC || signature == 0xEEB)
            {
                return header.GetEventId() == AuxiliaryDebugPacketFactory
                                           .AuxiliaryRUsnifferIndicator;
            }

            return signature == 0xEEA &&
                   AuxiliaryDebugPacketFactory
                       .AuxiliaryDebugPacketsInitiatorIds
                       .Contains(header.GetInitiatorId());
        }

        public IEnumerable<IAuxiliaryDebugPacket> GenerateDebugPacketsList(
            LdbgParserFileReader reader,
            AuxiliaryParser parser,
            ContextConfiguration config)
        {
            var lastTimeStampUntilNow = 0U;

            var debugPacketList = new List<IAuxiliaryDebugPacket>();

            IAuxiliaryDebugPacketFactory debugPacketFactory =
                new AuxiliaryDebugPacketFactory();

            // get first valid logsignature + at least 1 dword
            var rawDebugPacket =
                GetFirstValidPacketDwords(reader, out var curLine);

            var debugPacketInfo = new DebugPacketInfo()
            {
                RawDebugPacket = rawDebugPacket.ToArray(), 
                Parser = parser,
                Config = config,
                LastKnownTimestamp = lastTimeStampUntilNow
            };
            var packet = debugPacketFactory.CreateDebugPacket(debugPacketInfo);

            if (packet != null)
            {
                debugPacketList.Add(packet);

                // refresh current timestamp
                if (packet.HasTimestamp)
                    lastTimeStampUntilNow = packet.Timestamp;
            }

            while (!string.IsNullOrEmpty(curLine))
            {
                // get dwords until next valid log signature
                var debugPacketDwords = GetDebugPacketDwords(reader, ref curLine).ToArray();

                debugPacketInfo = new DebugPacketInfo()
                {
                    RawDebugPacket = debugPacketDwords, Parser = parser,
                    Config = config, LastKnownTimestamp = lastTimeStampUntilNow
                };
                packet = debugPacketFactory.CreateDebugPacket(
                    debugPacketInfo);

                // if packet has no valid data, it should be already invalid. But there might be
                // issues with the firmware
                if (packet != null &&
                    packet.SourceName != AuxMasterIds.NotDefined.ToString()
                                                     .ToUpper() &&
                    packet.Timestamp.GetSignature() != 0xEEC &&
                    !packet.DataArray.Any(d =>
                        d.GetSignature() == 0xEEC)
                )
                {
                    if (packet.HasTimestamp && lastTimeStampUntilNow == 0)
                    {
                        var actTimeStamp = packet.Timestamp;
                        // if first packets has systimestamp, the firstPacket's timestamp could not be prepared
                        // and has to be set afterwards
                        foreach (var debugPackt in debugPacketList)
                        {
                            debugPackt.HasTimestamp = true;
                            debugPackt.Timestamp = actTimeStamp;
                            debugPackt.SetFieldsTimeStamp(actTimeStamp);
                        }
                    }

                    // refresh current timestamp
                    if (packet.HasTimestamp)
                    {
                        if (packet.Timestamp != 0)
                            lastTimeStampUntilNow = packet.Timestamp;
                        else
                        {
                            packet.Timestamp = lastTimeStampUntilNow;
                            packet.SetFieldsTimeStamp(lastTimeStampUntilNow);
                        }
                    }
                    else
                    {
                        packet.Timestamp = lastTimeStampUntilNow;
                        packet.SetFieldsTimeStamp(lastTimeStampUntilNow);
                    }

                    debugPacketList.Add(packet);
                }

                // get next valid logsignature
                while (curLine != null &&
                       !LineStartsWithValidSignature(curLine)
                ) curLine = reader.ReadLine();

                if (curLine == null) break;
            }

            return debugPacketList;
        }

        /// <summary>
        /// Reads the logfile and gets first valid logsignature + at least 1 dword after this logsignature
        /// </summary>
        /// <param name="curLine">out the current line</param>
        private IEnumerable<uint> GetFirstValidPacketDwords(
            LdbgParserFileReader reader,
            out string curLine)
        {
            var rawDebugPacket = new List<uint>();

            curLine = string.Empty;
            while (curLine != null)
            {
                // get first valid log signature
                while (curLine != null &&
                       !LineStartsWithValidSignature(curLine))
                {
                    curLine = reader.ReadLine();
                }

                if (LineStartsWithValidSignature(curLine) || curLine == null)
                {
                    // read debugPacket
                    var dwordCount =
                        Convert.ToUInt32(curLine, 16)
                                .GetSize(true);

                    rawDebugPacket.Clear();
                    for (var i = 0U; i != dwordCount + 1; i++)
                    {
                        if (curLine == null || curLine.IsHexString() || curLine.IsNumericString())
                            rawDebugPacket.Add(Convert.ToUInt32(curLine, 16));
                        curLine = reader.ReadLine();
                    }

                    if (LineStartsWithValidSignature(curLine) || curLine == null)
                    {
                        if (dwordCount != 0)
                            return rawDebugPacket;
                    }
                }
            }

            rawDebugPacket.Clear();
            return rawDebugPacket;
        }

        /// <summary>
        /// Gets the debug packet dwords, valid log signature (header dword),
        /// payload dword size, and payload dwords until next valid log signature.
        /// With incomplete dword payload a debug packet gets also appended.
        /// If an payload or logger dword is a valid signature, this debugpacket should be invalid
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="curLine">The current line. This line should be a valid log signature.</param>
        private IEnumerable<uint> GetDebugPacketDwords(
            LdbgParserFileReader reader,
            ref string curLine)
        {
            var debugPacketDwords = new List<uint>
                {Convert.ToUInt32(curLine, 16)};

            // read debug packet size
            var dwordCount =
                Convert.ToUInt32(curLine, 16).GetSize(true);
            curLine = reader.ReadLine();

            
            // no payload expected
            if (dwordCount == 0)
            {
                debugPacketDwords.Clear();
                return debugPacketDwords;
            }

            // invalid packet, end of log or new logger dword
            if (string.IsNullOrEmpty(curLine))
            {
                // invalid DebugPacket
                debugPacketDwords.Clear();
                return debugPacketDwords;
            }

            // read while valid payload is expected and until next valid logsignature or end of payload
            for (var i = 1U; !string.IsNullOrEmpty(curLine) && i <= dwordCount; i++)
            {
                if (curLine.IsHexString() || curLine.IsNumericString())
                    debugPacketDwords.Add(Convert.ToUInt32(curLine, 16));

                // read next payload dword
                curLine = reader.ReadLine();
            }

            return debugPacketDwords;
        }
    }
}
