using Etw.Core.Api.DataCollector.RealTime.Data;

namespace Etw.Core.Api.DataCollector.RealTime.Consumer
{
    /// <summary>
    /// Provides API for realtime consumer.
    /// </summary>
    public interface IRealTimeDataConsumer
    {
        /// <summary>
        /// Consume event.
        /// </summary>
        /// <param name="data"></param>
        void ConsumeData(IRealTimeData data);
    }
}
