/*
 * Bundles the logger, publisher, subscriber and service container and provider that components
 * such as ParseEvent receive.
 */
namespace TrinityContext
{
    public interface IServiceContext
    {
        ILogger Logger { get; }
        IPublisher Publisher { get; }
        IWtfServiceContainer ServiceContainer { get; }
        IWtfServiceProvider ServiceProvider { get; }
        ISubscriber Subscriber { get; }
    }
}
