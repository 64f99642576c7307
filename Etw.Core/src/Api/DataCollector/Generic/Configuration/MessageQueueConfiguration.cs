namespace Etw.Core.Api.DataCollector.Generic.Configuration
{
    /// <summary>
    /// Provides information needed to configure blocking collection.
    /// </summary>
    public sealed class MessageQueueConfiguration
    {
        /// <summary>
        /// Default configuration.
        /// </summary>
        internal static readonly MessageQueueConfiguration DefaultQueueConfiguration =
            new MessageQueueConfiguration();

        /// <summary>
        /// Determines if all events in queue should be flushed on Dispose().
        /// </summary>
        public bool FlushAllEventsOnDispose { get; set; } = true;
    }
}
