/*
 * Writes parsed debug packets to output files, either as a text report or as JSON. Each public
 * print method first checks that the packets arrive as the matching container type, because the
 * container carries the configuration and parser that printing needs. The text path first writes a
 * metadata header. That header holds dev-trace build info and the key=value header copied from the
 * first input file. The packets are then ordered, missing timestamps are filled, and each valid
 * packet goes to its own string builder through PrintPacket. For Wifi packets the header scan also
 * yields a wrap-around flag, which chooses how the packets are ordered.
 */
using LdbgParser.FileAccess;
using LdbgParser.Packets;
using LdbgParser.Provider.DebugPacketContainers;
using LdbgParser.Printers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Types.Extensions.String;
using LdbgParser.Packets.Wifi.WifiPackets;
using LdbgParser.Packets.Mfuart.MfuartPackets;
using LdbgParser.Packets.Auxiliary.AuxiliaryPackets;

namespace LdbgParser.Printer
{
    public class DebugPacketPrinter : IDebugPacketPrinter
    {
        private readonly List<string> m_AuxInfoFileList = new List<string> { "aux_info.lst", "aux_info_lmac.lst", "aux_info_umac.lst" };

        /// <summary>
        /// The constructor is private, so instances come only from here.
        /// </summary>
        public static IDebugPacketPrinter CreateNew()
        {
            return new DebugPacketPrinter();
        }

        private DebugPacketPrinter() { }

        /// <summary>
        /// Throws ArgumentException unless the sequence is a WifiDebugPacketContainer. Only this
        /// path passes the wrap-around flag on, so Wifi packets use the wrap-aware
        /// PrintDebugPackets overload.
        /// </summary>
        public void PrintWifiDebugPackets(IEnumerable<IWifiDebugPacket> debugPackets)
        {
            if (!(debugPackets is WifiDebugPacketContainer))
            {
                throw new ArgumentException("Invalid parameter");
            }

            var debugPacketContainer = (WifiDebugPacketContainer) debugPackets;
            using (var fileWriter = new LdbgParserFileWriter(debugPacketContainer.ContextConfiguration.OutputFile))
            {
                var textWriter = fileWriter.TextWriter;
                var isLogWrappedAround = CopyInputFileHeader(textWriter, debugPacketContainer.ContextConfiguration);
                PrintDebugPackets(fileWriter, debugPacketContainer.ContextConfiguration, debugPacketContainer.Parser, isLogWrappedAround, debugPackets);
            }
        }

        public void PrintJsonWifiDebugPackets(IEnumerable<IWifiDebugPacket> debugPackets)
        {
            PrintJsonDebugPackets(debugPackets);
        }

        /// <summary>
        /// Shared JSON path for all three packet kinds: requires a DebugPacketContainer&lt;T&gt;
        /// and serializes the container itself with default JsonSerializer settings.
        /// </summary>
        private void PrintJsonDebugPackets<T>(IEnumerable<T> debugPackets) where T : IDebugPacket
        {
            if (!(debugPackets is DebugPacketContainer<T>))
            {
                throw new ArgumentException("Invalid parameter");
            }

            // Replaces the configured extension, e.g. out.txt becomes out.sysmon.json.
            using (var fileWriter = new LdbgParserFileWriter(Path.ChangeExtension(((DebugPacketContainer<T>)debugPackets).ContextConfiguration.OutputFile, ".sysmon.json")))
            {
                var jsonSerializer = new JsonSerializer();
                jsonSerializer.Serialize(fileWriter.TextWriter, debugPackets);
            }
        }


        /// <summary>
        /// Same flow as the Wifi method, but the wrap-around result is discarded, so these packets
        /// use the overload that fills leading missing timestamps.
        /// </summary>
        public void PrintMfuartDebugPackets(IEnumerable<IMfuartDebugPacket> debugPackets)
        {
            if (!(debugPackets is MfuartDebugPacketContainer))
            {
                throw new ArgumentException("Invalid parameter");
            }

            var debugPacketContainer = (MfuartDebugPacketContainer)debugPackets;
            using (var fileWriter = new LdbgParserFileWriter(debugPacketContainer.ContextConfiguration.OutputFile))
            {
                var textWriter = fileWriter.TextWriter;
                CopyInputFileHeader(textWriter, debugPacketContainer.ContextConfiguration);
                PrintDebugPackets(fileWriter, debugPacketContainer.ContextConfiguration, debugPacketContainer.Parser, debugPackets);
            }
        }

        public void PrintJsonMfuartDebugPackets(IEnumerable<IMfuartDebugPacket> debugPackets)
        {
            PrintJsonDebugPackets(debugPackets);
        }


