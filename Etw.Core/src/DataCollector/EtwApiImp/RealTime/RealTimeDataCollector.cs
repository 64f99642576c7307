/*
 * Starts and stops real-time collection for one configuration, with at most one collector proxy
 * alive at a time. Starting builds a message queue around the caller's consumer and passes that
 * queue to a new collector proxy, which then starts. Collected items reach the consumer on the
 * queue's own thread. Every public method locks on the instance, so start, stop and dispose calls
 * from different threads do not interleave.
 */
using System;
using Etw.Core.Api.DataCollector.Generic.Configuration;
using Etw.Core.Api.DataCollector.RealTime;
using Etw.Core.Api.DataCollector.RealTime.Consumer;
using Etw.Core.Api.DataCollector.RealTime.Data;
using Etw.Core.DataCollector.EtwApiImp.RealTime.Proxy.Collector;
using Etw.Core.DataCollector.EtwApiImp.RealTime.Proxy.Consumer;
using Etw.Core.MessageQueue.Imp;

namespace Etw.Core.DataCollector.EtwApiImp.RealTime
{
    class RealTimeDataCollector: IRealTimeDataCollector
    {
        private readonly RealTimeDataConfiguration m_RealTimeDataConfiguration;
        private IRealTimeDataCollectorProxy m_RealTimeDataCollectorProxy;

        internal RealTimeDataCollector(RealTimeDataConfiguration realTimeDataConfiguration)
        {
            m_RealTimeDataConfiguration = realTimeDataConfiguration;
        }

        public void Dispose()
        {
            lock (this)
            {
                m_RealTimeDataCollectorProxy?.Dispose();
            }
        }

        public void StartCollecting(IRealTimeDataConsumer realTimeDataConsumer)
        {
            lock (this)
            {
                if (realTimeDataConsumer == null)
                {
                    throw new ArgumentNullException(nameof(realTimeDataConsumer) + " can not be null.");
                }
                
                // The guard only holds while a proxy exists; StopCollecting clears the field, so a
                // later call may start collecting again.
                if (m_RealTimeDataCollectorProxy != null)
                {
                    throw new Exception($"StartCollecting can only be called once.");
                }

                // The queue starts its consumer thread in its constructor, so the consumer must be
                // ready before this runs.
                var realTimeDataConsumerQueue = new MessageQueueGeneric<IRealTimeData>(
                    new RealTimeDataConsumerProxy(realTimeDataConsumer),
                    m_RealTimeDataConfiguration.QueueConfiguration);

                m_RealTimeDataCollectorProxy = new RealTimeDataCollectorProxy(m_RealTimeDataConfiguration,
                    realTimeDataConsumerQueue);
                m_RealTimeDataCollectorProxy.StartCollecting();
            }
            
        }

        public void StopCollecting()
        {
            lock (this)
            {
                m_RealTimeDataCollectorProxy?.StopCollecting();
                // Clearing the field lets Dispose skip the stopped proxy and allows
                // StartCollecting again.
                m_RealTimeDataCollectorProxy = null;
            }
            
        }
    }
}
