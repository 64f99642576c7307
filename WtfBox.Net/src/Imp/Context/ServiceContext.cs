/*
 * Bundles the logger, service provider, publisher, subscriber and service container exposed to
 * services.
 */
using WtfPlugin.Net.Api.Service.Container;
using WtfPlugin.Net.Api.Service.Context;
using WtfPlugin.Net.Api.Service.Events.Publisher;
using WtfPlugin.Net.Api.Service.Events.Subscriber;
using WtfPlugin.Net.Api.Service.Logger;
using WtfPlugin.Net.Api.Service.Provider;

namespace Wtf.Net.Imp.Context
{
    internal class ServiceContext : IServiceContext
    {
        /// <summary>
        /// Setters are internal, so only this assembly fills these properties; null! only silences
        /// warnings, and each property reads null until it is assigned.
        /// </summary>
        public ILogger Logger { get; internal set; } = null!;
        public IWtfServiceProvider ServiceProvider { get; internal set; } = null!;
        public IPublisher Publisher { get; internal set; } = null!;
        public ISubscriber Subscriber { get; internal set; } = null!;
        public IWtfServiceContainer ServiceContainer { get; internal set; } = null!;
    }
}
