using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace HostCommand.Tests
{
    /// <summary>
    /// Runs WtfBox.Net as its command does (dotnet WtfBox.Net.dll wtf.json plugins.json) with the
    /// shipped files, in a folder of its own. The shipped gateway port (8082) is kept, because
    /// SendHciCommand posts to the BT collector at localhost:8082. The plug-in's workspace is the
    /// output folder, which holds the shipped HostCommands data; the wlanapi stand-in (on
    /// LD_LIBRARY_PATH) reads the device file written here.
    /// </summary>
    public sealed class HostFixture : IDisposable
    {
        internal const string Device =
            "interface 5f1c2a9e-0b7d-4c3e-9a21-6d4e8f0b1c2d 4 Intel(R) Wi-Fi 6E AX211 160MHz\n" +
            "hcmd 2 1 0100000000000000\n";

        public readonly string Folder = Directory.CreateTempSubdirectory("hostcommand").FullName;
        private readonly Process m_Process;
        private readonly ManualResetEventSlim m_Exited = new ManualResetEventSlim();
        private readonly StringBuilder m_Output = new StringBuilder();
        private readonly ManualResetEventSlim m_Started = new ManualResetEventSlim();
        private readonly HttpClient m_Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private readonly string m_ApiUri;

        public HostFixture()
        {
            var wtf = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "wtf.json")));
            m_ApiUri = $"http://127.0.0.1:{wtf["gateway"]["port"]}/api/PrinerelHostCommandService/";
            File.WriteAllText(Path.Combine(Folder, "wlanapi-device.txt"), Device);
            // Other tests start a host on the shipped port too: wait until it is free, and start
            // again if another one took it first.
            var deadline = DateTime.UtcNow.AddSeconds(180);
            while (true)
            {
                while (!PortIsFree((int)wtf["gateway"]["port"]) && DateTime.UtcNow < deadline) Thread.Sleep(500);
                m_Process = Start();
                if (WaitHandle.WaitAny(new[] { m_Started.WaitHandle, m_Exited.WaitHandle }, TimeSpan.FromSeconds(60)) == 0) break;
                if (!m_Process.HasExited) m_Process.Kill(true);
                if (DateTime.UtcNow > deadline)
                    throw new TimeoutException("The host did not start:\n" + m_Output);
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
            startInfo.Environment["WLANAPI_DEVICE_FILE"] = Path.Combine(Folder, "wlanapi-device.txt");
            startInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "WtfBox.Net.dll"));
            startInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "wtf.json"));
            startInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "plugins.json"));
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

        /// <summary>
        /// Posts the body to one endpoint of the plug-in and parses its answer.
        /// </summary>
        public JObject Call(string endPoint, string body = "")
        {
            var response = m_Http.PostAsync(m_ApiUri + endPoint, new StringContent(body)).Result;
            var text = response.Content.ReadAsStringAsync().Result;
            if (!response.IsSuccessStatusCode)
                throw new InvalidOperationException($"{endPoint}: {(int)response.StatusCode} {text}");
            return JObject.Parse(text);
        }

        public void Dispose()
        {
            if (!m_Process.HasExited) m_Process.Kill(true);
            m_Process.WaitForExit(10000);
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
}
