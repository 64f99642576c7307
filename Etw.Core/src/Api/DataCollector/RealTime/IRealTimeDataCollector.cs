using System;
using Etw.Core.Api.DataCollector.RealTime.Consumer;

namespace Etw.Core.Api.DataCollector.RealTime
{
    /// <summary>
    /// Provides API for real time data collector.
    /// </summary>
    public interface IRealTimeDataCollector : IDisposable
    {
        /// <summary>
        /// Start collection ETW events in realtime.
        /// </summary>
        void StartCollecting(IRealTimeDataConsumer realTimeDataConsumer);

        /// <summary>
        /// Stop collection ETW events in realtime.
        /// </summary>
        void StopCollecting();
    }
}
