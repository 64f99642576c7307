/*
 * Success is 0 and the following nine take 1 to 9. From 101 on, values are explicit and each has a
 * Description string.
 */
using System.ComponentModel;

namespace CituInfra.Enums;

public enum TestExitCodes
{    
    UnknownError = -1,
    Success,
    ConnectionError,
    TestNotRunning,
    TestAlreadyRunning,
    TestNotSupported,
    TestNotStarted,
    UserStopped,
    FailedToStopTest,
    FailedToSetCsvPath,
    TestResultFailed,
    [Description("0x20103E13")]
    InputValidationAssert = 101, 
    [Description("0x20103E14")]
    ChangePowerStateFailed = 102,
    [Description("0x20103E15")]
    TestFinishedWithError = 103,
    [Description("0x20103E16")]
    TestNotImplemented = 104,
    [Description("0x20103E17")]
    FwTestAlreadyRunning = 105,
    [Description("0x20103E18")]
    SilentModeNotApplied = 106
}