        public void PrintAuxiliaryDebugPackets(IEnumerable<IAuxiliaryDebugPacket> debugPackets)
        {
            if (!(debugPackets is AuxiliaryDebugPacketContainer))
            {
                throw new ArgumentException("Invalid parameter");
            }

            var debugPacketContainer = (AuxiliaryDebugPacketContainer)debugPackets;
            using (var fileWriter = new LdbgParserFileWriter(debugPacketContainer.ContextConfiguration.OutputFile))
            {
                var textWriter = fileWriter.TextWriter;
                CopyInputFileHeader(textWriter, debugPacketContainer.ContextConfiguration);
                PrintDebugPackets(fileWriter, debugPacketContainer.ContextConfiguration, debugPacketContainer.Parser, debugPackets);
            }
        }

        public void PrintJsonAuxiliaryDebugPackets(IEnumerable<IAuxiliaryDebugPacket> debugPackets)
        {
            PrintJsonDebugPackets(debugPackets);
        }

        /// <summary>
        /// Returns the wrap-around flag. It starts true and is ANDed with IsLogWrappedAround for
        /// each copied line, so one header line reading wrapsCnt = 0x00000000 makes it false; with
        /// no such line it stays true.
        /// </summary>
        private bool CopyInputFileHeader(TextWriter textWriter, ContextConfiguration contextConfiguration)
        {
            var result = true;

            textWriter.WriteLine("Parser MetaData: ");
            textWriter.WriteLine("DEV_TRACE_FOLDER = " + contextConfiguration.DevtracePath);

            CopyDevTraceInfo(textWriter, contextConfiguration);

            // Only the first input file is read. Lines are copied while they contain '=' or are
            // empty; the first other line, or end of file, ends the header and is not written.
            using (var fileReader = new LdbgParserFileReader(contextConfiguration.InputFiles.First(), ""))
            {
                var line = fileReader.ReadLine();
                textWriter.WriteLine("Dump MetaData: ");

                while (line != null && (line.Contains("=") || line.Equals("")))
                {
                    result &= IsLogWrappedAround(line);
                    textWriter.WriteLine(line);
                    line = fileReader.ReadLine();
                }
                return result;
            }
        }

        /// <summary>
        /// Each item is written only when its key line is found; a blank line always closes the
        /// block.
        /// </summary>
        private void CopyDevTraceInfo(TextWriter textWriter, ContextConfiguration contextConfiguration)
        {
            string versionMinorLine;
            if (ExtractFromDevTrace("#define VERSION_MINOR", "version.h", out versionMinorLine, contextConfiguration.DevtracePath))
            {
                // Keeps the rest of the line, e.g. '#define VERSION_MINOR 123' becomes
                // 'CHANGE_LIST = 123'.
                versionMinorLine = versionMinorLine.Replace("#define VERSION_MINOR", "CHANGE_LIST =");
                textWriter.WriteLine(versionMinorLine);
            }
            string streamNameLine;
            if (ExtractFromDevTrace("#define STREAM_NAME", "version.h", out streamNameLine, contextConfiguration.DevtracePath))
            {
                streamNameLine = streamNameLine.Replace("#define STREAM_NAME", "STREAM_NAME =");
                textWriter.WriteLine(streamNameLine);
            }
            foreach (string item in m_AuxInfoFileList)
            {
                string buildCfgLine;
                if (ExtractFromDevTrace("@BUILD_CFG", item, out buildCfgLine, contextConfiguration.DevtracePath))
                {
                    // Drops everything before BUILD_CFG, including the leading @.
                    buildCfgLine = buildCfgLine.Substring(buildCfgLine.IndexOf("BUILD_CFG", StringComparison.Ordinal));
                    textWriter.WriteLine(buildCfgLine);
                    break;
                }
            }
            textWriter.WriteLine("");
        }

        /// <summary>
        /// Returns true with the first line of devtracePath/file that contains keyLine; on a
        /// missing file or no match it returns false and result is empty.
        /// </summary>
        private bool ExtractFromDevTrace(string keyLine, string file, out string result, string devtracePath)
        {
            result = string.Empty;
            string filePath = Path.Combine(devtracePath, file).AlignFilePathToLongPath();
            if (!File.Exists(filePath))
            {
                return false;
            }
            using (StreamReader streamReader = new StreamReader(filePath))
            {
                string line = streamReader.ReadLine();
                while (line != null)
                {
                    if (line.Contains(keyLine))
                    {
                        result = line;
                        return true;
                    }
                    line = streamReader.ReadLine();
                }
                return false;
            }
        }

