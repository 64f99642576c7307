/*
 * Builds a tree of CRF results, from bus type to direction to traffic type, with a
 * CRFBusStatistics for every BusType value, and fills its leaves from one
 * XvtCrfTrafficGeneratorGet response. BRI and RGI get packet counters for each direction. CNVIO
 * gets bitstream counters and also packet counters, which come from the DPHY header error fields.
 * Parsing overwrites leaf values instead of adding to them. The plus operator builds a third tree
 * whose leaves are the pairwise sums, so results from several responses can be totalled.
 */
using CituInfra.Enums;
using System;
using System.Collections.Generic;
using XvtCommandsDotNetWrapper.WifiCommands;

namespace CituInfra.Statistics.CRF
{
    public class CRFStatistics
    {
        /// <summary>
        /// Get-only, but the dictionary itself stays mutable; the indexer reads it and throws
        /// KeyNotFoundException for a bus that is absent.
        /// </summary>
        public IDictionary<BusType, CRFBusStatistics> Statistics { get; }

        public CRFBusStatistics this[BusType busType] => Statistics[busType];

        /// <summary>
        /// Every BusType value gets an entry, including STEP, which ParseCrfStatistics never
        /// touches, so its leaves stay at zero.
        /// </summary>
        public CRFStatistics()
        {
            Statistics = new Dictionary<BusType, CRFBusStatistics>();

            foreach (var bus in Enum.GetValues<BusType>())
            {
                Statistics.Add(bus, new CRFBusStatistics());
            }
        }

        /// <summary>
        /// Chains to the parameterless constructor first so every leaf exists before parsing writes
        /// into it.
        /// </summary>
        public CRFStatistics(XvtCrfTrafficGeneratorGet crfTrafficData) : this()
        {
            ParseCrfStatistics(crfTrafficData);
        }

