/*
 * Adapts a real-time consumer to the message queue's consumer interface, so the queue's consumer
 * thread can hand each dequeued item to it. Each item is forwarded unchanged to the wrapped
 * consumer.
 */
using Etw.Core.Api.DataCollector.RealTime.Consumer;
using Etw.Core.Api.DataCollector.RealTime.Data;
using Etw.Core.MessageQueue.API;

namespace Etw.Core.DataCollector.EtwApiImp.RealTime.Proxy.Consumer
{
    class RealTimeDataConsumerProxy: IRealTimeDataConsumerProxy, IMessageQueueDataConsumer<IRealTimeData>
    {
        private readonly IRealTimeDataConsumer m_LiveDataConsumer;

        internal RealTimeDataConsumerProxy(IRealTimeDataConsumer liveDataConsumer)
        {
            m_LiveDataConsumer = liveDataConsumer;
        }

        public void ConsumeData(IRealTimeData item)
        {
            m_LiveDataConsumer.ConsumeData(item);
        }
    }
}
