/*
 * Keeps one CRFBusTrafficDirectionStatistics per BusTrafficDirection value, created up front in
 * the constructor so the indexer's getter finds every defined direction.
 */
using CituInfra.Enums;
using System;
using System.Collections.Generic;

namespace CituInfra.Statistics.CRF
{
    public class CRFBusStatistics
    {
        /// <summary>
        /// Public and replaceable: a dictionary assigned here later skips the constructor's
        /// prefill, and the getter then throws KeyNotFoundException for any missing direction.
        /// </summary>
        public IDictionary<BusTrafficDirection, CRFBusTrafficDirectionStatistics> _statistics;

        public CRFBusTrafficDirectionStatistics this[BusTrafficDirection trafficDirection]
        {
            get => _statistics[trafficDirection];
            set => _statistics[trafficDirection] = value;
        }

        public CRFBusStatistics()
        {
            _statistics = new Dictionary<BusTrafficDirection, CRFBusTrafficDirectionStatistics>();

            foreach (var direction in Enum.GetValues<BusTrafficDirection>())
            {
                _statistics[direction] = new CRFBusTrafficDirectionStatistics();
            }
        }
    }
}
