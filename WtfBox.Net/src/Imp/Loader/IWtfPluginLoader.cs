/*
 * Contract for loading services from the configured plugins, with a settable logger and a
 * disposable lifetime.
 */
using System;
using System.Collections.Generic;
using Wtf.Net.Api.Configuration.Plugin;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Logger;

namespace Wtf.Net.Imp.Loader
{
    internal interface IWtfPluginLoader : IDisposable
    {
        void SetLogger(ILogger logger);

        IEnumerable<IWtfService> LoadAllPlugins(WtfPluginConfiguration configuration);
    }
}
