using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Wtf.Net.Api.Configuration.Loader;
using Wtf.Net.Api.Configuration.Plugin;
using Wtf.Net.Api.Configuration.Wtf;
using Wtf.Net.Imp.Container;
using Wtf.Net.Imp.Loader;
using Wtf.Net.Imp.Native.Actor;
using Wtf.Net.Imp.Native.Wtf;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Events.Publisher.Data;
using WtfPlugin.Net.Api.Service.Logger;
using Xunit;

namespace WtfHost.Tests
{
    public class EventTests
    {
        [Fact]
        public void EventPublishedOnAChannelReachesEverySubscriber()
        {
            var folder = Directory.CreateTempSubdirectory("wtfevent").FullName;
            var wtf = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "wtf.json")));
            wtf["gateway"]["port"] = HostProcess.FreePort().ToString();
            var wtfPath = Path.Combine(folder, "wtf.json");
            File.WriteAllText(wtfPath, wtf.ToString());
            var plugins = WtfConfigurationLoader<WtfPluginConfiguration>.CreateNew()
                .GetConfigurationFromJson(Path.Combine(AppContext.BaseDirectory, "plugins.json"));
            var nativeProxy = new RecordingNativeProxy();
            var host = Wtf.Net.Api.Host.WtfHost.CreateNew(
                new WtfFileConfiguration { ConfigFilePath = wtfPath, WtfConfiguration = wtf.ToObject<WtfConfiguration>() },
                plugins, WtfPluginLoader.CreateNew(), nativeProxy);
            host.Start();
            try
            {
                // One more actor on the same runtime, created the way the host creates a plug-in's actor,
                // publishes like 005 and 034 do and also subscribes through its ISubscriber.
                var service = WtfPluginLoader.CreateNew().LoadAllPlugins(plugins).First(s => s.GetType().Name == "DbService");
                var publisher = NativeActorProxy.CreateNew(nativeProxy.Handle, service, nativeProxy.Logger,
                    new WtfServiceContainer(Array.Empty<IWtfService>()));
                var received = new TaskCompletionSource<JObject>();
                publisher.SubscribeToEvent<JObject>("another_day", data => received.TrySetResult(data));

                publisher.PublishEvent(new PublishEventData<JObject>
                    { EventChannelName = "another_day", Data = new JObject { ["day"] = 2 } });

                Assert.True(received.Task.Wait(TimeSpan.FromSeconds(10)));
                Assert.Equal(2, (int)received.Task.Result["day"]);
                // PcwService's [SubscribeChannel("another_day")] method logs this line.
                Assert.True(SpinWait.SpinUntil(() => nativeProxy.Messages.Contains("AnotherDay PcwService"),
                    TimeSpan.FromSeconds(10)));
            }
            finally
            {
                host.Stop();
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// The real runtime proxy, keeping its handle and what the services log.
        /// </summary>
        private sealed class RecordingNativeProxy : IWtfNativeProxy, ILogger
        {
            private readonly WtfNativeProxy m_NativeProxy = new WtfNativeProxy();
            internal readonly ConcurrentQueue<string> Messages = new ConcurrentQueue<string>();
            internal IntPtr Handle;

            public ILogger Logger => this;

            public nint StartWtf(string wtfConfigFilePath) => Handle = m_NativeProxy.StartWtf(wtfConfigFilePath);

            public void StopWtf() => m_NativeProxy.StopWtf();

            public void Dispose() => m_NativeProxy.Dispose();

            public void Debug(string message, int callStackDepth = 0) => Messages.Enqueue(message);

            public void Info(string message, int callStackDepth = 0) => Messages.Enqueue(message);

            public void Error(string message, int callStackDepth = 0) => Messages.Enqueue(message);

            public void Error(Exception exception) => Messages.Enqueue(exception.ToString());
        }
    }
}
