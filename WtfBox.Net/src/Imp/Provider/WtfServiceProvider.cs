using System;
using Wtf.Net.Adapter;
using Wtf.Net.Imp.Proxy;
using WtfPlugin.Net.Api.Service.Provider;
using WtfPlugin.Net.Api.Service.Provider.Configuration;
using WtfPlugin.Net.Api.Service.Proxy;

namespace Wtf.Net.Imp.Provider
{
    /// <summary>
    /// Finds a service by its name in the runtime; null when no service of that name is deployed.
    /// </summary>
    internal class WtfServiceProvider : IWtfServiceProvider
    {
        private readonly IntPtr m_WtfNativeHandle;

        internal WtfServiceProvider(IntPtr wtfNativeHandle) => m_WtfNativeHandle = wtfNativeHandle;

        /// <summary>
        /// The name is checked with the runtime first, and a proxy is built only for a service that
        /// resolves.
        /// </summary>
        public IWtfServiceProxy GetService(ref ServiceProviderConfiguration configuration) =>
            WtfNativeAdapter.ResolveActor(m_WtfNativeHandle, configuration.ServiceName)
                ? new WtfServiceProxy(m_WtfNativeHandle, configuration.ServiceName)
                : null;

        public TRetType GetService<TRetType>(string serviceName) where TRetType : class
        {
            var configuration = new ServiceProviderConfiguration { ServiceName = serviceName };
            // A resolved service whose proxy is not a TRetType also yields null, so null alone
            // does not prove the service is missing.
            return GetService(ref configuration) as TRetType;
        }
    }
}
