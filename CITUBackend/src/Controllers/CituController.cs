/*
 * Handles tool commands for CITU tests on a connected device. It builds one test object from the
 * request options, starts or stops it, forwards the test's messages to clients, and answers each
 * command with an exit code. HandleToolCommandAsync routes the options to StartTest, StopTest or
 * SetCsvPath. GetExitCodeFromException turns any exception they throw into a TestExitCodes value.
 * The running test is held in a static field, so every controller instance sees the same test, and
 * StartTest refuses to create a second one while it reports running. The device's available bus
 * types are sent to clients on connect and on request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using OEMToolsCore.Controllers;
using CITUBackend.Exceptions;
using CituInfra.Modules;
using CituInfra.Tests;
using CituInfra.Tests.Load;
using CituInfra.Tests.Marginal;
using CituInfra.Tests.Regular;
using OEMToolsCore.Device.Handlers;
using CituInfra.Handler;
using OEMToolsCore.Logger;
using CituInfra.Flows;
using OEMToolsCore.Messages;
using CituInfra;
using CituInfra.Enums;
using CituInfra.Exceptions;
using CituInfra.Statistics.CRF;
using OEMToolsCore.Enums;
using OEMToolsCore.Extensions;
using CituInfra.Statistics.STEP;
using CituInfra.Tests.Basic;
using CituInfra.Tests.Marginal.STEP;
using CituInfra.Tests.Mpbr;
using OEMToolsCore.Modules;
using XvtCommandsDotNetWrapper;

namespace CITUBackend.Controllers;

public class CituController : OemToolsControllerBase<CituOptions>
{
    /// <summary>
    /// Static, so it is shared by every instance. StopTest sets it back to null, but a test that
    /// finishes on its own stays here until the next start replaces it.
    /// </summary>
    private static TestBase? _activeTest;
    private CituDeviceHandler _deviceHandler;

    /// <summary>
    /// These exit codes count as normal outcomes. A user stop or a failed test result is reported
    /// in the response but is not logged as an error or passed to OnRequestFailed.
    /// </summary>
    private readonly TestExitCodes[] mExitCodesToNotRaiseException =
    {
        TestExitCodes.Success,
        TestExitCodes.UserStopped,
        TestExitCodes.TestResultFailed
    };

    public CituController()
    {
        // The base-class handler is set first. The cast keeps a typed reference for the
        // CITU-specific calls used below.
        mDeviceHandler = CituDeviceHandler.Instance(mLogger);
        _deviceHandler = (CituDeviceHandler)mDeviceHandler;
    }

    /// <summary>
    /// True only when a test object exists and it says it is running, so a finished test left in
    /// _activeTest does not block a new start.
    /// </summary>
    private static bool IsTestRunning => _activeTest is not null && _activeTest.IsTestRunning();

    protected override async Task<HttpResponse> HandleToolCommandAsync(CituOptions options)
    {
        var errorMessage = "";
        var errorLevel = TestExitCodes.Success;
        // The bus list is sent only when Wi-Fi or Bluetooth is connected. Otherwise the request
        // still succeeds but sends nothing.
        if (options.AvailableBuses)
        {
            if (_deviceHandler.IsWifiConnected || _deviceHandler.IsBluetoothConnected)
            {
                await SendAvailableBusesAsync();
            }
        }

        if (options.Citu)
        {
            try
            {
                // Only one action runs per request, checked in the order start, stop, CSV path. A
                // request with both StartTest and StopTest set only starts.
                if (options.StartTest)
                {
                    StartTest(options);
                }
                else if (options.StopTest)
                {
                    StopTest();
                    // A successful stop reports UserStopped, which is in the non-error list, so
                    // nothing is logged.
                    errorLevel = TestExitCodes.UserStopped;
                }
                else if (!string.IsNullOrEmpty(options.CSVPath))
                {
                    SetCsvPath(options.CSVPath);
                }
            }
            catch (Exception ex)
            {
                // Start, stop and CSV failures alike become an exit code.
                errorMessage = ex.Message;
                errorLevel = GetExitCodeFromException(ex);
            }
        }

        // Any other code, including UnknownError from an unrecognised exception, is logged and
        // reported as a failed request before the response is built.
        if (!mExitCodesToNotRaiseException.Contains(errorLevel))
        {
            mLogger.Log(LogLevel.Error, errorMessage);
            await OnRequestFailed(new Exception(errorMessage));
        }

        // "info" carries the exit code's name as text and "errorLevel" carries the enum value
        // itself. "error" stays empty when nothing was thrown.
        var response = new HttpResponse
        {
            Data = new Dictionary<string, object>
            {
                { "info", $"{errorLevel}" },
                { "error", errorMessage },
                { "errorLevel", errorLevel }
            }
        };

        return response;
    }

    /// <summary>
    /// Maps known exceptions to exit codes; anything unrecognised becomes UnknownError.
    /// </summary>
    private TestExitCodes GetExitCodeFromException(Exception exception)
    {
        switch (exception)
        {
            case TestResultFailException:
                return TestExitCodes.TestResultFailed;
            case TestAlreadyRunningException:
                return TestExitCodes.TestAlreadyRunning;
            case FailedToStopTestException:
                return TestExitCodes.FailedToStopTest;
            case FailedToSetCsvPathException:
                return TestExitCodes.FailedToSetCsvPath;
            case DeviceCommandFailedException:
                // Searches the message for the six strings 0x20103E13 to 0x20103E18; for example,
                // i = 5 builds 0x20103E15. The first one found is passed to
                // GetValueFromDescription to pick the exit code.
                for (var i = 3; i <= 8; i++)
                {
                    var errorAsString = $"0x20103E1{i}";
                    if (exception.Message.Contains(errorAsString))
                    {
                        return errorAsString.GetValueFromDescription<TestExitCodes>();
                    }
                }
                // No matching device code in the message falls through to UnknownError.
                break;
            default:
                return TestExitCodes.UnknownError;
        }

        return TestExitCodes.UnknownError;
    }

    private void StopTest()
    {
        if (_activeTest is null)
        {
            // Stopping with no test object raises this, and the caller maps it to
            // FailedToStopTest.
            throw new FailedToStopTestException();
        }
        _activeTest.Stop();
        // Clearing the field makes IsTestRunning false, so a new test can start.
        _activeTest = null;
    }

    private void SetCsvPath(string csvPath)
    {
        // Only checks that a test object exists, not whether it is still running.
        if (_activeTest is null)
        {
            throw new FailedToSetCsvPathException();
        }

        _activeTest.SetCsvPath(csvPath);
    }

    private NICInformation GetNicInformation()
    {
        // Three separate device queries build the NIC description. Each test factory calls this
        // once.
        var hwType = _deviceHandler.GetHwType();
        var hardwareRevision = _deviceHandler.GetHwRevision();
        var availableBusTypes = _deviceHandler.GetAvailableBusTypes();
        return new NICInformation(hwType, hardwareRevision.MacType, hardwareRevision.RfType, availableBusTypes);
    }

    private void StartTest(CituOptions options)
    {
        // Reads the shared static test, so a test started through any instance blocks this start.
        if (IsTestRunning)
        {
            throw new TestAlreadyRunningException();
        }

        // If the factory throws for an unsupported type or hardware, _activeTest keeps its
        // previous value and nothing is started.
        _activeTest = GetTestInstanceFactoryMethod(options);
        // The listener starts before Start so that messages written during start-up are forwarded.
        // It runs on the thread pool and is not awaited.
        Task.Run(ListenToTestOutput);
        try
        {
            _activeTest.Start();
        }
        catch (Exception ex)
        {
            mLogger.Log(LogLevel.Error, $"Exception occurred during test {ex.Message}");
            // On a failed start the test is stopped and cleared. The original exception is then
            // rethrown so that its own exit code is reported.
            StopTest();
            throw;
        }
    }

    private async Task ListenToTestOutput()
    {
        // Reads until the test completes its channel. Each message is queued to clients before it
        // is logged as text.
        await foreach (var message in _activeTest!.MessagesChannelReader.ReadAllAsync())
        {
            await QueueMessageAsync(message);

            var textMessage = message.ToString();

            mLogger.Log(LogLevel.Information, textMessage);
        }
    }

    private TestBase GetBasicTestInstance(CituOptions options)
    {
        var flow = new Flow(_deviceHandler, mLogger);
        var flowStep = new FlowStep(_deviceHandler, mLogger);
        var nicInformation = GetNicInformation();
        var configurations = new BasicTestConfigurations(options.NoAutomation, options.ResetConfig);

        return new BasicTest(mLogger, flow, flowStep, configurations, nicInformation);
    }

    private TestBase GetMarginalTestInstance(CituOptions options)
    {
        var nicInformation = GetNicInformation();
        // Case-insensitive match on the text "true": "TRUE" gives true, while "yes" or "1" gives
        // false. Only the non-step MarginalTest uses this value.
        var isFullRun = options.MarginalFullRun.ToLower().Equals("true");
        var hwType = nicInformation.HwType;
        var isStepCmb = hwType is HwType.CmbA0 or HwType.CmbB0 or HwType.CmbB1;

        // CmbA0, CmbB0 and CmbB1 hardware gets the step-based marginal test, configured from the
        // whole options object. Other hardware gets the Flow-based MarginalTest.
        if (isStepCmb)
        {
            new FlowStep(_deviceHandler, mLogger);
            var configurations = new MarginalTestStepConfiguration(options);

            return new MarginalTestStep(mLogger, null!, configurations, nicInformation, _deviceHandler);

        }

        var flow = new Flow(_deviceHandler, mLogger);
        var marginalTestConfiguration =
            new MarginalTestConfiguration(options.NoAutomation, options.ResetConfig, isFullRun,
                options.MarginalConfidenceLevel);
        return new MarginalTest(mLogger, flow, marginalTestConfiguration, nicInformation);
    }

    private TestBase GetMpbrTestInstance(CituOptions options)
    {
        var nicInformation = GetNicInformation();
        var hwType = nicInformation.HwType;
        var isStepCmb = hwType is HwType.CmbA0 or HwType.CmbB0 or HwType.CmbB1;

        // Mpbr tests exist only for CmbA0, CmbB0 and CmbB1; other hardware gets
        // NotSupportedException, which maps to UnknownError.
        if (isStepCmb)
        {
            var flowStep = new FlowStep(_deviceHandler, mLogger);
            var configurations = new MpbrTestConfiguration(options);
            return new MpbrTest(mLogger, flowStep, configurations, nicInformation);
        }

        throw new NotSupportedException();
    }

    private TestBase GetLoadTestInstance(CituOptions options)
    {
        var flow = new Flow(_deviceHandler, mLogger);
        var flowStep = new FlowStep(_deviceHandler, mLogger);
        var nicInformation = GetNicInformation();

        // Same settings as the regular test except for the packet count, which the load
        // configuration does not take.
        var loadTestConfiguration = new LoadTestConfiguration(options.NoAutomation,
            options.ResetConfig,
            options.DataPattern,
            options.StatisticsInterval,
            options.TestDuration,
            options.TestMode,
            options.BriOptions,
            options.RgiOptions,
            options.CnvioOptions);

        return new LoadTest(mLogger, flow, flowStep, loadTestConfiguration, nicInformation);
    }

    private TestBase GetRegularTestInstance(CituOptions options)
    {
        var flow = new Flow(_deviceHandler, mLogger);
        var flowStep = new FlowStep(_deviceHandler, mLogger);
        var nicInformation = GetNicInformation();

        var regularTestConfiguration = new RegularTestConfiguration(options.NoAutomation,
            options.ResetConfig,
            options.DataPattern,
            options.StatisticsInterval,
            options.TestDuration,
            options.TestMode,
            options.NumberOfPackets,
            options.BriOptions,
            options.RgiOptions,
            options.CnvioOptions);

        return new RegularTest(mLogger, flow, flowStep, regularTestConfiguration, nicInformation);
    }

    private TestBase GetTestInstanceFactoryMethod(CituOptions options)
    {
        // Unlisted test types raise TestTypeNotSupportedException, which is reported as
        // UnknownError.
        return options.TestType switch
        {
            TestType.Basic => GetBasicTestInstance(options),
            TestType.Marginal => GetMarginalTestInstance(options),
            TestType.Mpbr => GetMpbrTestInstance(options),
            TestType.Load => GetLoadTestInstance(options),
            TestType.Regular => GetRegularTestInstance(options),
            _ => throw new TestTypeNotSupportedException(options.TestType)
        };
    }

    /// <summary>
    /// async void: exceptions here are not observed by the caller, so they are reported here as a
    /// failed request instead of ending the process.
    /// </summary>
    protected override async void OnConnect()
    {
        try
        {
            //if BT is connected, disable BT auto power save mode
            if (_deviceHandler!.IsBluetoothConnected)
            {
                // These calls run only when Bluetooth is connected. The CNVIO defaults and bus
                // list below are applied on every connect.
                _deviceHandler.DisableActivePark();
                _deviceHandler.EnableBTPowerOn();
            }

            _deviceHandler.InitDefaultCnvioConfigurations();
            await SendAvailableBusesAsync();
        }
        catch (Exception ex)
        {
            await OnRequestFailed(ex);
        }
    }

    /// <summary>
    /// Used both by OnConnect and by the AvailableBuses option. The bus list is read fresh from the
    /// device on each call.
    /// </summary>
    private async Task SendAvailableBusesAsync()
    {
        var availableBusesMessage = GetAvailableBusesMessage();
        await QueueMessageAsync(availableBusesMessage);
        mLogger.Log(LogLevel.Information, "Available Busses message was sent");
    }

    private AvailableBusesMessage GetAvailableBusesMessage()
    {
        var availableBuses = _deviceHandler.GetAvailableBusTypes();
        return new AvailableBusesMessage(availableBuses);
    }
}
