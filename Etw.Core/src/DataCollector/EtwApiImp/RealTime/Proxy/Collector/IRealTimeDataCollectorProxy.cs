/*
 * Controls a real-time collector through start and stop calls, with disposal through IDisposable.
 */
using System;

namespace Etw.Core.DataCollector.EtwApiImp.RealTime.Proxy.Collector
{
    public interface IRealTimeDataCollectorProxy : IDisposable
    {
        void StartCollecting();
        void StopCollecting();
    }

}
