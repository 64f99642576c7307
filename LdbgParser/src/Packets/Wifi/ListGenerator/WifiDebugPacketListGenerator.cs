/*
 * Splits the text of a debug dump into packets and builds a list of Wi-Fi debug-packet objects
 * with timestamps filled in. GenerateDebugPacketsList first reads the leading non-hex lines to
 * learn whether trace-arbiter mode is on; that mode adds one dword to every packet's length. It
 * then searches for the first packet whose length checks out. From there it cuts each later packet
 * starting at the header line where the previous step stopped, hands the dwords to the factory,
 * and skips to the next valid header. The current line is passed to every helper by ref, so each
 * helper starts where the previous one left off.
 */
using LdbgParser.FileAccess;
using LdbgParser.Packets.Wifi.WifiPackets;
using LdbgParser.Packets.Wifi.Factory;
using LdbgParser.Parsers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Types.Extensions.String;

namespace LdbgParser.Packets.Wifi.ListGenerator
{
    /// <summary>
    /// TDD 0.3 - Wifi specific generator of a list of debug-packets.
    /// </summary>
    internal class WifiDebugPacketListGenerator : IWifiDebugPacketListGenerator
    {
        private const int LmacErrorLogMaxSize = 43;
        private const string TraceArbiterHeaderIndication = @"Debug_Source=TraceArbiter";
        private const uint LdbgHeaderSignature = 0xeec;
        private const uint Ldbg2HeaderSignature = 0xeeb;

        /// <summary>
        /// A line counts as a header only if it parses as hex, its signature is 0xeec (or 0xeeb as
        /// well when CDB is supported), and its size field is at most 43.
        /// </summary>
        private bool LineStartsWithValidSignature(string curLine, bool isCdbSupported)
        {
            if (curLine == null || !curLine.IsHexString())
            {
                return false;
            }

            uint header = Convert.ToUInt32(curLine, 16);

            return IsValidHeaderPrefix() && IsValidData();

            bool IsValidHeaderPrefix()
            {
                uint currentSignature = header.GetSignature();
                if (isCdbSupported)
                {
                    return currentSignature == LdbgHeaderSignature || currentSignature == Ldbg2HeaderSignature;
                }

                return currentSignature == LdbgHeaderSignature;   // Ignore Errors.
            }

            bool IsValidData()
            {
                return header.GetSize(true) <= WifiDebugPacketListGenerator.LmacErrorLogMaxSize;
            }
        }

        /// <summary>
        /// Returns the packets in file order. lastKnownTimestamp holds the latest non-zero
        /// timestamp, which later packets that lack one inherit.
        /// </summary>
        public IEnumerable<IWifiDebugPacket> GenerateDebugPacketsList(LdbgParserFileReader reader, WifiParser parser, ContextConfiguration config)
        {
            uint lastKnownTimestamp = 0;
            var result = new List<IWifiDebugPacket>();
            WifiDebugPacketFactory debugPacketFactory = new WifiDebugPacketFactory();

            bool isSupportTraceArbiter = IsSupportTraceArbiterCheck(reader, out string curLine);

            // The first packet gets a stricter search that also checks the line just after it; see
            // GetFirstValidPacketDwords.
            IEnumerable<uint> firstValidPacketsDwords = GetFirstValidPacketDwords(reader, config.IsCdbSupported, isSupportTraceArbiter, ref curLine);
            var debugPacketInfo = new DebugPacketInfo
            {
                RawDebugPacket = firstValidPacketsDwords.ToArray(), IsSupportTraceArbiter = isSupportTraceArbiter, Parser = parser, Config = config, LastKnownTimestamp = lastKnownTimestamp
            };
            IWifiDebugPacket debugPacket = debugPacketFactory.CreateDebugPacket(debugPacketInfo);

            if (debugPacket != null)
            {
                result.Add(debugPacket);

                if (debugPacket.HasTimestamp)
                {
                    lastKnownTimestamp = debugPacket.Timestamp;
                }
            }

            // curLine is a valid header at the start of each pass, because
            // GetFirstValidPacketDwords returns only on one or at end of file, and the skip loop
            // at the bottom keeps it that way.
            while (curLine != null)
            {
                IEnumerable<uint> packetsDwords = GetDebugPacketDwords(reader, config, isSupportTraceArbiter, ref curLine).ToArray();
                
                debugPacketInfo = new DebugPacketInfo
                {
                    RawDebugPacket = packetsDwords.ToArray(), Parser = parser, Config = config, IsSupportTraceArbiter = isSupportTraceArbiter, LastKnownTimestamp = lastKnownTimestamp
                };

                debugPacket = debugPacketFactory.CreateDebugPacket(debugPacketInfo);
                if (debugPacket != null)
                {
                    // Back-fill example: packets A and B arrive without timestamps and get 0, then
                    // C arrives with timestamp 500, so A and B are set to 500. A timestamped
                    // packet whose value is 0 leaves lastKnownTimestamp at 0, so the next
                    // timestamped packet back-fills again, that packet included.
                    if (debugPacket.HasTimestamp && lastKnownTimestamp == 0)
                    {
                        uint timestamp = debugPacket.Timestamp;
                        foreach (IWifiDebugPacket packet in result)
                        {
                            packet.HasTimestamp = true;
                            packet.Timestamp = timestamp;
                            packet.SetFieldsTimeStamp(timestamp);
                        }
                    }

                    if (debugPacket.HasTimestamp)
                    {
                        if (debugPacket.Timestamp != 0)
                        {
                            lastKnownTimestamp = debugPacket.Timestamp;
                        }
                        else
                        {
                            debugPacket.Timestamp = lastKnownTimestamp;
                            debugPacket.SetFieldsTimeStamp(lastKnownTimestamp);
                        }
                    }
                    else
                    {
                        debugPacket.Timestamp = lastKnownTimestamp;
                        debugPacket.SetFieldsTimeStamp(lastKnownTimestamp);
                    }

                    result.Add(debugPacket);
                }

                // Skips lines, empty ones included, until the next valid header or the end of the file.
                while (curLine != null && !LineStartsWithValidSignature(curLine, config.IsCdbSupported)) // EOF Check
                {
                    curLine = reader.ReadLine();
                }
            }

            return result;
        }