        /// <summary>
        /// Writes into the leaves the constructor created; each cast assumes the indexer still
        /// holds a CRFPacketsStatistics or CRFBitstreamStatistics there and throws
        /// InvalidCastException if another type was set. Fields that are not assigned keep their
        /// previous values.
        /// </summary>
        public void ParseCrfStatistics(XvtCrfTrafficGeneratorGet crfTrafficData)
        {
            // BRI and RGI copy six packet counters per direction; PayloadErrors and
            // InjectedPayloadErrors are not set for them.
            var statisticsToChange = (CRFPacketsStatistics)Statistics[BusType.BRI][BusTrafficDirection.MacToCrf][BusTrafficType.Packets];

            statisticsToChange.TransmittedPackets = crfTrafficData.BriMacToCrf.TransmittedPackets;
            statisticsToChange.ReceivedPackets = crfTrafficData.BriMacToCrf.ReceivedPackets;
            statisticsToChange.NonCorrectableErrors = crfTrafficData.BriMacToCrf.NonCorrectableErrors;
            statisticsToChange.CorrectableErrors = crfTrafficData.BriMacToCrf.CorrectableErrors;
            statisticsToChange.InjectedCorrectableErrors = crfTrafficData.BriMacToCrf.InjectedCorrectableErrors;
            statisticsToChange.InjectedNonCorrectableErrors = crfTrafficData.BriMacToCrf.InjectedNonCorrectableErrors;

            // The same local is reused for the opposite direction, mapped the same way from the
            // CRF-to-MAC source.
            statisticsToChange = (CRFPacketsStatistics)Statistics[BusType.BRI][BusTrafficDirection.CrfToMac][BusTrafficType.Packets];

            statisticsToChange.TransmittedPackets = crfTrafficData.BriCrfToMac.TransmittedPackets;
            statisticsToChange.ReceivedPackets = crfTrafficData.BriCrfToMac.ReceivedPackets;
            statisticsToChange.NonCorrectableErrors = crfTrafficData.BriCrfToMac.NonCorrectableErrors;
            statisticsToChange.CorrectableErrors = crfTrafficData.BriCrfToMac.CorrectableErrors;
            statisticsToChange.InjectedCorrectableErrors = crfTrafficData.BriCrfToMac.InjectedCorrectableErrors;
            statisticsToChange.InjectedNonCorrectableErrors = crfTrafficData.BriCrfToMac.InjectedNonCorrectableErrors;

            statisticsToChange = (CRFPacketsStatistics)Statistics[BusType.RGI][BusTrafficDirection.MacToCrf][BusTrafficType.Packets];

            statisticsToChange.TransmittedPackets = crfTrafficData.RgiMacToCrf.TransmittedPackets;
            statisticsToChange.ReceivedPackets = crfTrafficData.RgiMacToCrf.ReceivedPackets;
            statisticsToChange.NonCorrectableErrors = crfTrafficData.RgiMacToCrf.NonCorrectableErrors;
            statisticsToChange.CorrectableErrors = crfTrafficData.RgiMacToCrf.CorrectableErrors;
            statisticsToChange.InjectedCorrectableErrors = crfTrafficData.RgiMacToCrf.InjectedCorrectableErrors;
            statisticsToChange.InjectedNonCorrectableErrors = crfTrafficData.RgiMacToCrf.InjectedNonCorrectableErrors;

            statisticsToChange = (CRFPacketsStatistics)Statistics[BusType.RGI][BusTrafficDirection.CrfToMac][BusTrafficType.Packets];

            statisticsToChange.TransmittedPackets = crfTrafficData.RgiCrfToMac.TransmittedPackets;
            statisticsToChange.ReceivedPackets = crfTrafficData.RgiCrfToMac.ReceivedPackets;
            statisticsToChange.NonCorrectableErrors = crfTrafficData.RgiCrfToMac.NonCorrectableErrors;
            statisticsToChange.CorrectableErrors = crfTrafficData.RgiCrfToMac.CorrectableErrors;
            statisticsToChange.InjectedCorrectableErrors = crfTrafficData.RgiCrfToMac.InjectedCorrectableErrors;
            statisticsToChange.InjectedNonCorrectableErrors = crfTrafficData.RgiCrfToMac.InjectedNonCorrectableErrors;

            // CNVIO bitstream leaves use the DPHY bitstream source; its injected and detected
            // non-correctable counts become InjectedErrors and NumberOfErrors, which feed Ber.
            var bitstreamStatistics = (CRFBitstreamStatistics)Statistics[BusType.CNVIO][BusTrafficDirection.MacToCrf][BusTrafficType.BitStream];
            bitstreamStatistics.TransmittedBursts = crfTrafficData.DphyBitstreamMacToCrf.TransmittedBursts;
            bitstreamStatistics.ReceivedBits = crfTrafficData.DphyBitstreamMacToCrf.ReceivedBits;
            bitstreamStatistics.InjectedErrors = crfTrafficData.DphyBitstreamMacToCrf.InjectedNonCorrectableErrors;
            bitstreamStatistics.NumberOfErrors = crfTrafficData.DphyBitstreamMacToCrf.NonCorrectableErrors;

            bitstreamStatistics = (CRFBitstreamStatistics)Statistics[BusType.CNVIO][BusTrafficDirection.CrfToMac][BusTrafficType.BitStream];
            bitstreamStatistics.TransmittedBursts = crfTrafficData.DphyBitstreamCrfToMac.TransmittedBursts;
            bitstreamStatistics.ReceivedBits = crfTrafficData.DphyBitstreamCrfToMac.ReceivedBits;
            bitstreamStatistics.InjectedErrors = crfTrafficData.DphyBitstreamCrfToMac.InjectedNonCorrectableErrors;
            bitstreamStatistics.NumberOfErrors = crfTrafficData.DphyBitstreamCrfToMac.NonCorrectableErrors;


            // CNVIO packet leaves also take payload error counts and map the header error counters
            // onto the generic correctable and non-correctable fields, so Per and the
            // non-correctable check for CNVIO reflect header errors.
            statisticsToChange = (CRFPacketsStatistics)Statistics[BusType.CNVIO][BusTrafficDirection.MacToCrf][BusTrafficType.Packets];

            statisticsToChange.TransmittedPackets = crfTrafficData.DphyPacketsMacToCrf.TransmittedPackets;
            statisticsToChange.ReceivedPackets = crfTrafficData.DphyPacketsMacToCrf.ReceivedPackets;
            statisticsToChange.PayloadErrors = crfTrafficData.DphyPacketsMacToCrf.PayloadErrors;
            statisticsToChange.InjectedPayloadErrors = crfTrafficData.DphyPacketsMacToCrf.InjectedPayloadErrors;

            statisticsToChange.InjectedNonCorrectableErrors = crfTrafficData.DphyPacketsMacToCrf.InjectedNonCorrectableHeaderErrors;
            statisticsToChange.InjectedCorrectableErrors = crfTrafficData.DphyPacketsMacToCrf.InjectedCorrectableHeaderErrors;
            statisticsToChange.CorrectableErrors = crfTrafficData.DphyPacketsMacToCrf.CorrectableHeaderErrors;
            statisticsToChange.NonCorrectableErrors = crfTrafficData.DphyPacketsMacToCrf.NonCorrectableHeaderErrors;

            statisticsToChange = (CRFPacketsStatistics)Statistics[BusType.CNVIO][BusTrafficDirection.CrfToMac][BusTrafficType.Packets];

            statisticsToChange.TransmittedPackets = crfTrafficData.DphyPacketsCrfToMac.TransmittedPackets;
            statisticsToChange.ReceivedPackets = crfTrafficData.DphyPacketsCrfToMac.ReceivedPackets;
            statisticsToChange.PayloadErrors = crfTrafficData.DphyPacketsCrfToMac.PayloadErrors;
            statisticsToChange.InjectedPayloadErrors = crfTrafficData.DphyPacketsCrfToMac.InjectedPayloadErrors;

            statisticsToChange.InjectedNonCorrectableErrors = crfTrafficData.DphyPacketsCrfToMac.InjectedNonCorrectableHeaderErrors;
            statisticsToChange.InjectedCorrectableErrors = crfTrafficData.DphyPacketsCrfToMac.InjectedCorrectableHeaderErrors;
            statisticsToChange.CorrectableErrors = crfTrafficData.DphyPacketsCrfToMac.CorrectableHeaderErrors;
            statisticsToChange.NonCorrectableErrors = crfTrafficData.DphyPacketsCrfToMac.NonCorrectableHeaderErrors;
        }

