using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Citu.Tests;

/// <summary>A backend whose stand-in device is a CNVIO chip (We_Be_650) with Wi-Fi and Bluetooth.</summary>
public class CnvioBackend() : Backend();

/// <summary>
/// The jobs of the CITU backend and client, run end to end against the stand-in device. Tests in
/// this class share one backend and run one after another.
/// </summary>
public class CnvioDeviceTests(CnvioBackend backend) : IClassFixture<CnvioBackend>
{
    private const string LOAD_OPTIONS = "--set_data_pattern 01010101 --set_statistics_interval 0.002";

    private async Task ConnectAsync()
    {
        Assert.Equal("Success", (string)(await backend.PostAsync("-citu --connectBin"))["info"]);
    }

    [Fact]
    public void ClientConnectsAndReadsStateAboutAndBuses()
    {
        var mark = backend.MessageCount;
        Assert.Contains("\"info\":\"Success\"", backend.RunClient("--connect"));
        var buses = backend.WaitForMessage("Available Buses", mark);
        Assert.True((bool)buses["cnvio"] && (bool)buses["rgi"] && (bool)buses["bri"] && !(bool)buses["step"]);
        backend.WaitForMessage("Device State", mark);

        mark = backend.MessageCount;
        backend.RunClient("-g");
        var state = backend.WaitForMessage("Device State", mark);
        Assert.True((bool)state["connectedViaWifi"] && (bool)state["connectedViaBluetooth"]);

        mark = backend.MessageCount;
        backend.RunClient("-b");
        var about = backend.WaitForMessage("about", mark);
        Assert.Contains("FW 89.0.1", about.ToJsonString());
        Assert.Contains("00:11:22:33:44:66", about.ToJsonString());

        mark = backend.MessageCount;
        backend.RunClient("--get_available_buses");
        backend.WaitForMessage("Available Buses", mark);
    }

    [Fact]
    public async Task DisconnectThenConnectAgain()
    {
        await ConnectAsync();
        var mark = backend.MessageCount;
        Assert.Contains("Success", backend.RunClient("--disconnect"));
        var state = backend.WaitForMessage("Device State", mark);
        Assert.False((bool)state["connectedViaWifi"] || (bool)state["connectedViaBluetooth"]);
        await ConnectAsync();
    }

    [Fact]
    public void ClientPostsToTheRemoteDaemonGiven()
    {
        File.WriteAllText(Path.Combine(backend.WorkingDirectory, "Socket.cfg"), backend.Port.ToString());
        var mark = backend.MessageCount;
        Assert.Contains("\"info\":\"Success\"", backend.RunClient("-r", "127.0.0.1", "-g"));
        backend.WaitForMessage("Device State", mark);
        Assert.Contains("\"info\":\"Success\"", backend.RunClient("--remoteDaemon", "127.0.0.1", "-g"));
        Assert.Contains("\"info\":\"Success\"", backend.RunClient("--remoteDaemon=127.0.0.1", "-g"));
    }

    [Fact]
    public async Task KeepAliveAndThePageServedAsFallback()
    {
        var keepAlive = await backend.PostRawAsync("/api/oemtools/keepalive", "");
        Assert.Contains("alive", await keepAlive.Content.ReadAsStringAsync());
        var page = await backend.GetAsync("/any/route");
        Assert.Contains("/ws/response", page);
        Assert.Contains("/api/oemtools/command", page);
    }

    [Fact]
    public async Task BasicTestPassesOnEveryBus()
    {
        await ConnectAsync();
        var mark = backend.MessageCount;
        var reply = await backend.PostAsync("-citu --start -m basic");
        Assert.Equal("Success", (string)reply["info"]);
        var result = backend.WaitForMessage("Basic test", mark).AsArray();
        Assert.Equal(new[] { "RGI", "BRI", "CNVIO" }, result.Select(bus => (string)bus["bus"]));
        Assert.All(result, bus => Assert.True((bool)bus["macToCrf"] && (bool)bus["crfToMac"]));
        backend.WaitForMessage("Test Statistics", mark);
    }

    [Fact]
    public async Task LoadContinuousRunsUntilStopAndSavesCsv()
    {
        await ConnectAsync();
        var csvPath = Path.Combine(backend.WorkingDirectory, "load.csv");
        var mark = backend.MessageCount;
        var start = backend.PostAsync($"-citu --start -m load_cont {LOAD_OPTIONS} --set_rgi_correctable_errors 3");
        var statistics = backend.WaitForMessage("Test Statistics", mark, data => (string)data["testType"] == "load_cont");
        Assert.Equal("Success", (string)(await backend.PostAsync($"-citu --save {csvPath}"))["info"]);
        await Task.Delay(500);
        Assert.Equal("UserStopped", (string)(await backend.PostAsync("-citu --stop"))["info"]);
        Assert.Equal("Success", (string)(await start.WaitAsync(TimeSpan.FromSeconds(30)))["info"]);
        await Task.Delay(300); // the CSV writer flushes every 100 ms

        var lines = File.ReadAllLines(csvPath);
        Assert.StartsWith("Date,Test Start Time,CRF,MAC,Interface,#Of Generated Packets MAC->CRF", lines[0]);
        var rgiRow = lines.Skip(1).First(line => line.Split(',')[4] == "RGI").Split(',');
        Assert.Equal("We_Be_650", rgiRow[2]);
        Assert.True(ulong.Parse(rgiRow[5]) > 0);
        Assert.Equal("3", rgiRow[7]);
        Assert.Equal(lines.Length - 1, lines.Skip(1).Count(line => line.Split(',').Length == lines[0].Split(',').Length));
        // No margining was given, so the CNVIO row shows the device's defaults the flow applied: amplitude, D0/D1 and MAC.
        var cnvioRow = lines.Skip(1).First(line => line.Split(',')[4] == "CNVIO").Split(',');
        Assert.Equal("8,0,0,0,0,10,12,100,110,120,130", string.Join(',', cnvioRow[24..]));
    }

