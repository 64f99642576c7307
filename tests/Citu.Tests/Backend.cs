using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace Citu.Tests;

/// <summary>
/// The real CITU backend, started as a process on a free loopback port with the device stand-in
/// (stubs/XvtCommandsWrapper) on its loader path, and a WebSocket client that keeps every message
/// the backend publishes.
/// </summary>
public class Backend : IDisposable
{
    public static readonly string RepositoryRoot = FindRepositoryRoot();
    /// <summary>
    /// The base directory is bin/&lt;configuration&gt;/net10.0/, so its parent names the
    /// configuration, for example "Debug". OutputOf uses it to find the other projects' builds.
    /// </summary>
    private static readonly string Configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name;
    private static readonly string StandInFolder = Path.Combine(RepositoryRoot, "stubs", "XvtCommandsWrapper", "out");
    private static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(60);

    private readonly Process _process;
    private readonly ClientWebSocket _webSocket = new();
    private readonly List<JsonNode> _messages = new();
    private readonly StringBuilder _output = new();
    private readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromMinutes(3) };

    public int Port { get; }
    public string WorkingDirectory { get; }
    public Process Process => _process;

    public Backend(string hwType = null)
    {
        EnsureStandInBuilt();
        Port = GetFreePort();
        WorkingDirectory = Directory.CreateTempSubdirectory("citu-tests-").FullName;
        // The console client reads the port from Socket.cfg in its working folder.
        File.WriteAllText(Path.Combine(WorkingDirectory, "Socket.cfg"), Port.ToString());

        var startInfo = new ProcessStartInfo("dotnet")
        {
            WorkingDirectory = WorkingDirectory,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        foreach (var argument in new[] { OutputOf("CITUBackend", "CITUBackend.dll"), "--urls", $"http://127.0.0.1:{Port}",
                     "--contentRoot", Path.Combine(RepositoryRoot, "CITUBackend") })
        {
            startInfo.ArgumentList.Add(argument);
        }
        startInfo.Environment["LD_LIBRARY_PATH"] = StandInFolder + ":" + Environment.GetEnvironmentVariable("LD_LIBRARY_PATH");
        startInfo.Environment["PATH"] = StandInFolder + ":" + Environment.GetEnvironmentVariable("PATH");
        if (hwType != null)
        {
            startInfo.Environment["XVT_STUB_HW_TYPE"] = hwType;
        }
        _process = Process.Start(startInfo)!;
        // These handlers run on other threads, hence the lock shared with Output.
        _process.OutputDataReceived += (_, e) => { lock (_output) _output.AppendLine(e.Data); };
        _process.ErrorDataReceived += (_, e) => { lock (_output) _output.AppendLine(e.Data); };
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();

        try
        {
            WaitUntilListening();
            _webSocket.ConnectAsync(new Uri($"ws://127.0.0.1:{Port}/ws/response"), CancellationToken.None).Wait(DefaultTimeout);
        }
        catch
        {
            // A throwing constructor is never disposed by xUnit, so the process and folder are
            // cleaned up here.
            Dispose();
            throw;
        }
        // Receiving starts only once the socket is connected.
        _ = Task.Run(ReceiveMessagesAsync);
    }

    public static string OutputOf(string part, string assembly) =>
        Path.Combine(RepositoryRoot, part, "bin", Configuration, "net10.0", assembly);

    /// <summary>Posts a command line as the client does and returns the reply's "data".</summary>
    public async Task<JsonNode> PostAsync(string command)
    {
        var response = await _httpClient.PostAsync($"http://127.0.0.1:{Port}/api/oemtools/command", new StringContent(command));
        Assert.True(response.StatusCode == HttpStatusCode.OK, $"{command}: {response.StatusCode}\n{Output}");
        return JsonNode.Parse(await response.Content.ReadAsStringAsync())!["data"];
    }

    public Task<HttpResponseMessage> PostRawAsync(string path, string body) =>
        _httpClient.PostAsync($"http://127.0.0.1:{Port}{path}", new StringContent(body));

    public Task<string> GetAsync(string path) => _httpClient.GetStringAsync($"http://127.0.0.1:{Port}{path}");

    /// <summary>Runs the console client in the backend's working folder (Socket.cfg holds the port).</summary>
    public string RunClient(params string[] arguments)
    {
        var startInfo = new ProcessStartInfo("dotnet") { WorkingDirectory = WorkingDirectory, RedirectStandardOutput = true };
        startInfo.ArgumentList.Add(OutputOf("CITUClient", "CITUClient.dll"));
        foreach (var argument in arguments)
        {
            startInfo.ArgumentList.Add(argument);
        }
        using var client = Process.Start(startInfo)!;
        // Output is read while the client runs, so a full pipe cannot keep it from exiting.
        var output = client.StandardOutput.ReadToEndAsync();
        Assert.True(client.WaitForExit(DefaultTimeout), "client did not end");
        return output.Result;
    }

    /// <summary>Number of messages received so far; pass it to WaitForMessage to see only later ones.</summary>
    public int MessageCount
    {
        get { lock (_messages) return _messages.Count; }
    }

    public JsonNode WaitForMessage(string type, int fromIndex, Func<JsonNode, bool> predicate = null, TimeSpan? timeout = null)
    {
        var deadline = DateTime.UtcNow + (timeout ?? DefaultTimeout);
        while (DateTime.UtcNow < deadline)
        {
            lock (_messages)
            {
                // Only messages from fromIndex on are searched, and the earliest match wins.
                // Callers take MessageCount before acting.
                var message = _messages.Skip(fromIndex).FirstOrDefault(m =>
                    (string)m["type"] == type && (predicate == null || predicate(m["data"])));
                if (message != null)
                {
                    return message["data"];
                }
            }
            Thread.Sleep(20);
        }
        lock (_messages)
        {
            // Assert.Fail throws. The return below exists only for the method's return type.
            Assert.Fail($"No \"{type}\" message. Received: {string.Join("\n", _messages.Skip(fromIndex).Select(m => m.ToJsonString()))}");
        }
        return null;
    }

    public string Output
    {
        get { lock (_output) return _output.ToString(); }
    }

    private async Task ReceiveMessagesAsync()
    {
        var buffer = new byte[64 * 1024];
        var text = new StringBuilder();
        while (_webSocket.State == WebSocketState.Open)
        {
            var result = await _webSocket.ReceiveAsync(buffer, CancellationToken.None);
            text.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
            if (result.EndOfMessage)
            {
                // Frames are collected until EndOfMessage, because each WebSocket message holds
                // one JSON document.
                lock (_messages) _messages.Add(JsonNode.Parse(text.ToString()));
                text.Clear();
            }
        }
    }

    private void WaitUntilListening()
    {
        var deadline = DateTime.UtcNow + DefaultTimeout;
        // The loop stops early if the backend exits, so its output is reported without waiting out
        // the timeout.
        while (DateTime.UtcNow < deadline && !_process.HasExited)
        {
            try
            {
                // Until the backend listens, the request fails and .Result throws
                // AggregateException, which is retried.
                if (PostRawAsync("/api/oemtools/keepalive", "").Result.IsSuccessStatusCode)
                {
                    return;
                }
            }
            catch (AggregateException)
            {
            }
            Thread.Sleep(100);
        }
        Assert.Fail("Backend did not start:\n" + Output);
    }

    private static void EnsureStandInBuilt()
    {
        if (File.Exists(Path.Combine(StandInFolder, "libXvtCommandsWrapper.so")))
        {
            return;
        }
        using var build = Process.Start("bash", Path.Combine(RepositoryRoot, "stubs", "XvtCommandsWrapper", "build.sh"))!;
        build.WaitForExit();
    }

    private static int GetFreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static string FindRepositoryRoot()
    {
        var directory = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(directory!.FullName, "EmbeddedTools.sln")))
        {
            directory = directory.Parent;
        }
        return directory.FullName;
    }

    public void Dispose()
    {
        _webSocket.Abort();
        if (!_process.HasExited)
        {
            // Kill(true) also ends any child processes of the backend.
            _process.Kill(true);
            _process.WaitForExit(10_000);
        }
        _process.Dispose();
        _httpClient.Dispose();
        try
        {
            Directory.Delete(WorkingDirectory, true);
        }
        catch (IOException)
        {
        }
    }
}