        /// <summary>
        /// Returns a new tree; for every bus and direction both traffic types are added leaf by
        /// leaf through the base type's plus operator, and the sums replace the fresh leaves.
        /// </summary>
        public static CRFStatistics operator +(CRFStatistics a, CRFStatistics b)
        {
            var newStatistics = new CRFStatistics();
            // Loops over all enum values rather than the operands' keys, so both operands need an
            // entry for every BusType, as the constructor provides.
            foreach (BusType bus in Enum.GetValues(typeof(BusType)))
            {
                foreach (BusTrafficDirection direction in Enum.GetValues(typeof(BusTrafficDirection)))
                {
                    var aCrfDirectionStatistics = a[bus][direction];
                    var bCrfDirectionStatistics = b[bus][direction];

                    // Packets and BitStream are both summed for every bus, even where only one
                    // kind was parsed; the other leaf then sums zeros.
                    newStatistics[bus][direction][BusTrafficType.Packets] =
                        aCrfDirectionStatistics[BusTrafficType.Packets] +
                        bCrfDirectionStatistics[BusTrafficType.Packets];

                    newStatistics[bus][direction][BusTrafficType.BitStream] =
                        aCrfDirectionStatistics[BusTrafficType.BitStream] +
                        bCrfDirectionStatistics[BusTrafficType.BitStream];
                }
            }
            return newStatistics;
        }
    }
    
}
