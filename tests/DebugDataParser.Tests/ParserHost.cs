using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace DebugDataParser.Tests
{
    /// <summary>
    /// Runs WtfBox.Net from its command (dotnet WtfBox.Net.dll wtf.json plugins.json) with the shipped
    /// plugins.json and wtf.json on a free loopback port, working in the given folder, which is also
    /// its temp folder (TMPDIR), so the parser's db and downloads land in it. The WLAN adapter and
    /// Artifactory stand-ins are named through the environment.
    /// </summary>
    internal sealed class ParserHost : IDisposable
    {
        private readonly StringBuilder m_Output = new StringBuilder();
        private readonly Process m_Process;
        private readonly HttpClient m_Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private readonly string m_ApiUri;
        private readonly ManualResetEventSlim m_Started = new ManualResetEventSlim();

        internal ParserHost(string folder, IDictionary<string, string> environment)
        {
            var port = FreePort();
            m_ApiUri = $"http://127.0.0.1:{port}/api/";
            var wtf = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "wtf.json")));
            wtf["gateway"]["port"] = port.ToString();
            File.WriteAllText(Path.Combine(folder, "wtf.json"), wtf.ToString());

            var startInfo = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                WorkingDirectory = folder,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            startInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "WtfBox.Net.dll"));
            startInfo.ArgumentList.Add(Path.Combine(folder, "wtf.json"));
            startInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "plugins.json"));
            startInfo.Environment["TMPDIR"] = folder;
            foreach (var variable in environment)
                startInfo.Environment[variable.Key] = variable.Value;
            m_Process = new Process { StartInfo = startInfo };
            m_Process.OutputDataReceived += OnOutput;
            m_Process.ErrorDataReceived += OnOutput;
            m_Process.Start();
            m_Process.BeginOutputReadLine();
            m_Process.BeginErrorReadLine();
            if (!m_Started.Wait(TimeSpan.FromSeconds(60)))
                throw new TimeoutException("The host did not start:\n" + OutputText);
        }

        internal string OutputText
        {
            get { lock (m_Output) return m_Output.ToString(); }
        }

        internal string Post(string route, string body = "")
        {
            var response = m_Http.PostAsync(m_ApiUri + route, new StringContent(body)).Result;
            var text = response.Content.ReadAsStringAsync().Result;
            if (response.StatusCode != HttpStatusCode.OK)
                throw new InvalidOperationException($"{route}: {response.StatusCode} {text}\n{OutputText}");
            return text;
        }

        internal JToken PostJson(string route, object body) => JToken.Parse(Post(route, JToken.FromObject(body).ToString()));

        /// <summary>
        /// Publishes an event through the HostServices stand-in.
        /// </summary>
        internal void Publish(string channel, object data) => Post("events/publish", new JObject { ["channel"] = channel, ["data"] = JToken.FromObject(data) }.ToString());

        /// <summary>
        /// Waits until the condition holds (events are handled on the thread pool).
        /// </summary>
        internal void WaitFor(Func<bool> condition, string what)
        {
            if (!SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(30)))
                throw new TimeoutException($"No {what}:\n{OutputText}");
        }

        public void Dispose()
        {
            if (!m_Process.HasExited) m_Process.Kill(true);
            m_Process.WaitForExit(10000);
            m_Http.Dispose();
        }

        private void OnOutput(object sender, DataReceivedEventArgs e)
        {
            lock (m_Output) m_Output.AppendLine(e.Data);
            if (e.Data?.StartsWith("WtfBox.Net started") == true) m_Started.Set();
        }

        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
