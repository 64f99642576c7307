using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace WtfHost.Tests
{
    /// <summary>
    /// Runs WtfBox.Net from its command (dotnet WtfBox.Net.dll wtf.json plugins.json) with the shipped
    /// plugins.json and the shipped wtf.json on a free loopback port, in a folder of its own that
    /// holds the db stand-in's db.json.
    /// </summary>
    public sealed class HostProcess : IDisposable
    {
        public readonly string Folder = Directory.CreateTempSubdirectory("wtfhost").FullName;
        public readonly StringBuilder Output = new StringBuilder();
        public readonly Process Process;
        public readonly int Port = FreePort();
        private readonly HttpClient m_Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private readonly string m_ApiUri;
        private readonly ManualResetEventSlim m_Started = new ManualResetEventSlim();

        public HostProcess()
        {
            m_ApiUri = $"http://127.0.0.1:{Port}/api/";
            var wtf = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "wtf.json")));
            wtf["gateway"]["port"] = Port.ToString();
            File.WriteAllText(Path.Combine(Folder, "wtf.json"), wtf.ToString());
            File.WriteAllText(Path.Combine(Folder, "db.json"),
                new JObject { ["temp_output_path"] = Path.Combine(Folder, "out") }.ToString());

            var startInfo = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                WorkingDirectory = Folder,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            startInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "WtfBox.Net.dll"));
            startInfo.ArgumentList.Add(Path.Combine(Folder, "wtf.json"));
            startInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "plugins.json"));
            Process = new Process { StartInfo = startInfo };
            Process.OutputDataReceived += OnOutput;
            Process.ErrorDataReceived += OnOutput;
            Process.Start();
            Process.BeginOutputReadLine();
            Process.BeginErrorReadLine();
            if (!m_Started.Wait(TimeSpan.FromSeconds(60)))
                throw new TimeoutException("The host did not start:\n" + OutputText);
        }

        public string OutputText
        {
            get { lock (Output) return Output.ToString(); }
        }

        public (HttpStatusCode status, string body) Post(string route, string body = "")
        {
            var response = m_Http.PostAsync(m_ApiUri + route, new StringContent(body)).Result;
            return (response.StatusCode, response.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// Sends Ctrl+C (SIGINT) and tells whether the process ended within the time.
        /// </summary>
        public bool StopWithCtrlC(TimeSpan timeOut)
        {
            kill(Process.Id, 2);
            return Process.WaitForExit((int)timeOut.TotalMilliseconds);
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
            lock (Output) Output.AppendLine(e.Data);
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

        [DllImport("libc", SetLastError = true)]
        private static extern int kill(int pid, int signal);
    }
}
