using CituInfra.Enums;
using CituInfra.Flows;
using CituInfra.Modules;
using CituInfra.Statistics.CRF;
using CituInfra.Statistics.STEP;
using OEMToolsCore.Logger;
using OEMToolsCore.Messages;
using XvtCommandsDotNetWrapper.WifiCommands;

namespace CituInfra.Tests.Regular;

/// <summary>
/// Starts the traffic generator once and reads its running counters until the packets are sent,
/// the duration ends or the test is stopped; statistics are pushed on every refresh tick and at
/// the end.
/// </summary>
public class RegularTest : StatisticsTest
{
    /// <summary>
    /// Counter polling period of the main loop. It is separate from RefreshInterval, which only
    /// paces the pushed statistics messages.
    /// </summary>
    private const int STATISTICS_READ_INTERVAL_MS = 100;
    private const string STATISTICS_MESSAGE_TEST_NAME_PACKETS_MODE = "packets";
    private const string STATISTICS_MESSAGE_TEST_NAME_CONT_MODE = "cont";
    private const string STATISTICS_MESSAGE_TEST_NAME_TIME_MODE = "time";

    private RegularTestConfiguration _testConfiguration => (RegularTestConfiguration)mTestConfiguration;
    /// <summary>
    /// Disposed at the end of StartLogic. That makes WaitForNextTickAsync return false and ends the
    /// push loop even when the token was never cancelled, as in a completed Packets run.
    /// </summary>
    private readonly PeriodicTimer mSendStatisticsTimer;

    public RegularTest(ILogger logger,
            IFlow<CRFStatistics, FlowConfigurations> testFlow,
            IFlow<StepStatistics, XvtCmdMarginTestConfigRequestV1> stepTestFlow,
            RegularTestConfiguration testConfiguration,
            NICInformation deviceInformation)
        : base(logger, stepTestFlow, testFlow, testConfiguration, deviceInformation, string.Empty)
    {
        // PeriodicTimer rejects a zero or negative period, so RefreshInterval must be positive or
        // construction throws.
        mSendStatisticsTimer = new PeriodicTimer(_testConfiguration.RefreshInterval);
        _statisticsTestName = _testConfiguration.TestMode switch
        {
            TestMode.Packets => STATISTICS_MESSAGE_TEST_NAME_PACKETS_MODE,
            TestMode.Time => STATISTICS_MESSAGE_TEST_NAME_TIME_MODE,
            _ => STATISTICS_MESSAGE_TEST_NAME_CONT_MODE
        };
    }

    protected override void StartLogic()
    {
        mFlowCrf.ResetDriver();

        var flowConfigurations = new FlowConfigurations
        {
            CrfConfigurations = _testConfiguration.CrfConfigurations
        };
        switch (_testConfiguration.TestMode)
        {
            case TestMode.Time:
                // Time mode ends through the same token as Stop, so the loop below needs no
                // separate clock. The countdown starts before the generator does.
                mTestRunningCts.CancelAfter(_testConfiguration.TestDuration);
                break;
            case TestMode.Continuous:
            case TestMode.Packets:
                break;
            default:
                // An unknown mode throws before the generator is started, so there is nothing to
                // stop.
                throw new ArgumentOutOfRangeException();
        }

        mFlowCrf.Start(flowConfigurations);
        // Runs alongside the polling loop, and its task is not awaited.
        _ = Task.Run(StartSendingStatisticsMessagesAsync);
        try
        {
            var isCompleted = false;
            // WaitOne returns true once the token is cancelled, so the loop exits within one
            // interval of a stop or of the end of the duration. The first read happens only after
            // one interval.
            while (!isCompleted && !mTestRunningCts.Token.WaitHandle.WaitOne(STATISTICS_READ_INTERVAL_MS))
            {
                // The generator's counters run from its start, so each read replaces the last one.
                _crfBufferedStatistics = mFlowCrf.GetStatistics(flowConfigurations.WaitTimeForCrfStatistics);
                SaveStatisticsNoWait(_crfBufferedStatistics, flowConfigurations);
                // Only Packets mode can end the loop by itself; Continuous runs until Stop.
                isCompleted = _testConfiguration.TestMode == TestMode.Packets && IsAllPacketsSent(flowConfigurations);
            }
        }
        finally
        {
            // The generator is stopped and the timer disposed even when a read throws.
            mFlowCrf.Stop(flowConfigurations);
            mSendStatisticsTimer.Dispose();
        }
        // Final push after the generator has stopped, with the last counters read.
        PushStatistics();
    }

    /// <summary>
    /// True when every enabled bus direction has transmitted the requested number of packets.
    /// </summary>
    private bool IsAllPacketsSent(FlowConfigurations flowConfigurations)
    {
        // STEP buses are skipped because only CRF counters are checked here.
        foreach (var bus in mDeviceInformation.AvailableBusTypes.Where(bus => bus != BusType.STEP))
        {
            var busConfig = flowConfigurations.CrfConfigurations[bus].BusConfig;
            foreach (var direction in Enum.GetValues<BusTrafficDirection>())
            {
                var isDirectionEnabled = busConfig == BusConfig.Packets_BothDirections ||
                                         (direction == BusTrafficDirection.MacToCrf && busConfig == BusConfig.Packets_MacToCrf) ||
                                         (direction == BusTrafficDirection.CrfToMac && busConfig == BusConfig.Packets_CrfToMac);
                var transmittedPackets = _crfBufferedStatistics[bus][direction][BusTrafficType.Packets].ToCrfPacketStatistics().TransmittedPackets;
                // A direction counts as done once its transmitted count reaches NumberOfPackets.
                // Disabled directions never hold the loop, so with no direction enabled the run
                // ends after the first read.
                if (isDirectionEnabled && transmittedPackets < _testConfiguration.NumberOfPackets)
                {
                    return false;
                }
            }
        }

        return true;
    }

    protected override void PrintResultsTable()
    {
        mLogger?.Info(StatisticsTableString());
    }

    protected override void PushStartTestMessage()
    {
        string message = _testConfiguration.TestMode switch
        {
            TestMode.Packets => "Start Packets Test:",
            TestMode.Time => "Start Time Defined Test:",
            _ => "Start Continuous Test:"
        };
        PushMessages(new GenericStringMessage("message", message));
    }

    protected override void PushTestCompletedMessage()
    {
        string message = _testConfiguration.TestMode switch
        {
            TestMode.Packets => "Packet test completed",
            TestMode.Time => "Time test completed",
            _ => "Test Stopped!"
        };
        PushMessages(new GenericStringMessage("message", message));
    }

    private async Task StartSendingStatisticsMessagesAsync()
    {
        try
        {
            // Cancellation ends the wait with OperationCanceledException, which is swallowed below
            // as a normal end.
            while (await mSendStatisticsTimer.WaitForNextTickAsync(mTestRunningCts.Token))
            {
                PushStatistics();
            }
        }
        catch (OperationCanceledException)
        {
        }
    }
}