    [Fact]
    public async Task LoadTimeEndsByItself()
    {
        await ConnectAsync();
        var mark = backend.MessageCount;
        var reply = await backend.PostAsync($"-citu --start -m load_time {LOAD_OPTIONS} --set_duration 0");
        Assert.Equal("Success", (string)reply["info"]);
        backend.WaitForMessage("message", mark, data => (string)data == "Time test completed");
    }

    [Fact]
    public async Task PacketsTestSendsTheRequestedPackets()
    {
        await ConnectAsync();
        var mark = backend.MessageCount;
        var reply = await backend.PostAsync($"-citu --start -m packets --set_packets 5000 {LOAD_OPTIONS}");
        Assert.Equal("Success", (string)reply["info"]);
        backend.WaitForMessage("message", mark, data => (string)data == "Packet test completed");
        var statistics = backend.WaitForMessage("Test Statistics", mark, data =>
            (string)data["testType"] == "packets" && data["data"][0]["macToCrf"]?["transmittedPackets"]?.ToString() == "5000");
        Assert.Equal("5000", statistics["data"][0]["crfToMac"]["receivedPackets"].ToString());
    }

    [Fact]
    public async Task ContinuousAndTimeTestsEndByStopAndByDuration()
    {
        await ConnectAsync();
        var mark = backend.MessageCount;
        var start = backend.PostAsync($"-citu --start -m cont {LOAD_OPTIONS}");
        backend.WaitForMessage("Test Statistics", mark, data => (string)data["testType"] == "cont");
        Assert.Equal("UserStopped", (string)(await backend.PostAsync("-citu --stop"))["info"]);
        Assert.Equal("Success", (string)(await start.WaitAsync(TimeSpan.FromSeconds(30)))["info"]);
        backend.WaitForMessage("message", mark, data => (string)data == "Test Stopped!");

        mark = backend.MessageCount;
        Assert.Equal("Success", (string)(await backend.PostAsync($"-citu --start -m time {LOAD_OPTIONS} --set_duration 0"))["info"]);
        backend.WaitForMessage("message", mark, data => (string)data == "Time test completed");
    }

    [Fact]
    public async Task MarginalSweepReportsProgressAndStops()
    {
        await ConnectAsync();
        var mark = backend.MessageCount;
        var start = backend.PostAsync("-citu --start -m marginal --set_marginal_confidence_level low");
        backend.WaitForMessage("Marginal Test Progress", mark, timeout: TimeSpan.FromSeconds(40));
        Assert.Equal("UserStopped", (string)(await backend.PostAsync("-citu --stop"))["info"]);
        Assert.Equal("Success", (string)(await start.WaitAsync(TimeSpan.FromSeconds(30)))["info"]);
    }

    [Fact]
    public async Task ErrorsTheBackendChecks()
    {
        await ConnectAsync();
        // A test already running.
        var mark = backend.MessageCount;
        var running = backend.PostAsync($"-citu --start -m load_cont {LOAD_OPTIONS}");
        backend.WaitForMessage("Test Statistics", mark);
        var second = await backend.PostAsync("-citu --start -m basic");
        Assert.Equal("TestAlreadyRunning", (string)second["info"]);
        backend.WaitForMessage("error", mark, data => ((string)data).Contains("existing test is running"));
        await backend.PostAsync("-citu --stop");
        await running.WaitAsync(TimeSpan.FromSeconds(30));

        // Stop and save with no test.
        Assert.Equal("FailedToStopTest", (string)(await backend.PostAsync("-citu --stop"))["info"]);
        Assert.Equal("FailedToSetCsvPath", (string)(await backend.PostAsync("-citu --save x.csv"))["info"]);

        // An unknown test mode, and mpbr, which this chip does not support.
        Assert.Equal("UnknownError", (string)(await backend.PostAsync("-citu --start -m nosuchtest"))["info"]);
        Assert.Equal("UnknownError", (string)(await backend.PostAsync("-citu --start -m mpbr"))["info"]);

        // Load without a data pattern, and with a pattern that is not one of the valid ones.
        var noPattern = await backend.PostAsync("-citu --start -m load_cont --set_statistics_interval 1");
        Assert.Equal("UnknownError", (string)noPattern["info"]);
        Assert.Equal("UnknownError", (string)(await backend.PostAsync("-citu --start -m load_cont --set_data_pattern 0101 --set_statistics_interval 1"))["info"]);

        // A value the device refuses comes back with the device's error code.
        var refused = await backend.PostAsync($"-citu --start -m packets --set_packets 40000 {LOAD_OPTIONS}");
        Assert.Equal("InputValidationAssert", (string)refused["info"]);
        Assert.Equal(101, (int)refused["errorLevel"]);

        // A value that does not parse fails the request.
        var unparsed = await backend.PostRawAsync("/api/oemtools/command", "-citu --start -m packets --set_packets abc");
        Assert.Equal(HttpStatusCode.InternalServerError, unparsed.StatusCode);
    }
}

public class ExitTests
{
    [Fact]
    public void ExitEndsTheBackend()
    {
        using var backend = new Backend();
        Assert.Contains("Success", backend.RunClient("-g"));
        backend.RunClient("--Exit");
        Assert.True(backend.Process.WaitForExit(30_000));
        Assert.Equal(0, backend.Process.ExitCode);
    }
}
