using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Wtf.Net.Api.Configuration.Plugin;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Logger;

namespace Wtf.Net.Imp.Loader
{
    /// <summary>
    /// Loads each plugin assembly of the configuration (a relative path is taken from the host's own
    /// folder) and creates each listed IWtfService type through its constructor without
    /// parameters, public or not. An entry that fails is logged and skipped.
    /// </summary>
    internal class WtfPluginLoader : IWtfPluginLoader
    {
        private readonly List<IWtfService> m_WtfServices = new List<IWtfService>();
        private ILogger m_Logger;

        internal static IWtfPluginLoader CreateNew() => new WtfPluginLoader();

        public void SetLogger(ILogger logger) => m_Logger = logger;

        public IEnumerable<IWtfService> LoadAllPlugins(WtfPluginConfiguration configuration)
        {
            // A null configuration or a null entry list loads nothing and returns an empty list.
            foreach (var pluginEntry in configuration?.PluginEntries ?? new List<WtfPluginEntry>())
            {
                try
                {
                    // Path.Combine returns PluginPath unchanged when it is rooted. A load failure
                    // skips the whole entry and all its types.
                    var assembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, pluginEntry.PluginPath));
                    foreach (var typeName in pluginEntry.PluginTypes ?? new List<string>())
                    {
                        try
                        {
                            // Passing true makes an unknown type name throw, so the catch below
                            // skips only that type.
                            var type = assembly.GetType(typeName, true);
                            if (!typeof(IWtfService).IsAssignableFrom(type))
                            {
                                m_Logger?.Error($"{typeName} in {pluginEntry.PluginPath} is not an IWtfService.");
                                continue;
                            }

                            // Passing true lets a non-public constructor be used. A type without a
                            // parameterless constructor throws here and is skipped.
                            m_WtfServices.Add((IWtfService)Activator.CreateInstance(type, true));
                            m_Logger?.Info($"Loaded {typeName} from {pluginEntry.PluginPath}.");
                        }
                        catch (Exception ex)
                        {
                            m_Logger?.Error(ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    m_Logger?.Error(ex);
                }
            }

            // Services pile up across calls, so each call returns every service loaded so far. The
            // copy means Dispose's Clear does not empty a list already handed out.
            return m_WtfServices.ToList();
        }

        public void Dispose()
        {
            foreach (var wtfService in m_WtfServices)
            {
                try
                {
                    // A service that throws while disposing is logged, and the rest are still
                    // disposed.
                    wtfService.Dispose();
                }
                catch (Exception ex)
                {
                    m_Logger?.Error(ex);
                }
            }

            m_WtfServices.Clear();
        }
    }
}
