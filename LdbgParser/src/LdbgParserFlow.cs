/*
 * Runs one parsing pass per mode and packs the outcome into an LdbgParserResult. Each method
 * creates a fresh provider, gathers the mode's packets from the configured inputs, hands them to a
 * fresh printer and then reads statistics back from the same packet sequence. The text flows count
 * packet types and valid and invalid samples, and catch every exception into the result. The JSON
 * flows only set the time span and let exceptions reach the caller. The packet sequence is a
 * container over a deferred sort, so each Any or Count call walks and re-sorts the gathered list
 * again.
 */
using System;
using System.Linq;
using LdbgParser.Printer;
using LdbgParser.Provider;
using LdbgParser.Provider.DebugPacketContainers;

namespace LdbgParser
{
    internal class LdbgParserFlow
    {
        /// <summary>
        /// Text flow for Wifi. An empty input still ends with IsSuccessful = true and a message.
        /// Any exception ends with IsSuccessful = false, keeps the exception and leaves the
        /// counters at 0.
        /// </summary>
        internal LdbgParserResult RunWifiFlow(ContextConfiguration contextConfiguration)
        {
            LdbgParserResult ldbgParserResult = new LdbgParserResult();

            try
            {
                ILdbgDebugPacketProvider packetProvider = DebugPacketProvider.CreateNew();
                var debugPackets = packetProvider.GetWifiDebugPackets(contextConfiguration);
                // Counted before the empty check, so an empty run returns an empty dictionary
                // rather than null, and GetStats then prints only the time span line.
                ldbgParserResult.PacketTypeCountDict = packetProvider.GetWifiPacketTypeCounterDict(debugPackets);

                if (!debugPackets.Any())
                {
                    ldbgParserResult.Message = "No debug packets found\nMake sure the input is valid";
                    ldbgParserResult.IsSuccessful = true;
                    return ldbgParserResult;
                }

                // Printing comes before the statistics, so an exception from the printer skips the
                // counters and lands in the catch block.
                DebugPacketPrinter.CreateNew().PrintWifiDebugPackets(debugPackets);
                // Every packet lands in exactly one of the two counts, so ValidSamples +
                // InvalidSamples equals the packet count.
                ldbgParserResult.ValidSamples = debugPackets.Count(packet => packet.ValidSample);
                ldbgParserResult.InvalidSamples = debugPackets.Count(packet => !packet.ValidSample);
                // Uses the first and last timestamped packets of the sorted sequence; see
                // GetDebugPacketsTimeSpan.
                ldbgParserResult.TimeSpan = packetProvider.GetDebugPacketsTimeSpan(debugPackets);
                ldbgParserResult.IsSuccessful = true;
            }
            catch (Exception ex)
            {
                ldbgParserResult.Exception = ex;
                ldbgParserResult.IsSuccessful = false;
                ldbgParserResult.Message = $"Exception thrown";
            }

            return ldbgParserResult;
        }

        /// <summary>
        /// Same steps as RunWifiFlow with the Mfuart provider and printer calls; Run has already
        /// tagged OutputFile with _mfu before this starts.
        /// </summary>
        internal LdbgParserResult RunMfuartFlow(ContextConfiguration contextConfiguration)
        {
            LdbgParserResult ldbgParserResult = new LdbgParserResult();

            try
            {
                ILdbgDebugPacketProvider packetProvider = DebugPacketProvider.CreateNew();
                var debugPackets = packetProvider.GetMfuartDebugPackets(contextConfiguration);
                ldbgParserResult.PacketTypeCountDict = packetProvider.GetMfuartPacketTypeCounterDict(debugPackets);

                if (!debugPackets.Any())
                {
                    ldbgParserResult.Message = "No debug packets found\nMake sure the input is valid";
                    ldbgParserResult.IsSuccessful = true;
                    return ldbgParserResult;
                }

                DebugPacketPrinter.CreateNew().PrintMfuartDebugPackets(debugPackets);
                ldbgParserResult.ValidSamples = debugPackets.Count(packet => packet.ValidSample);
                ldbgParserResult.InvalidSamples = debugPackets.Count(packet => !packet.ValidSample);
                ldbgParserResult.TimeSpan = packetProvider.GetDebugPacketsTimeSpan(debugPackets);
                ldbgParserResult.IsSuccessful = true;
            }
            catch (Exception ex)
            {
                ldbgParserResult.Exception = ex;
                ldbgParserResult.IsSuccessful = false;
                ldbgParserResult.Message = $"Exception thrown";
            }

            return ldbgParserResult;
        }

