using LdbgParser.FileAccess;
using LdbgParser.Packets.Mfuart.Factory;
using LdbgParser.Packets.Mfuart.MfuartPackets;
using LdbgParser.Parsers;
using System;
using System.Collections.Generic;
using System.Linq;
using Types.Extensions.String;

namespace LdbgParser.Packets.Mfuart.ListGenerator
{
    internal class MfuartDebugPacketListGenerator : IMfuartDebugPacketListGenerator
    {
        private bool LineStartsWithValidSignature(string curLine)
        {
            if (curLine == null)
                return false;
            if (!curLine.IsHexString())
                return false;

            // Only the 0xEEA signature starts a packet in this stream; non-hex and null lines
            // never do.
            return Convert.ToUInt32(curLine, 16).GetSignature() ==
                   0xEEA;
        }

        public IEnumerable<IMfuartDebugPacket> GenerateDebugPacketsList(
            LdbgParserFileReader reader,
            MfuartParser parser,
            ContextConfiguration config)
        {
            // Zero means no timestamp seen yet; it also triggers back-filling earlier packets once
            // one arrives.
            var lastTimeStampUntilNow = 0U;

            var debugPacketList = new List<IMfuartDebugPacket>();

            IMfuartDebugPacketFactory debugPacketFactory =
                new MfuartDebugPacketFactory();

            // get first valid logsignature + at least 1 dword
            var rawDebugPacket = GetFirstValidPacketDwords(reader, out var curLine);

            var debugPacketInfo = new DebugPacketInfo()
                {RawDebugPacket = rawDebugPacket.ToArray(), Parser = parser, Config = config,
                 LastKnownTimestamp = lastTimeStampUntilNow};
            // The first packet is built outside the loop because it comes from the resync scan
            // rather than the signature read.
            var packet = debugPacketFactory.CreateDebugPacket(debugPacketInfo);

            if (packet != null)
            {
                debugPacketList.Add(packet);

                // refresh current timestamp
                if (packet.HasTimestamp)
                    lastTimeStampUntilNow = packet.Timestamp;
            }

            while (curLine != null)
            {
                // get dwords until next valid log signature
                var debugPacketDwords = GetDebugPacketDwords(reader, ref curLine).ToArray();

                debugPacketInfo = new DebugPacketInfo(){RawDebugPacket = debugPacketDwords, Parser = parser,
                         Config = config, LastKnownTimestamp = lastTimeStampUntilNow};
                packet = debugPacketFactory.CreateDebugPacket(debugPacketInfo);

                // if packet has no valid data, it should be already invalid. But there might be
                // issues with the firmware
                if (packet != null)
                {
                    // The first real timestamp is copied onto every earlier packet, which could
                    // not know it when built.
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
                        // A zero timestamp is treated as missing and replaced by the last known
                        // one, so time never drops back to zero.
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
                }

                if (packet != null) debugPacketList.Add(packet);

                // get next valid logsignature
                while (curLine != null &&
                       !LineStartsWithValidSignature(curLine)
                ) curLine = reader.ReadLine();

                // Only null, meaning end of file, ends the loop; an empty line does not.
                if (curLine == null) break;
            }

            return debugPacketList;
        }

        /// <summary>
        /// Reads the logfile and gets first valid logsignature + at least 1 dword after this logsignature
        /// </summary>
        /// <param name="curLine">out the current line</param>
        private IEnumerable<uint> GetFirstValidPacketDwords(LdbgParserFileReader reader,
                                                            out string curLine)
        {
            var rawDebugPacket = new List<uint>();

            curLine = string.Empty;
            while (curLine != null)
            {
                // get first valid log signature
                while (curLine != null &&
                       !LineStartsWithValidSignature(curLine))
                    curLine = reader.ReadLine();

                // The null check lets end of file fall through to Convert, which returns 0 for
                // null, so dwordCount is the size of 0 and the loop reads once more.
                if (LineStartsWithValidSignature(curLine) || curLine == null)
                {
                    // read debugPacket
                    var dwordCount =
                        Convert.ToUInt32(curLine, 16)
                               .GetSize(true);

                    rawDebugPacket.Clear();
                    // Collects the header plus dwordCount payload words, reading blindly with no
                    // signature checks; a line that is not a number ends the candidate.
                    for (var i = 0U; i != dwordCount + 1; i++)
                    {
                        if (curLine != null && !curLine.IsHexString() && !curLine.IsNumericString())
                            break;
                        rawDebugPacket.Add(Convert.ToUInt32(curLine, 16));
                        curLine = reader.ReadLine();
                    }

                    // Accepted only if the declared length lands exactly on the next signature or
                    // end of file and payload is non-empty; otherwise scanning resumes from the
                    // current line.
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
        private IEnumerable<uint> GetDebugPacketDwords(LdbgParserFileReader reader,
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
                // An empty result makes the factory return null, so header-only packets are
                // dropped.
                debugPacketDwords.Clear();
                return debugPacketDwords;
            }

            // invalid packet, end of log or new logger dword
            if (string.IsNullOrEmpty(curLine) ||
                LineStartsWithValidSignature(curLine))
            {
                // invalid DebugPacket
                debugPacketDwords.Clear();
                return debugPacketDwords;
            }

            // read while valid payload is expected and until next valid logsignature
            for(var i = 1U;!string.IsNullOrEmpty(curLine) && i <= dwordCount; i++)
            {
                // Non-hex lines are skipped but still use up a payload slot, so the packet may
                // come out shorter than declared.
                if (curLine.IsHexString() || curLine.IsNumericString())
                    debugPacketDwords.Add(Convert.ToUInt32(curLine, 16));
                curLine = reader.ReadLine();
            }

            return debugPacketDwords;
        }
    }
}