        /// <summary>
        /// Looks for the first header with a non-zero size whose packet is followed directly by
        /// another header or by end of file. A candidate that fails is dropped and the scan
        /// restarts from the line where it stopped. Returns the header dword plus its data dwords.
        /// </summary>
        private IEnumerable<uint> GetFirstValidPacketDwords(LdbgParserFileReader reader, bool isCdbSupported, bool isTraceArbiter, ref string curLine)
        {
            var result = new List<uint>();

            curLine ??= string.Empty;
            while (curLine != null)
            {
                while (curLine != null && !LineStartsWithValidSignature(curLine, isCdbSupported))
                {
                    curLine = reader.ReadLine();
                }

                uint size = Convert.ToUInt32(curLine,16).GetSize(true);

                // Trace-arbiter mode carries one extra dword per packet, so a size of 2 reads 3
                // data lines and the size is never 0 in that mode.
                if (isTraceArbiter) { size++;}

                result.Clear();
                // Reads the header plus size data lines. Lines that are neither hex nor numeric
                // are consumed without being stored, so the result can be shorter than size + 1.
                for (uint i = 0; i != size + 1; i++)
                {
                    if (curLine == null || curLine.IsHexString() || curLine.IsNumericString())
                        result.Add(Convert.ToUInt32(curLine, 16));
                    curLine = reader.ReadLine();
                }

                if (LineStartsWithValidSignature(curLine,isCdbSupported) || curLine == null)
                {
                    if (size != 0)
                    {
                        return result;
                    }
                }
            }

            result.Clear(); // No valid packet found
            return result;
        }


        /// <summary>
        /// Cuts one packet starting at the header in curLine and leaves curLine on the first line
        /// not consumed. Returns an empty list, which the factory turns into no packet, for an
        /// "EEC5CE" header, for a zero size, and for a header followed directly by an empty line,
        /// end of file or another header.
        /// </summary>
        private IEnumerable<uint> GetDebugPacketDwords(LdbgParserFileReader reader, ContextConfiguration config, bool isSupportTraceArbiter, ref string curLine)
        {
            var result = new List<uint> { Convert.ToUInt32(curLine, 16) };
            // These headers yield no packet; the reader moves past the header and any empty lines
            // after it, and the main loop's skip loop finds the next header.
            if (curLine.StartsWith("EEC5CE", StringComparison.OrdinalIgnoreCase))
            {
                curLine = reader.ReadLine();
                while (curLine != null && string.IsNullOrEmpty(curLine) && !LineStartsWithValidSignature(curLine, config.IsCdbSupported))
                {
                    curLine = reader.ReadLine();
                }
                result.Clear();
                return result;
            }
            // For example, a header whose low 7 bits are 3 reads up to 3 data lines, or 4 in
            // trace-arbiter mode.
            uint dataSize = (Convert.ToUInt32(curLine, 16) & 0x7f) + (isSupportTraceArbiter ? (uint)1 : 0);  // Take lower 7 bits and add 1 for trace arbiter
            curLine = reader.ReadLine();


            if (dataSize == 0)      // Check is packet with no data
            {
                result.Clear();
                return result;
            }

            if (string.IsNullOrEmpty(curLine) || LineStartsWithValidSignature(curLine,config.IsCdbSupported))         //EOF check
            {
                result.Clear();
                return result;
            }

            for (uint i = 1; i <= dataSize; i++)
            {
                // Collection stops early at an empty line or end of file. It also stops at a new
                // header, unless IsUmacWaActive is set, in which case header-like lines are read
                // as data.
                if (string.IsNullOrEmpty(curLine) || (!config.IsUmacWaActive && LineStartsWithValidSignature(curLine, config.IsCdbSupported)))    // EOF Check
                {
                    break;
                }

                if (curLine.IsHexString() || curLine.IsNumericString())
                {
                    uint data = Convert.ToUInt32(curLine, 16);
                    result.Add(data);
                }
                curLine = reader.ReadLine();
            }

            return result;
        }

        /// <summary>
        /// Reads lines until the first one that is hex or numeric; trace-arbiter mode is on if any
        /// line before it matches "Debug_Source=TraceArbiter". curLine is left on that first data
        /// line, or null.
        /// </summary>
        private bool IsSupportTraceArbiterCheck(LdbgParserFileReader reader, out string curLine)
        {
            bool isSupportTraceArbiter = false;
            curLine = reader.ReadLine();

            while (curLine != null && (!curLine.IsHexString() && !curLine.IsNumericString()))
            {
                if (Regex.IsMatch(curLine, TraceArbiterHeaderIndication))
                {
                    isSupportTraceArbiter = true;
                }
                curLine = reader.ReadLine();
            }

            return isSupportTraceArbiter;
        }
    }
}
