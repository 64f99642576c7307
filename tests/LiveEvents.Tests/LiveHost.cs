using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using WtfHost.Tests;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Attributes;
using WtfPlugin.Net.Api.Service.Context;
using WtfPlugin.Net.Api.Service.Events.Publisher.Data;
using WtfPlugin.Net.Api.Service.Events.Subscriber.Attributes;

namespace LiveEvents.Tests
{
    /// <summary>
    /// The host (HostProcess) with the shipped plugins.json plus ChannelProbe, in a folder of its own;
    /// the ETW stand-in's live sessions read events.jsonl there (TRACEEVENT_SESSION_FILE), the WinRT
    /// device stand-in windows-devices.txt (WINDOWS_DEVICES_FILE).
    /// </summary>
    public sealed class LiveHost : HostProcess
    {
        public LiveHost(int port)
            : base(port: port, prepare: (folder, environment) =>
            {
                File.WriteAllText(Path.Combine(folder, "db.json"), new JObject
                {
                    ["temp_output_path"] = folder,
                    ["collectors_current_config"] = new JArray(new JObject { ["deploy_name"] = "hci_collector", ["is_enabled"] = true })
                }.ToString());
                File.WriteAllText(Path.Combine(folder, "events.jsonl"), "");
                environment["TRACEEVENT_SESSION_FILE"] = Path.Combine(folder, "events.jsonl");
                environment["WINDOWS_DEVICES_FILE"] = Path.Combine(folder, "windows-devices.txt");
            }, plugins: plugins => ((JArray)plugins["plugins_entries"]).Add(new JObject
            {
                ["plugin_path"] = typeof(ChannelProbe).Assembly.Location,
                ["plugin_types"] = new JArray(typeof(ChannelProbe).FullName)
            }))
        {
        }

        public string EventsFile => Path.Combine(Folder, "events.jsonl");

        /// <summary>
        /// Appends events to the live sessions' file: one JSON line each, as the ETW stand-in reads them.
        /// </summary>
        public void WriteEvents(params JObject[] events) =>
            File.AppendAllLines(EventsFile, events.Select(e => e.ToString(Newtonsoft.Json.Formatting.None)));

        public void Publish(string channel, JObject data) =>
            Call("live_probe/publish", new JObject { ["channel"] = channel, ["data"] = data }.ToString());

        /// <summary>
        /// What ChannelProbe received on the channel so far.
        /// </summary>
        public List<string> Received(string channel) =>
            JArray.Parse(Call("live_probe/received", channel)).Select(t => (string)t).ToList();

        public static bool WaitFor(Func<bool> condition, int seconds = 20) =>
            SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(seconds));
    }

    /// <summary>
    /// A plug-in loaded into the host under test: publishes what the test asks on a channel (nothing in
    /// the product publishes go_online, go_offline or /device/init) and records what the plug-ins
    /// publish on "ws" and "msft_hci_data".
    /// </summary>
    [ServiceBinding("live_probe")]
    internal class ChannelProbe : IWtfService
    {
        private readonly Dictionary<string, List<string>> m_Received = new Dictionary<string, List<string>>();
        private IServiceContext m_Context;

        public void OnServiceBind(IServiceContext serviceContext) => m_Context = serviceContext;

        public void Dispose()
        {
        }

        [ServiceEndPointUrl("publish")]
        internal string Publish(JObject request)
        {
            m_Context.Publisher.PublishEvent(new PublishEventData<JObject>
                { EventChannelName = (string)request["channel"], Data = (JObject)request["data"] });
            return "published";
        }

        [ServiceEndPointUrl("received")]
        internal List<string> Received(string channel)
        {
            lock (m_Received) return m_Received.TryGetValue(channel, out var list) ? list.ToList() : new List<string>();
        }

        [SubscribeChannel("ws")]
        internal void OnWs(JObject data) => Record("ws", data.ToString(Newtonsoft.Json.Formatting.None));

        [SubscribeChannel("msft_hci_data")]
        internal void OnHciData(string data) => Record("msft_hci_data", data);

        private void Record(string channel, string data)
        {
            lock (m_Received)
            {
                if (!m_Received.TryGetValue(channel, out var list)) m_Received[channel] = list = new List<string>();
                list.Add(data);
            }
        }
    }
}
