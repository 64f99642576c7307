/*
 * Holds STEP results per direction, with a StepBusTrafficDirectionStatistics created for every
 * BusTrafficDirectionStep value. The response constructor fills only the direction it is given, so
 * the other directions stay at zero. The plus operator combines two instances into a new one whose
 * packet counters are summed per direction and traffic type.
 */
using CituInfra.Enums;
using System;
using System.Collections.Generic;
using XvtCommandsDotNetWrapper.WifiCommands;

namespace CituInfra.Statistics.STEP
{
    public class StepStatistics
    {
        private IDictionary<BusTrafficDirectionStep, StepBusTrafficDirectionStatistics> Statistics { get; }

        public StepBusTrafficDirectionStatistics this[BusTrafficDirectionStep direction] =>
            Statistics[direction];

        public StepStatistics()
        {
            Statistics = new Dictionary<BusTrafficDirectionStep, StepBusTrafficDirectionStatistics>();

            foreach (var direction in Enum.GetValues<BusTrafficDirectionStep>())
            {
                Statistics.Add(direction, new StepBusTrafficDirectionStatistics());
            }
        }

        public StepStatistics(XvtCmdRspMarginStepStatsApiV1 crfTrafficData, BusTrafficDirectionStep direction) : this()
        {
            ParseStepStatistics(crfTrafficData, direction);
        }

        /// <summary>
        /// Lfsr copies the ErrorBits counter, while Mpbr puts BtuErrors into the same ErrorBits
        /// field, so Mpbr's Ber divides that count by the same 1024 bits per packet.
        /// </summary>
        private void ParseStepStatistics(XvtCmdRspMarginStepStatsApiV1 crfTrafficData,
            BusTrafficDirectionStep direction)
        {
            var statisticsToChange = this[direction];

            var lfsrStatistics = (StepPacketsStatistics)statisticsToChange[BusTrafficTypeStep.Lfsr];

            lfsrStatistics.NumberOf16BtuPackets = crfTrafficData.Lfsr.NumOf16BtuPackets;
            lfsrStatistics.ErrorBits = crfTrafficData.Lfsr.ErrorBits;

            var mpbrStatistics = (StepPacketsStatistics)statisticsToChange[BusTrafficTypeStep.Mpbr];

            mpbrStatistics.NumberOf16BtuPackets = crfTrafficData.Mpbr.NumOf16BtuPackets;
            mpbrStatistics.ErrorBits = crfTrafficData.Mpbr.BtuErrors;

            // Stores the response's array by reference, replacing the 16-slot array from the
            // constructor.
            statisticsToChange.Histograms = crfTrafficData.Histograms;
        }

        public static StepStatistics operator +(StepStatistics a, StepStatistics b)
        {
            var newStatistics = new StepStatistics();

            foreach (var direction in Enum.GetValues<BusTrafficDirectionStep>())
            {
                var aDirectionStatistics = a[direction];
                var bDirectionStatistics = b[direction];

                newStatistics[direction][BusTrafficTypeStep.Lfsr] =
                    aDirectionStatistics[BusTrafficTypeStep.Lfsr] + bDirectionStatistics[BusTrafficTypeStep.Lfsr];

                newStatistics[direction][BusTrafficTypeStep.Mpbr] =
                    aDirectionStatistics[BusTrafficTypeStep.Mpbr] + bDirectionStatistics[BusTrafficTypeStep.Mpbr];

                // Histograms are not added: the result takes b's array for each direction, so in a
                // running sum the right-hand operand wins, even when b holds only zeros for a
                // direction it was not built for.
                newStatistics[direction].Histograms = bDirectionStatistics.Histograms;
            }

            return newStatistics;
        }
    }
}
