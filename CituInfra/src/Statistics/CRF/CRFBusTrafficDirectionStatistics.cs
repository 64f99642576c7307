/*
 * Keeps one direction's statistics by traffic type, starting with a packets object and a bitstream
 * object; other code casts these entries to those concrete types, so a value set through the
 * indexer must keep that pairing.
 */
using CituInfra.Enums;
using System.Collections.Generic;

namespace CituInfra.Statistics.CRF
{
    public class CRFBusTrafficDirectionStatistics
    {
        public IDictionary<BusTrafficType, CRFStatisticsBase> _statistics;

        public CRFStatisticsBase this[BusTrafficType trafficType]
        {
            get => _statistics[trafficType];
            set => _statistics[trafficType] = value;
        }

        public CRFBusTrafficDirectionStatistics()
        {
            // Only Packets and BitStream are added here; reading any other key throws
            // KeyNotFoundException.
            _statistics = new Dictionary<BusTrafficType, CRFStatisticsBase>
            {
                [BusTrafficType.Packets] = new CRFPacketsStatistics(),
                [BusTrafficType.BitStream] = new CRFBitstreamStatistics()
            };
        }
    }
}
