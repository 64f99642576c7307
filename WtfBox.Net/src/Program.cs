using System;
using System.Threading;
using Wtf.Net.Api.Configuration.Loader;
using Wtf.Net.Api.Configuration.Plugin;
using Wtf.Net.Api.Configuration.Wtf;
using Wtf.Net.Api.Host;

namespace Wtf.Net
{
    /// <summary>
    /// WtfBox.Net &lt;wtf config json&gt; &lt;plugins json&gt;: runs the plug-in host until Ctrl+C.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var wtfConfiguration = args.Length == 2
                ? WtfConfigurationLoader<WtfConfiguration>.CreateNew().GetConfigurationFromJson(args[0]) : null;
            var pluginConfiguration = args.Length == 2
                ? WtfConfigurationLoader<WtfPluginConfiguration>.CreateNew().GetConfigurationFromJson(args[1]) : null;
            if (wtfConfiguration == null || pluginConfiguration == null)
            {
                Console.Error.WriteLine("Usage: WtfBox.Net <wtf config json> <plugins json> (both must exist and be valid).");
                return 1;
            }

            var host = WtfHost.CreateNew(
                new WtfFileConfiguration { WtfConfiguration = wtfConfiguration, ConfigFilePath = args[0] },
                pluginConfiguration);
            using (var stopRequested = new ManualResetEventSlim())
            {
                Console.CancelKeyPress += (sender, eventArgs) =>
                {
                    eventArgs.Cancel = true;
                    stopRequested.Set();
                };
                host.Start();
                Console.WriteLine("WtfBox.Net started; press Ctrl+C to stop.");
                stopRequested.Wait();
                host.Stop();
            }

            return 0;
        }
    }
}
