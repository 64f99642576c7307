namespace Etw.Core.DataCollector.EtwApiImp.RealTime.Proxy.Consumer
{
    /// <summary>
    /// Marks the adapter that hands queued live events to the public consumer.
    /// </summary>
    internal interface IRealTimeDataConsumerProxy
    {
    }
}
