/*
 * Runs a load test that repeatedly buffers CRF statistics while a background task pushes them at a
 * fixed refresh interval. StartLogic resets the driver and dispatches on the mode. Continuous mode
 * loops until the shared run token mTestRunningCts is cancelled. Time mode either bounds that loop
 * by cancelling the token after TestDuration, or, for the All pattern, runs each data pattern for
 * TestDuration in turn, bracketed by start and completed messages. Cancelling the run token stops
 * both the buffering loops and the sender task.
 */
using System;
using System.ComponentModel.Design.Serialization;
using System.Threading;
using System.Threading.Tasks;
using CituInfra.Configurations.CRF;
using CituInfra.Enums;
using CituInfra.Flows;
using CituInfra.Messages;
using CituInfra.Modules;
using CituInfra.Statistics.CRF;
using CituInfra.Statistics.STEP;
using CituInfra.Tests.Marginal.STEP;
using OEMToolsCore.Logger;
using OEMToolsCore.Messages;
using XvtCommandsDotNetWrapper.WifiCommands;

namespace CituInfra.Tests.Load;

public class LoadTest : StatisticsTest
{
    private const string STATISTICS_MESSAGE_TEST_NAME_TIME_MODE = "load_time";
    private const string STATISTICS_MESSAGE_TEST_NAME_CONT_MODE  = "load_cont";

    private LoadTestConfiguration _testConfiguration => (LoadTestConfiguration)mTestConfiguration;
    private CRFStatistics _testStatistics = new();
    private readonly PeriodicTimer mSendStatisticsTimer;

    public LoadTest(ILogger logger,
            IFlow<CRFStatistics, FlowConfigurations> testFlow,
            IFlow<StepStatistics, XvtCmdMarginTestConfigRequestV1> stepTestFlow,
            LoadTestConfiguration testConfigurationBase,
            NICInformation deviceInformation)
        : base(logger, stepTestFlow, testFlow, testConfigurationBase, deviceInformation, string.Empty)
    {
        // A single timer serves the whole run; PeriodicTimer rejects a zero or negative
        // RefreshInterval.
        mSendStatisticsTimer = new PeriodicTimer(_testConfiguration.RefreshInterval);
        // Only Time maps to load_time; every other mode gets load_cont.
        _statisticsTestName = _testConfiguration.TestMode == TestMode.Time
            ? STATISTICS_MESSAGE_TEST_NAME_TIME_MODE
            : STATISTICS_MESSAGE_TEST_NAME_CONT_MODE;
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
                RunTimeTestMode();
                break;
            case TestMode.Continuous:
                RunContinuousTestMode();
                break;
            // Only Time and Continuous run here; any other mode, Packets included, throws.
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    private void RunTimeTestMode()
    {
        if (_testConfiguration.CrfConfigurations.DataPattern == DataPattern.All)
        {
            // Run all pattern in sequence 
            var flowConfigurations = new FlowConfigurations
            {
                CrfConfigurations = _testConfiguration.CrfConfigurations
            };
            // Start a task to send statistics updates to the message handler
            _ = Task.Run(StartSendingStatisticsMessagesAsync);
            
            // Each pattern gets a fresh timeout of TestDuration, so N patterns take roughly N
            // times TestDuration unless the run is stopped first.
            foreach (var pattern in DataPattenEnumMethod.GetAllDataPatterns())
            {
                // Stop if cancellation is requested
                if (mTestRunningCts.IsCancellationRequested)
                {
                    return;
                }
                
                PushStartTestMessage();
                flowConfigurations.CrfConfigurations.DataPattern = pattern;
                var cts = new CancellationTokenSource();
                cts.CancelAfter(_testConfiguration.TestDuration);

                // Both tokens are checked only between BufferStatistics calls, so a stop takes
                // effect after the current call returns.
                while (!cts.IsCancellationRequested && !mTestRunningCts.IsCancellationRequested)
                {
                    BufferStatistics(flowConfigurations);
                }
                PushTestCompletedMessage();
            }
            // Cancelling the run token after the last pattern ends the background sender loop.
            mTestRunningCts.Cancel();
        }
        else
        {
            // With a single pattern, time mode is continuous mode whose run token is set to cancel
            // after TestDuration.
            mTestRunningCts.CancelAfter(_testConfiguration.TestDuration);
            RunContinuousTestMode();
        }
    }

    private void RunContinuousTestMode()
    {
        var flowConfigurations = new FlowConfigurations
        {
            CrfConfigurations = _testConfiguration.CrfConfigurations
        };

        // Start a task to send statistics updates to the message handler
        _ = Task.Run(StartSendingStatisticsMessagesAsync);
        
        // Run continuously
        while (!mTestRunningCts.IsCancellationRequested)
        {
            // Spins on BufferStatistics until the run token is cancelled, either by the timeout
            // set in time mode or by an outside stop.
            BufferStatistics(flowConfigurations);
        }
    }
    
    protected override void PrintResultsTable()
    {
    }

    protected override void PushStartTestMessage()
    {
        string message = _testConfiguration.TestMode switch
        {
            TestMode.Time => "Start Load Time Defined Test:",
            TestMode.Continuous => "Start Load Continuous Test:",
            _ => throw new ArgumentOutOfRangeException()
        };
        PushMessages(new GenericStringMessage("message", message));
    }

    protected override void PushTestCompletedMessage()
    {
        // Continuous mode ends only through cancellation, so it reports a stop rather than a
        // completion.
        string message = _testConfiguration.TestMode switch
        {
            TestMode.Time => "Time test completed",
            TestMode.Continuous => "Test Stopped!",
            TestMode.Packets => "Packet test completed",
            _ => throw new ArgumentOutOfRangeException()
        };
        PushMessages(new GenericStringMessage("message", message));
    }

    private async Task StartSendingStatisticsMessagesAsync()
    {
        // PeriodicTimer keeps at most one pending tick, so a slow push skips ticks instead of
        // queuing them. Cancelling the run token makes the wait throw OperationCanceledException,
        // which ends the loop inside the discarded task.
        while (await mSendStatisticsTimer.WaitForNextTickAsync(mTestRunningCts.Token))
        {
            PushStatistics();
        }
    }
}
