using System;
using System.Collections.Generic;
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
    /// wtf.json on a loopback port and the shipped plugins.json, in a working folder. The test projects
    /// that run the host compile this file in. Without arguments: a free port and a folder of its own
    /// that holds the db stand-in's db.json, with the output path Folder/out.
    /// </summary>
    public class HostProcess : IDisposable
    {
        public readonly string Folder;
        public readonly int Port;
        private readonly StringBuilder m_Output = new StringBuilder();
        private readonly HttpClient m_Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private readonly string m_ApiUri;
        private readonly bool m_OwnsFolder;
        private readonly ManualResetEventSlim m_Started = new ManualResetEventSlim();
        private readonly ManualResetEventSlim m_Exited = new ManualResetEventSlim();

        public HostProcess()
            : this(prepare: (folder, environment) => File.WriteAllText(Path.Combine(folder, "db.json"),
                new JObject { ["temp_output_path"] = Path.Combine(folder, "out") }.ToString()))
        {
        }

        /// <param name="folder">The working folder, left in place; without it, one of its own, deleted at the end.</param>
        /// <param name="port">A fixed gateway port (such as the shipped 8082): other tests start a host on it
        /// too, so it is waited for until free, and the host started again if another one took it first.
        /// Without it, a free port.</param>
        /// <param name="prepare">Writes the files the host reads into the working folder and sets the
        /// environment variables it needs, before the start.</param>
        /// <param name="plugins">Adds to the shipped plugins.json, which then runs from the working folder.</param>
        internal HostProcess(string folder = null, int port = 0,
            Action<string, IDictionary<string, string>> prepare = null, Action<JObject> plugins = null)
        {
            m_OwnsFolder = folder == null;
            Folder = folder ?? Directory.CreateTempSubdirectory("wtfhost").FullName;
            Port = port == 0 ? FreePort() : port;
            m_ApiUri = $"http://127.0.0.1:{Port}/api/";
            var wtf = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "wtf.json")));
            wtf["gateway"]["port"] = Port.ToString();
            File.WriteAllText(Path.Combine(Folder, "wtf.json"), wtf.ToString());
            var pluginsFile = Path.Combine(AppContext.BaseDirectory, "plugins.json");
            if (plugins != null)
            {
                var shipped = JObject.Parse(File.ReadAllText(pluginsFile));
                plugins(shipped);
                File.WriteAllText(pluginsFile = Path.Combine(Folder, "plugins.json"), shipped.ToString());
            }

            var startInfo = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                WorkingDirectory = Folder,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            prepare?.Invoke(Folder, startInfo.Environment);
            startInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "WtfBox.Net.dll"));
            startInfo.ArgumentList.Add(Path.Combine(Folder, "wtf.json"));
            startInfo.ArgumentList.Add(pluginsFile);

            var deadline = DateTime.UtcNow.AddSeconds(180);
            while (true)
            {
                while (port != 0 && !PortIsFree(port) && DateTime.UtcNow < deadline) Thread.Sleep(500);
                Process = Start(startInfo);
                if (WaitHandle.WaitAny(new[] { m_Started.WaitHandle, m_Exited.WaitHandle }, TimeSpan.FromSeconds(60)) == 0) break;
                if (!Process.HasExited) Process.Kill(true);
                if (port == 0 || DateTime.UtcNow > deadline)
                    throw new TimeoutException("The host did not start:\n" + OutputText);
                m_Exited.Reset();
            }
        }

        public Process Process { get; private set; }

        public string OutputText
        {
            get { lock (m_Output) return m_Output.ToString(); }
        }

        public (HttpStatusCode status, string body) Post(string route, string body = "")
        {
            var response = m_Http.PostAsync(m_ApiUri + route, new StringContent(body)).Result;
            return (response.StatusCode, response.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// Posts and gives back the answer, which must be OK.
        /// </summary>
        public string Call(string route, string body = "")
        {
            var (status, text) = Post(route, body);
            if (status != HttpStatusCode.OK)
                throw new InvalidOperationException($"{route}: {status} {text}\n{OutputText}");
            return text;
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
            if (!m_OwnsFolder) return;
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }

        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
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

        private Process Start(ProcessStartInfo startInfo)
        {
            var process = new Process { StartInfo = startInfo, EnableRaisingEvents = true };
            process.OutputDataReceived += OnOutput;
            process.ErrorDataReceived += OnOutput;
            process.Exited += (sender, e) => m_Exited.Set();
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        private void OnOutput(object sender, DataReceivedEventArgs e)
        {
            lock (m_Output) m_Output.AppendLine(e.Data);
            if (e.Data?.StartsWith("WtfBox.Net started") == true) m_Started.Set();
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int kill(int pid, int signal);
    }
}
