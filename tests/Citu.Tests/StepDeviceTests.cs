using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Citu.Tests;

/// <summary>A backend whose stand-in device is a STEP chip, CmbA0 (the WeBz_BE_U24 value).</summary>
public class StepBackend() : Backend("43");

/// <summary>
/// The STEP jobs: basic over RGI/BRI/STEP, the STEP marginal test and the Mpbr test.
/// </summary>
public class StepDeviceTests(StepBackend backend) : IClassFixture<StepBackend>
{
    private async Task ConnectAsync()
    {
        // Messages are searched only after this mark, so those of an earlier test do not count.
        var mark = backend.MessageCount;
        Assert.Equal("Success", (string)(await backend.PostAsync("-citu --connectBin"))["info"]);
        // Connecting must report the STEP bus as available, or the STEP jobs below have nothing to
        // run on.
        Assert.True((bool)backend.WaitForMessage("Available Buses", mark)["step"]);
    }

    [Fact]
    public async Task BasicTestPassesOnTheStepBus()
    {
        await ConnectAsync();
        var mark = backend.MessageCount;
        Assert.Equal("Success", (string)(await backend.PostAsync("-citu --start -m basic"))["info"]);
        var result = backend.WaitForMessage("Basic test", mark).AsArray();
        // Exactly one result belongs to the STEP bus, and both its directions must pass.
        var step = result.Single(bus => (string)bus["bus"] == "STEP");
        Assert.True((bool)step["macToCrf"] && (bool)step["crfToMac"]);
    }

    [Fact]
    public async Task StepMarginalTestSweepsAndWritesCsv()
    {
        await ConnectAsync();
        var csvPath = Path.Combine(backend.WorkingDirectory, "step.csv");
        var mark = backend.MessageCount;
        var reply = await backend.PostAsync($"-citu --start -m marginal --set_marginal_confidence_level low -v {csvPath}");
        Assert.Equal("Success", (string)reply["info"]);
        // The results are read only once progress has reached 100.
        backend.WaitForMessage("Marginal Test Progress", mark, data => (string)data == "100");
        var results = backend.WaitForMessage("Marginal Test Results", mark).AsArray();
        Assert.NotEmpty(results);
        Assert.All(results, result => Assert.Equal("Pass", (string)result["result"], ignoreCase: true));
        var lines = File.ReadAllLines(csvPath);
        // More than a header and one row: the sweep wrote several points.
        Assert.True(lines.Length > 2);
        // Every row has as many fields as the header, so no value carried a stray comma.
        Assert.All(lines.Skip(1), line => Assert.Equal(lines[0].Split(',').Length, line.Split(',').Length));
    }

    [Fact]
    public async Task MpbrTestPassesInBothDirections()
    {
        await ConnectAsync();
        var mark = backend.MessageCount;
        Assert.Equal("Success", (string)(await backend.PostAsync("-citu --start -m mpbr"))["info"]);
        // Each direction reports on its own line, and both come before the completion message.
        backend.WaitForMessage("message", mark, data => ((string)data).StartsWith("Mpbr I2R") && ((string)data).EndsWith("Pass"));
        backend.WaitForMessage("message", mark, data => ((string)data).StartsWith("Mpbr R2I") && ((string)data).EndsWith("Pass"));
        backend.WaitForMessage("message", mark, data => (string)data == "Mpbr test completed");
    }
}