        /// <summary>
        /// Same steps as RunWifiFlow with the Auxiliary calls; Run has already tagged OutputFile
        /// with _aux.
        /// </summary>
        internal LdbgParserResult RunAuxiliaryFlow(ContextConfiguration contextConfiguration)
        {
            LdbgParserResult ldbgParserResult = new LdbgParserResult();

            try
            {
                ILdbgDebugPacketProvider packetProvider = DebugPacketProvider.CreateNew();
                var debugPackets = packetProvider.GetAuxiliaryDebugPackets(contextConfiguration);
                ldbgParserResult.PacketTypeCountDict = packetProvider.GetAuxiliaryPacketTypeCounterDict(debugPackets);

                if (!debugPackets.Any())
                {
                    ldbgParserResult.Message = "No debug packets found\nMake sure the input is valid";
                    ldbgParserResult.IsSuccessful = true;
                    return ldbgParserResult;
                }

                DebugPacketPrinter.CreateNew().PrintAuxiliaryDebugPackets(debugPackets);
                ldbgParserResult.ValidSamples = debugPackets.Count(packet => packet.ValidSample);
                ldbgParserResult.InvalidSamples = debugPackets.Count(packet => !packet.ValidSample);
                ldbgParserResult.TimeSpan = packetProvider.GetDebugPacketsTimeSpan(debugPackets);
                ldbgParserResult.IsSuccessful = true;
            }
            catch (Exception ex)
            {
                ldbgParserResult.Exception = ex;
                ldbgParserResult.IsSuccessful = false;
                ldbgParserResult.Message = $"Exception thrown";
            }

            return ldbgParserResult;
        }

        /// <summary>
        /// JSON flow for Wifi. It has no try block, so provider or printer exceptions propagate
        /// out, and PacketTypeCountDict and the sample counters are never filled.
        /// </summary>
        internal LdbgParserResult RunWifiJsonFlow(ContextConfiguration contextConfiguration)
        {
            LdbgParserResult ldbgParserResult = new LdbgParserResult();
            ILdbgDebugPacketProvider packetProvider = DebugPacketProvider.CreateNew();
            var debugPackets = packetProvider.GetWifiDebugPackets(contextConfiguration);
            // The printer runs before the empty check, so it is called even when there are no
            // packets.
            DebugPacketPrinter.CreateNew().PrintJsonWifiDebugPackets(debugPackets);

            // Unlike the text flows, no packets counts as a failure here.
            if (!debugPackets.Any())
            {
                ldbgParserResult.Message = "No debug packets found\nMake sure the input is valid";
                ldbgParserResult.IsSuccessful = false;
                return ldbgParserResult;
            }

            ldbgParserResult.TimeSpan = packetProvider.GetDebugPacketsTimeSpan(debugPackets);
            ldbgParserResult.IsSuccessful = true;
            return ldbgParserResult;
        }

        /// <summary>
        /// Mirrors RunWifiJsonFlow with the Mfuart provider and printer calls.
        /// </summary>
        internal LdbgParserResult RunMfuartJsonFlow(ContextConfiguration contextConfiguration)
        {
            LdbgParserResult ldbgParserResult = new LdbgParserResult();
            ILdbgDebugPacketProvider packetProvider = DebugPacketProvider.CreateNew();
            var debugPackets = packetProvider.GetMfuartDebugPackets(contextConfiguration);
            DebugPacketPrinter.CreateNew().PrintJsonMfuartDebugPackets(debugPackets);

            if (!debugPackets.Any())
            {
                ldbgParserResult.Message = "No debug packets found\nMake sure the input is valid";
                ldbgParserResult.IsSuccessful = false;
                return ldbgParserResult;
            }

            ldbgParserResult.TimeSpan = packetProvider.GetDebugPacketsTimeSpan(debugPackets);
            ldbgParserResult.IsSuccessful = true;
            return ldbgParserResult;
        }

        /// <summary>
        /// Mirrors RunWifiJsonFlow with the Auxiliary provider and printer calls.
        /// </summary>
        internal LdbgParserResult RunAuxiliaryJsonFlow(ContextConfiguration contextConfiguration)
        {
            LdbgParserResult ldbgParserResult = new LdbgParserResult();
            ILdbgDebugPacketProvider packetProvider = DebugPacketProvider.CreateNew();
            var debugPackets = packetProvider.GetAuxiliaryDebugPackets(contextConfiguration);
            DebugPacketPrinter.CreateNew().PrintJsonAuxiliaryDebugPackets(debugPackets);

            if (!debugPackets.Any())
            {
                ldbgParserResult.Message = "No debug packets found\nMake sure the input is valid";
                ldbgParserResult.IsSuccessful = false;
                return ldbgParserResult;
            }

            ldbgParserResult.TimeSpan = packetProvider.GetDebugPacketsTimeSpan(debugPackets);
            ldbgParserResult.IsSuccessful = true;
            return ldbgParserResult;
        }
    }
}
