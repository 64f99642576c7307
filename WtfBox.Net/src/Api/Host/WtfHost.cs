using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security;
using Wtf.Net.Api.Configuration.Plugin;
using Wtf.Net.Api.Configuration.Wtf;
using Wtf.Net.Imp.Container;
using Wtf.Net.Imp.Loader;
using Wtf.Net.Imp.Native.Actor;
using Wtf.Net.Imp.Native.Wtf;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Container;
using WtfPlugin.Net.Api.Service.Logger;

namespace Wtf.Net.Api.Host
{
    /// <summary>
    /// Starts the native runtime, wraps each loaded plugin service as an actor and deploys it; Stop
    /// undoes this in reverse.
    /// </summary>
    public class WtfHost : IWtfHost
    {
        /// <summary>
        /// Static lock, so Start and Stop are serialized across every host instance in the process.
        /// </summary>
        private static readonly object SyncObject;
        private bool IsInitialized;

        private readonly List<INativeActorProxy> m_NativeActorProxies;
        private readonly IWtfNativeProxy m_NativeProxy;
        private readonly WtfFileConfiguration m_WtfFileConfiguration;
        private readonly WtfPluginConfiguration m_PluginConfiguration;
        private readonly IWtfPluginLoader m_PluginLoader;

        static WtfHost()
        {
            SyncObject = new object();
        }

        public static IWtfHost CreateNew(WtfFileConfiguration wtfFileConfiguration,
            WtfPluginConfiguration pluginConfiguration)
            => CreateNew(wtfFileConfiguration, pluginConfiguration, WtfPluginLoader.CreateNew(),
                new WtfNativeProxy());

        internal static IWtfHost CreateNew(WtfFileConfiguration wtfFileConfiguration,
            WtfPluginConfiguration pluginConfiguration, IWtfPluginLoader pluginLoader, IWtfNativeProxy wtfNativeProxy)
            => new WtfHost(wtfFileConfiguration, pluginConfiguration, pluginLoader, wtfNativeProxy);

        internal WtfHost(WtfFileConfiguration wtfFileConfiguration, WtfPluginConfiguration pluginConfiguration,
            IWtfPluginLoader pluginLoader,
            IWtfNativeProxy wtfNativeProxy)
        {
            m_NativeProxy = wtfNativeProxy;
            m_WtfFileConfiguration = wtfFileConfiguration;
            m_PluginConfiguration = pluginConfiguration;
            m_PluginLoader = pluginLoader;
            m_NativeActorProxies = new List<INativeActorProxy>();

            IsInitialized = false;
        }

        [SecurityCritical]
        [HandleProcessCorruptedStateExceptions]
        public void Start()
        {
            lock (SyncObject)
            {
                var nativeStarted = false;
                try
                {
                    // A second Start while running is a no-op.
                    if (IsInitialized) return;

                    // Hooked before the native start so an unload during startup still reaches
                    // Stop once IsInitialized is set.
                    AppDomain.CurrentDomain.DomainUnload += CurrentAppDomainUnload;
                    // The handle returned here is shared by every actor proxy created below.
                    var nativeHandle = m_NativeProxy.StartWtf(m_WtfFileConfiguration.ConfigFilePath);
                    nativeStarted = true;
                    // The logger is taken after StartWtf, as it comes from the started native
                    // proxy.
                    m_PluginLoader.SetLogger(m_NativeProxy.Logger);
                    var wtfServices = m_PluginLoader.LoadAllPlugins(m_PluginConfiguration);

                    // wtfServices is enumerated once per service here; a lazily built sequence
                    // would re-run the loading for each enumeration.
                    wtfServices.ToList().ForEach(service =>
                    {
                        // Each service gets a container of all others but itself, e.g. with
                        // services A, B, C, A sees only B and C.
                        var allWithoutThisService = wtfServices
                            .Where(wtfService => wtfService != service).ToList();

                        var actorProxy = CreateActorProxy(nativeHandle, service, m_NativeProxy.Logger,
                            new WtfServiceContainer(allWithoutThisService));

                        // A service whose proxy failed to build is skipped, and the rest still
                        // start.
                        if (actorProxy != null) m_NativeActorProxies.Add(actorProxy);
                    });

                    // Deployment runs only after every proxy exists, and one failed deploy is
                    // logged without stopping the others.
                    m_NativeActorProxies.ForEach(DeployNativeActorProxySafe);
                    // If anything above throws, this stays false, so Stop does nothing and a later
                    // Start runs the whole sequence again.
                    IsInitialized = true;
                }
                catch (Exception)
                {
                    if (nativeStarted)
                    {
                        DisposeSafe(m_PluginLoader);
                        m_NativeActorProxies.ForEach(DisposeSafe);
                        m_NativeActorProxies.Clear();
                        m_NativeProxy.StopWtf();
                    }
                    AppDomain.CurrentDomain.DomainUnload -= CurrentAppDomainUnload;
                    throw;
                }
            }
        }

        public void Stop()
        {
            lock (SyncObject)
            {
                // Stop before Start, or a second Stop, does nothing.
                if (!IsInitialized) return;

                // Plugins are disposed first, then the actor proxies, and the native runtime is
                // stopped last.
                DisposeSafe(m_PluginLoader);
                m_NativeActorProxies.ForEach(DisposeSafe);
                // Cleared so a later Start builds a fresh proxy list.
                m_NativeActorProxies.Clear();
                m_NativeProxy.StopWtf();
                // Unhooked so the unload handler does not hold this host after it stops.
                AppDomain.CurrentDomain.DomainUnload -= CurrentAppDomainUnload;

                IsInitialized = false;
            }
        }

        /// <summary>
        /// Returns null instead of throwing, so one bad service does not stop the others.
        /// </summary>
        private INativeActorProxy? CreateActorProxy(IntPtr wtfNativeHandle, IWtfService wtfService,
            ILogger logger, IWtfServiceContainer wtfServiceContainer)
        {
            try
            {
                return NativeActorProxy.CreateNew(wtfNativeHandle, wtfService, logger, wtfServiceContainer);
            }
            catch (Exception ex)
            {
                m_NativeProxy.Logger?.Error(ex);
                return null;
            }
        }

        private void DeployNativeActorProxySafe(INativeActorProxy nativeActorProxy)
        {
            try
            {
                nativeActorProxy.DeployWtfService();
            }
            catch (Exception ex)
            {
                m_NativeProxy.Logger?.Error(ex);
            }
        }

        private void DisposeSafe(IDisposable? disposable)
        {
            // A using on null skips Dispose, so null is accepted.
            using (disposable)
            {
            }
        }

        /// <summary>
        /// The lock is reentrant, so calling Stop while holding it does not deadlock.
        /// </summary>
        private void CurrentAppDomainUnload(object? sender, EventArgs args)
        {
            lock (SyncObject)
            {
                if (IsInitialized) Stop();
            }
        }
    }
}
