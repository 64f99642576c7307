/*
 * Holds one STEP direction's results: a StepPacketsStatistics for Lfsr and another for Mpbr,
 * reached through the indexer, plus a histogram array that starts as 16 zeros.
 */
using CituInfra.Enums;
using System.Collections.Generic;

namespace CituInfra.Statistics.STEP
{
    public class StepBusTrafficDirectionStatistics
    {
        public const int NUMBER_OF_HISTOGRAMS = 16;

        private IDictionary<BusTrafficTypeStep, StepStatisticsBase> _statistics;

        private uint[] _histograms;

        /// <summary>
        /// The setter swaps the reference, so after parsing this is the array taken from the
        /// response, at whatever length it has, and callers share that array rather than a copy.
        /// </summary>
        public uint[] Histograms
        {
            get => _histograms;
            set => _histograms = value;
        }


        public StepStatisticsBase this[BusTrafficTypeStep trafficType]
        {
            get => _statistics[trafficType];
            set => _statistics[trafficType] = value;
        }

        public StepBusTrafficDirectionStatistics()
        {
            _statistics = new Dictionary<BusTrafficTypeStep, StepStatisticsBase>
            {
                [BusTrafficTypeStep.Lfsr] = new StepPacketsStatistics(),
                [BusTrafficTypeStep.Mpbr] = new StepPacketsStatistics()
            };
            
            Histograms = new uint[NUMBER_OF_HISTOGRAMS];
        }
    }

}
