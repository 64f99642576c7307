namespace Etw.Core.Api.DataCollector.Generic.Configuration
{
    /// <summary>
    /// Provides information needed to configure real time data collector.
    /// </summary>
    public class RealTimeDataConfiguration : GenericDataConfiguration
    {
        /// <summary>
        /// Events queue configuration.
        /// advanced, only set if needed! before use, understand each param 
        /// <see cref="MessageQueueConfiguration"/>
        /// </summary>
        public MessageQueueConfiguration QueueConfiguration { get; } = new MessageQueueConfiguration();
    }
}
