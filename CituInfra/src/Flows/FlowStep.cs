/*
 * Runs a step margining test through the device handler. Start sends the margin test configuration
 * to the device and keeps it. GetStatistics then reads the step statistics, logs the error bits,
 * the packet count and each histogram, and wraps the result with the direction of the kept
 * configuration. Start must run before GetStatistics, since the direction comes from the stored
 * request. Stop does nothing, and ResetDriver passes straight to the handler.
 */
using CituInfra.Enums;
using CituInfra.Handler;
using CituInfra.Statistics.STEP;
using OEMToolsCore.Logger;
using XvtCommandsDotNetWrapper.WifiCommands;

namespace CituInfra.Flows;

public class FlowStep(ICituDeviceHandler deviceHandler, ILogger logger) : IFlow<StepStatistics, XvtCmdMarginTestConfigRequestV1>
{
    private readonly ILogger _logger = logger;
    private readonly ICituDeviceHandler _deviceHandler = deviceHandler;
    /// <summary>
    /// Set only by Start, and read by GetStatistics for the test direction.
    /// </summary>
    private XvtCmdMarginTestConfigRequestV1 _configuration;

    public StepStatistics Execute(XvtCmdMarginTestConfigRequestV1 stepConfig)
    {
        Start(stepConfig);
        return GetStatistics(TimeSpan.MinValue);
    }

    public void Start(XvtCmdMarginTestConfigRequestV1 stepConfig)
    {
        _configuration = stepConfig;
        _deviceHandler.SetMarginStepConfiguration(_configuration);
    }

    public StepStatistics GetStatistics(TimeSpan waitTime)
    {
        var res = _deviceHandler.GetStepStatistics();
        _logger.Log(OEMToolsCore.Enums.LogLevel.Information, $"Step Statistics:");
        _logger.Log(OEMToolsCore.Enums.LogLevel.Information, $"Error bits: {res.Lfsr.ErrorBits}");
        _logger.Log(OEMToolsCore.Enums.LogLevel.Information, $"NumOf16BtuPackets: {res.Lfsr.NumOf16BtuPackets}");
        _logger.Log(OEMToolsCore.Enums.LogLevel.Information, "Histograms: ");
        // Histograms are logged as Hist0, Hist1 and so on, in the order the device returned them.
        int i = 0;
        foreach(var hist in res.Histograms)
        {
            _logger.Log(OEMToolsCore.Enums.LogLevel.Information, $"Hist{i}: {hist} ");
            i++;
        }
        // The wrapper's direction enum is cast to BusTrafficDirectionStep by its underlying value.
        return new StepStatistics(res, (BusTrafficDirectionStep)_configuration.Direction);
    }

    public void Stop(XvtCmdMarginTestConfigRequestV1 flowConfigurations)
    {
    }

    public void ResetDriver()
    {
        _deviceHandler.ResetDriver();
    }
}
