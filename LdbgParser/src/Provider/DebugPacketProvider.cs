/*
 * Builds packet sequences for each mode and derives statistics from them. Each Get*DebugPackets
 * method reads every input file through its own file reader and lets the mode's list generator
 * turn it into packets with one shared parser. It then merges the results, sorts them by Timestamp
 * and numbers them from 1. The sorted sequence is returned inside a container that also keeps the
 * parser and configuration, and the time span and type-count helpers accept any of those
 * sequences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LdbgParser.FileAccess;
using LdbgParser.Packets;
using LdbgParser.Packets.Attributes;
using LdbgParser.Packets.Auxiliary.AuxiliaryPackets;
using LdbgParser.Packets.Auxiliary.ListGenerator;
using LdbgParser.Packets.Mfuart.ListGenerator;
using LdbgParser.Packets.Mfuart.MfuartPackets;
using LdbgParser.Packets.Wifi.ListGenerator;
using LdbgParser.Packets.Wifi.WifiPackets;
using LdbgParser.Parsers;
using LdbgParser.Provider.DebugPacketContainers;

namespace LdbgParser.Provider
{
    public class DebugPacketProvider : ILdbgDebugPacketProvider
    {
        /// <summary>
        /// The only way to get an instance, since the constructor is private; each call returns a
        /// new provider.
        /// </summary>
        public static ILdbgDebugPacketProvider CreateNew()
        {
            return new DebugPacketProvider();
        }

        private DebugPacketProvider()
        {
        }

        /// <summary>
        /// Empty InputFiles yields an empty container. Packets of all files are merged before
        /// sorting, so the order is by Timestamp across files, not file by file.
        /// </summary>
        public IEnumerable<IMfuartDebugPacket> GetMfuartDebugPackets(ContextConfiguration contextConfiguration)
        {
            var packets = new List<IMfuartDebugPacket>();
            var debugPacketListGenerator = new MfuartDebugPacketListGenerator();
            var mfuartParser = new MfuartParser();

            foreach (var inputFile in contextConfiguration.InputFiles)
            {
                // Each file gets a reader with a fresh GUID string as its second argument,
                // disposed before the next file is opened.
                using (var fileReader = new LdbgParserFileReader(inputFile, Guid.NewGuid().ToString()))
                {
                    packets.AddRange(debugPacketListGenerator.GenerateDebugPacketsList(fileReader, mfuartParser,
                      contextConfiguration));
                }
            }

            // OrderBy is stable, so packets with equal timestamps keep file order and then
            // generation order. The same holds each time the deferred sort reruns, which keeps
            // PacketIndex in step with later enumerations.
            var sortedPackets = packets.OrderBy(packet => packet.Timestamp);
            // 1-based: the earliest packet gets 1, the next 2, and so on.
            uint index = 1;

            foreach (var packet in sortedPackets)
            {
                packet.PacketIndex = index;
                index++;
            }

            return new MfuartDebugPacketContainer(sortedPackets, contextConfiguration, mfuartParser);
        }

        public IEnumerable<IWifiDebugPacket> GetWifiDebugPackets(ContextConfiguration contextConfiguration)
        {
            var packets = new List<IWifiDebugPacket>();
            var debugPacketListGenerator = new WifiDebugPacketListGenerator();
            var wifiParser = new WifiParser();

            foreach (var inputFile in contextConfiguration.InputFiles)
            {
                using (var fileReader = new LdbgParserFileReader(inputFile, Guid.NewGuid().ToString()))
                {
                    // Only the Wifi path preprocesses the reader, and it does so before packets
                    // are generated from it.
                    Preprocessor.Run(fileReader, contextConfiguration);
                    packets.AddRange(debugPacketListGenerator.GenerateDebugPacketsList(fileReader, wifiParser,
                        contextConfiguration));
                }
            }

            var sortedPackets = packets.OrderBy(packet => packet.Timestamp);
            uint index = 1;

            foreach (var packet in sortedPackets)
            {
                packet.PacketIndex = index;
                index++;
            }

            return new WifiDebugPacketContainer(sortedPackets, contextConfiguration, wifiParser);
        }

        /// <summary>
        /// Same steps as GetMfuartDebugPackets for the Auxiliary generator and parser.
        /// </summary>
        public IEnumerable<IAuxiliaryDebugPacket> GetAuxiliaryDebugPackets(ContextConfiguration contextConfiguration)
        {
            var packets = new List<IAuxiliaryDebugPacket>();
            var debugPacketListGenerator = new AuxiliaryDebugPacketListGenerator();
            var auxiliaryParser = new AuxiliaryParser();

            foreach (var inputFile in contextConfiguration.InputFiles)
            {
                using (var fileReader = new LdbgParserFileReader(inputFile, Guid.NewGuid().ToString()))
                {
                    packets.AddRange(debugPacketListGenerator.GenerateDebugPacketsList(fileReader, auxiliaryParser,
                      contextConfiguration));
                }
            }

            var sortedPackets = packets.OrderBy(packet => packet.Timestamp);
            uint index = 1;

            foreach (var packet in sortedPackets)
            {
                packet.PacketIndex = index;
                index++;
            }

            return new AuxiliaryDebugPacketContainer(sortedPackets, contextConfiguration, auxiliaryParser);
        }

        /// <summary>
        /// Start is the first packet with HasTimestamp in sequence order, end is the last; either
        /// stays 0 if no packet qualifies. E.g. start 1,000,000,000 and end 3,500,000,000 give
        /// 2,500,000,000 / 10^9 = 2.5.
        /// </summary>
        public double GetDebugPacketsTimeSpan(IEnumerable<IDebugPacket> debugPackets)
        {
            uint startTimestamp = 0;
            uint endTimestamp = 0;

            foreach (var packet in debugPackets)
            {
                if (packet.HasTimestamp)
                {
                    startTimestamp = packet.Timestamp;
                    break;
                }
            }

            // The sequence is materialised here to walk it backwards by index.
            var debugPacketArray = debugPackets.ToArray();

            for (int i = debugPacketArray.Length - 1; i >= 0; i--)
            {
                if (debugPacketArray[i].HasTimestamp)
                {
                    endTimestamp = debugPacketArray[i].Timestamp;
                    break;
                }
            }

            // The subtraction is in uint, so an end below start wraps to a large value in the
            // default unchecked context; for the Timestamp-sorted sequences above, end is not
            // below start.
            return (endTimestamp - startTimestamp) / Math.Pow(10, 9);
        }

        public Dictionary<string, int> GetMfuartPacketTypeCounterDict(IEnumerable<IMfuartDebugPacket> debugPackets)
        {
            return GetDebugPacketTypeCounterDict(debugPackets);
        }

        public Dictionary<string, int> GetWifiPacketTypeCounterDict(IEnumerable<IWifiDebugPacket> debugPackets)
        {
            return GetDebugPacketTypeCounterDict(debugPackets);
        }

        public Dictionary<string, int> GetAuxiliaryPacketTypeCounterDict(IEnumerable<IAuxiliaryDebugPacket> debugPackets)
        {
            return GetDebugPacketTypeCounterDict(debugPackets);
        }

        /// <summary>
        /// Counts packets by the Name of the PacketDataAttribute on each packet's runtime class;
        /// classes without the attribute or with an empty Name are skipped. E.g. two packets named
        /// X and one named Y give {X: 2, Y: 1}.
        /// </summary>
        private Dictionary<string, int> GetDebugPacketTypeCounterDict(IEnumerable<IDebugPacket> debugPackets)
        {
            var packetTypeCounterDict = new Dictionary<string, int>();
            foreach (var debugPacket in debugPackets)
            {
                var type = debugPacket.GetType().GetCustomAttribute<PacketDataAttribute>()?.Name;

                if (!string.IsNullOrEmpty(type))
                {
                    if (!packetTypeCounterDict.ContainsKey(type))
                    {
                        packetTypeCounterDict[type] = 0;
                    }
                    packetTypeCounterDict[type]++;
                }
            }

            return packetTypeCounterDict;
        }
    }
}