        /// <summary>
        /// Returns false only when the captured hex text is exactly 00000000; 0x0, 0x00000001 or a
        /// line without the pattern all return true.
        /// </summary>
        private bool IsLogWrappedAround(string line)
        {
            var result = true;
            var match = Regex.Match(line, @"wrapsCnt = 0x([\da-fA-F]*)");
            if (match.Success && match.Groups[1].Value.Equals("00000000"))
            {
                result = false;
            }
            return result;
        }


        /// <summary>
        /// Order for Mfuart and Auxiliary packets stays as input, numbered from 1. Packets before
        /// the first timestamped one take its timestamp; later untimestamped packets take
        /// lastKnownTimeStamp, which only the leading fill sets, so it is 0 if no valid leading
        /// packet existed. Example: [A none, B none, C 0x100, D none] prints A and B at 0x100, then
        /// C, then D at 0x100.
        /// </summary>
        private void PrintDebugPackets(LdbgParserFileWriter ldbgParserFileWriter, ContextConfiguration contextConfiguration, Parsers.IParser parser, IEnumerable<IDebugPacket> debugPackets)
        {
            var curIndex = 1;
            var printInfo = new PacketStringBuilderInfo
            {
                Config = contextConfiguration,
                Parser = parser
            };

            var missingTimeStampPackets = debugPackets.TakeWhile(packet => !packet.HasTimestamp).ToList();
            var debugPacketsList = debugPackets.ToList();

            var lastKnownTimeStamp = 0U;

            var skipCount = 0;
            // If every packet lacks a timestamp, skipCount stays 0 and all of them go through the
            // second pass with 0.
            if (missingTimeStampPackets.Count < debugPacketsList.Count)
            {
                // Skips the whole leading run, invalid samples included, so no leading packet
                // prints twice.
                skipCount = missingTimeStampPackets.Count;

                missingTimeStampPackets
                    .Where(debugPacket => debugPacket.ValidSample)
                    .ToList().ForEach(
                        debugPacket =>
                        {
                            // The filled timestamp is written back onto the packet objects.
                            debugPacket.HasTimestamp = true;
                            debugPacket.Timestamp = lastKnownTimeStamp = debugPacketsList[missingTimeStampPackets.Count].Timestamp;
                            printInfo.Debugpacket = debugPacket;
                            PrintPacket(curIndex++, ldbgParserFileWriter.TextWriter, printInfo);
                        });
            }

            debugPacketsList
                .Skip(skipCount)
                .Where(debugPacket => debugPacket.ValidSample)
                .ToList().ForEach(
                    debugPacket =>
                    {
                        if (!debugPacket.HasTimestamp)
                        {
                            debugPacket.HasTimestamp = true;
                            debugPacket.Timestamp = lastKnownTimeStamp;
                        }
                        printInfo.Debugpacket = debugPacket;
                        PrintPacket(curIndex++, ldbgParserFileWriter.TextWriter, printInfo);
                    });
        }
        /// <summary>
        /// Order for Wifi packets, chosen by the wrap-around flag and IsSelfSync. Each printed
        /// packet also sets LastKnownTimestamp to its own timestamp.
        /// </summary>
        private void PrintDebugPackets(LdbgParserFileWriter ldbgParserFileWriter, ContextConfiguration contextConfiguration, Parsers.IParser parser, bool isLogWrappedAround, IEnumerable<IDebugPacket> debugPackets)
        {
            var debugPacketsList = debugPackets.ToList();
            var curIndex = 1;
            var printInfo = new PacketStringBuilderInfo
            {
                Config = contextConfiguration,
                Parser = parser
            };

            // Not wrapped: packets before the first timestamped one get its Timestamp
            // (HasTimestamp unchanged), then valid samples print in input order.
            if (!isLogWrappedAround)
            {
                var firstPacketWithTimestamp = 0;
                for (; firstPacketWithTimestamp < debugPacketsList.Count; firstPacketWithTimestamp++)
                {
                    if (debugPacketsList[firstPacketWithTimestamp].HasTimestamp)
                    {
                        break;
                    }
                }
                if (firstPacketWithTimestamp < debugPacketsList.Count)
                {
                    var firstPacketIndex = firstPacketWithTimestamp;
                    var firstTimestamp = debugPacketsList[firstPacketIndex].Timestamp;

                    if (firstPacketIndex > 0)
                    {
                        for (firstPacketWithTimestamp = 0; firstPacketWithTimestamp < firstPacketIndex; firstPacketWithTimestamp++)
                        {
                            debugPacketsList[firstPacketWithTimestamp].Timestamp = firstTimestamp;
                        }
                    }
                }

                foreach (var debugPacket in debugPacketsList)
                {
                    if (debugPacket.ValidSample)
                    {
                        printInfo.Debugpacket = debugPacket;
                        printInfo.LastKnownTimestamp = debugPacket.Timestamp;

                        PrintPacket(curIndex++, ldbgParserFileWriter.TextWriter, printInfo);
                    }
                }
                return;
            }

            // Wrapped without self-sync: valid samples print in input order, timestamps untouched.
            if (!contextConfiguration.IsSelfSync)
            {
                foreach (var debugPacket in debugPacketsList)
                {
                    if (debugPacket.ValidSample)
                    {
                        printInfo.Debugpacket = debugPacket;
                        printInfo.LastKnownTimestamp = debugPacket.Timestamp;

                        PrintPacket(curIndex++, ldbgParserFileWriter.TextWriter, printInfo);
                    }

                }
                return;
            }

            // Wrapped and self-synced: printing starts at the first packet with the smallest
            // nonzero timestamp. Timestamps [0x50, 0x60, 0x10, 0x20] give index 2, so the order is
            // 2, 3, 0, 1; if all are 0 the start stays at 0.
            var firstPacketWithMinTimestamp = 0;
            var minTimestamp = uint.MaxValue;
            for (var packetIndex = 0; packetIndex < debugPacketsList.Count; packetIndex++)
            {
                if (debugPacketsList[packetIndex].Timestamp != 0 && (debugPacketsList[packetIndex].Timestamp < minTimestamp))
                {
                    minTimestamp = debugPacketsList[packetIndex].Timestamp;
                    firstPacketWithMinTimestamp = packetIndex;
                }
            }

            // Carries the latest timestamp seen in print order, from the end of the list into the
            // front part.
            var lastKnownTimestamp = debugPacketsList[firstPacketWithMinTimestamp].Timestamp;
            for (var packetIndex = firstPacketWithMinTimestamp; packetIndex < debugPacketsList.Count; packetIndex++)
            {
                if (debugPacketsList[packetIndex].ValidSample)
                {
                    if (!debugPacketsList[packetIndex].HasTimestamp)
                    {
                        debugPacketsList[packetIndex].Timestamp = lastKnownTimestamp;
                        debugPacketsList[packetIndex].HasTimestamp = true;
                    }
                    else
                    {
                        lastKnownTimestamp = debugPacketsList[packetIndex].Timestamp;
                    }

                    printInfo.Debugpacket = debugPacketsList[packetIndex];
                    printInfo.LastKnownTimestamp = debugPacketsList[packetIndex].Timestamp;

                    PrintPacket(curIndex++, ldbgParserFileWriter.TextWriter, printInfo);
                }
            }

            // Front part before the minimum; here the fill runs for invalid samples too, but only
            // valid ones print.
            for (var packetIndex = 0; packetIndex < firstPacketWithMinTimestamp; packetIndex++)
            {
                if (!debugPacketsList[packetIndex].HasTimestamp)
                {
                    debugPacketsList[packetIndex].Timestamp = lastKnownTimestamp;
                    debugPacketsList[packetIndex].HasTimestamp = true;
                }
                else
                {
                    lastKnownTimestamp = debugPacketsList[packetIndex].Timestamp;
                }

                if (debugPacketsList[packetIndex].ValidSample)
                {
                    printInfo.Debugpacket = debugPacketsList[packetIndex];
                    printInfo.LastKnownTimestamp = debugPacketsList[packetIndex].Timestamp;

                    PrintPacket(curIndex++, ldbgParserFileWriter.TextWriter, printInfo);
                }
            }

        }

        /// <summary>
        /// Index is padded to 6 characters, to 7 when it has 6 digits so a space still follows, and
        /// unpadded from 7 digits: 42 gives '42' plus 4 spaces, 123456 gives '123456 '.
        /// </summary>
        private void PrintPacket(int index, TextWriter textWriter, PacketStringBuilderInfo packetStringBuilderInfo)
        {
            var indexText = index.ToString();
            var len = indexText.Length < 6 ? 6 : indexText.Length == 6 ? 7 : indexText.Length;
            textWriter.Write((indexText.PadRight(len)) ?? "");

            var packetString = packetStringBuilderInfo.Debugpacket.DebugpacketStringbuilder.GetDebugPacketString(packetStringBuilderInfo);

            // Empty or null builder output is replaced by an error line with the event id in hex.
            textWriter.Write(!string.IsNullOrEmpty(packetString)
                    ? packetString
                    : $"Error parsing data for eventId: 0x{packetStringBuilderInfo.Debugpacket.EventId:x}.");

            textWriter.WriteLine();
            textWriter.Flush();
        }
    }
}
