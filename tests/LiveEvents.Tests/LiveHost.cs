using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Attributes;
using WtfPlugin.Net.Api.Service.Context;
using WtfPlugin.Net.Api.Service.Events.Publisher.Data;
using WtfPlugin.Net.Api.Service.Events.Subscriber.Attributes;

namespace LiveEvents.Tests
{
    /// <summary>
    /// Runs WtfBox.Net from its command with the shipped plugins.json plus ChannelProbe, in a folder of
    /// its own; the ETW stand-in's live sessions read events.jsonl there (TRACEEVENT_SESSION_FILE).
    /// </summary>
    public sealed class LiveHost : IDisposable
    {
        public readonly string Folder = Directory.CreateTempSubdirectory("livehost").FullName;
        public Process Process { get; private set; }
        private readonly StringBuilder m_Output = new StringBuilder();
        private readonly HttpClient m_Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private readonly string m_ApiUri;
        private readonly ManualResetEventSlim m_Started = new ManualResetEventSlim();
        private readonly ManualResetEventSlim m_Exited = new ManualResetEventSlim();

        public LiveHost(int port)
        {
            m_ApiUri = $"http://127.0.0.1:{port}/api/";
            var wtf = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "wtf.json")));
            wtf["gateway"]["port"] = port.ToString();
            File.WriteAllText(Path.Combine(Folder, "wtf.json"), wtf.ToString());
            var plugins = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "plugins.json")));
            ((JArray)plugins["plugins_entries"]).Add(new JObject
            {
                ["plugin_path"] = typeof(ChannelProbe).Assembly.Location,
                ["plugin_types"] = new JArray(typeof(ChannelProbe).FullName)
            });
            File.WriteAllText(Path.Combine(Folder, "plugins.json"), plugins.ToString());
            File.WriteAllText(Path.Combine(Folder, "db.json"), new JObject
            {
                ["temp_output_path"] = Folder,
                ["collectors_current_config"] = new JArray(new JObject { ["deploy_name"] = "hci_collector", ["is_enabled"] = true })
            }.ToString());
            File.WriteAllText(EventsFile, "");

            // Other tests start a host on the shipped port too: wait until it is free, and start
            // again if another one took it first.
            var deadline = DateTime.UtcNow.AddSeconds(180);
            while (true)
            {
                while (!PortIsFree(port) && DateTime.UtcNow < deadline) Thread.Sleep(500);
                Process = Start();
                if (WaitHandle.WaitAny(new[] { m_Started.WaitHandle, m_Exited.WaitHandle }, TimeSpan.FromSeconds(60)) == 0) break;
                if (!Process.HasExited) Process.Kill(true);
                if (DateTime.UtcNow > deadline)
                    throw new TimeoutException("The host did not start:\n" + OutputText);
                m_Exited.Reset();
            }
        }

        private Process Start()
        {
            var startInfo = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                WorkingDirectory = Folder,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            startInfo.Environment["TRACEEVENT_SESSION_FILE"] = EventsFile;
            startInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "WtfBox.Net.dll"));
            startInfo.ArgumentList.Add(Path.Combine(Folder, "wtf.json"));
            startInfo.ArgumentList.Add(Path.Combine(Folder, "plugins.json"));
            var process = new Process { StartInfo = startInfo, EnableRaisingEvents = true };
            process.OutputDataReceived += OnOutput;
            process.ErrorDataReceived += OnOutput;
            process.Exited += (sender, e) => m_Exited.Set();
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        private static bool PortIsFree(int port)
        {
            try
            {
                var listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
                listener.Stop();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public string EventsFile => Path.Combine(Folder, "events.jsonl");

        public string OutputText
        {
            get { lock (m_Output) return m_Output.ToString(); }
        }

        public string Post(string route, string body = "")
        {
            var response = m_Http.PostAsync(m_ApiUri + route, new StringContent(body)).Result;
            var text = response.Content.ReadAsStringAsync().Result;
            if (response.StatusCode != HttpStatusCode.OK)
                throw new HttpRequestException($"{route}: {response.StatusCode} {text}");
            return text;
        }

        /// <summary>
        /// Appends events to the live sessions' file: one JSON line each, as the ETW stand-in reads them.
        /// </summary>
        public void WriteEvents(params JObject[] events) =>
            File.AppendAllLines(EventsFile, events.Select(e => e.ToString(Newtonsoft.Json.Formatting.None)));

        public void Publish(string channel, JObject data) =>
            Post("live_probe/publish", new JObject { ["channel"] = channel, ["data"] = data }.ToString());

        /// <summary>
        /// What ChannelProbe received on the channel so far.
        /// </summary>
        public List<string> Received(string channel) =>
            JArray.Parse(Post("live_probe/received", channel)).Select(t => (string)t).ToList();

        public static bool WaitFor(Func<bool> condition, int seconds = 20) =>
            SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(seconds));

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            if (!Process.HasExited) Process.Kill(true);
            Process.WaitForExit(10000);
            m_Http.Dispose();
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }

        private void OnOutput(object sender, DataReceivedEventArgs e)
        {
            lock (m_Output) m_Output.AppendLine(e.Data);
            if (e.Data?.StartsWith("WtfBox.Net started") == true) m_Started.Set();
        }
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
