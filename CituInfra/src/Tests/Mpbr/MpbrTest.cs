using CituInfra.Enums;
using CituInfra.Exceptions;
using CituInfra.Flows;
using CituInfra.Modules;
using CituInfra.Statistics.CRF;
using CituInfra.Statistics.STEP;
using OEMToolsCore.Logger;
using OEMToolsCore.Messages;
using XvtCommandsDotNetWrapper.WifiCommands;
using XvtCommandsDotNetWrapper.WifiCommands.Enums;

namespace CituInfra.Tests.Mpbr;

/// <summary>
/// STEP traffic with the Mpbr source in both directions. A direction passes when Mpbr packets were
/// counted and their bit error rate passes; a failed direction fails the test.
/// </summary>
public class MpbrTest : StatisticsTest
{
    /// <summary>
    /// Passed to the base class as this test's statistics message name.
    /// </summary>
    private const string STATISTICS_MESSAGE_TEST_NAME = "mpbr";
    /// <summary>
    /// Number of 32-bit words in the Mpbr data buffer. A User file with more values is cut to this
    /// count, and one with fewer is padded with zeros.
    /// </summary>
    private const int MPBR_BUFFER_LENGTH = 48;
    /// <summary>
    /// One row per evaluated direction, in I2R then R2I order, for the results table.
    /// </summary>
    private readonly List<(string Direction, ulong Packets, ulong BtuErrors, string Result)> _results = new();

    private MpbrTestConfiguration _testConfiguration => (MpbrTestConfiguration)mTestConfiguration;

    public MpbrTest(ILogger logger,
        IFlow<StepStatistics, XvtCmdMarginTestConfigRequestV1> stepFlow,
        MpbrTestConfiguration testConfiguration,
        NICInformation deviceInformation)
        : base(logger, stepFlow, null!, testConfiguration, deviceInformation, STATISTICS_MESSAGE_TEST_NAME)
    {
    }

    protected override void StartLogic()
    {
        // The driver is reset once, before the first direction, and not between the two
        // directions.
        mFlowStep.ResetDriver();
        // Built once and shared by both directions. For the User source the file is read here, so
        // a missing file or a bad value throws before any traffic runs.
        var mpbrConfig = GetMpbrConfiguration();

        foreach (var direction in new[] { XvtMarginTestDirectionV1.TxRx, XvtMarginTestDirectionV1.RxTx })
        {
            // A stop between directions returns before the pass/fail check, so a stopped run does
            // not throw a test failure.
            if (mTestRunningCts.IsCancellationRequested)
            {
                return;
            }
            // Each direction runs one measurement period of duration 100 after a delay of one
            // period, with the histogram requested.
            var stepConfigurations = new XvtCmdMarginTestConfigRequestV1
            {
                Direction = direction,
                IsHistRequired = 1,
                TxControl = { TxSource = XvtMarginTestTxSourceV1.XvtMarginTestTxSourceMpbr, Mpbrconfig = mpbrConfig },
                TimingConfig =
                {
                    PeriodsDelay = 1,
                    PeriodsCount = 1,
                    PeriodDuration = 100
                }
            };
            // The results are read below from _stepBufferedStatistics. That map is keyed by
            // BusTrafficDirectionStep, not by the request direction.
            BufferStatistics(stepConfigurations);
        }

        var isTestPass = true;
        foreach (var direction in new[] { BusTrafficDirectionStep.I2R, BusTrafficDirectionStep.R2I })
        {
            var statistics = _stepBufferedStatistics[direction][BusTrafficTypeStep.Mpbr].ToStepPacketStatistics();
            // A direction with no counted 16-BTU packets fails even when its bit error rate
            // passes, so silent traffic cannot pass.
            var isPass = statistics.NumberOf16BtuPackets > 0 && statistics.IsBerPass;
            // Both directions are always evaluated, reported and added to the table, even after
            // the first one fails.
            isTestPass &= isPass;
            _results.Add((direction.ToString(), statistics.NumberOf16BtuPackets, statistics.ErrorBits, isPass ? "PASS" : "FAIL"));
            PushMessages(new GenericStringMessage("message",
                $"Mpbr {direction}: packets {statistics.NumberOf16BtuPackets}, BTU errors {statistics.ErrorBits}, BER {statistics.Ber}: {(isPass ? "Pass" : "Fail")}"));
        }

        // The table and the completion message are pushed here because the exception skips the
        // calls that TestBase.Start makes after StartLogic.
        if (!isTestPass)
        {
            PrintResultsTable();
            PushTestCompletedMessage();
            throw new TestResultFailException("Mpbr Test Failed");
        }
    }

    /// <summary>
    /// The User source sends the numbers read from UserDataFilePath (decimal or 0x hex, separated
    /// by spaces, commas or new lines), padded with zeros to the buffer length.
    /// </summary>
    private XvtMpbrConfigV1 GetMpbrConfiguration()
    {
        // The buffer is always allocated zero-filled. The Urm and Regular sources leave it that
        // way and select an internal buffer instead. Any other source value leaves BufferSelect at
        // its default.
        var mpbrConfig = new XvtMpbrConfigV1 { MpbrDataBuff = new uint[MPBR_BUFFER_LENGTH] };
        switch (_testConfiguration.MpbrDataSource)
        {
            case MpbrDataSource.Urm:
                mpbrConfig.BufferSelect = XvtMarginTestMpbrBufferSelect.XvtMarginTestMpbrBufSelectInternalBuffUrmMode;
                break;
            case MpbrDataSource.Regular:
                mpbrConfig.BufferSelect = XvtMarginTestMpbrBufferSelect.XvtMarginTestMpbrBufSelectInternalBuffRegularMode;
                break;
            case MpbrDataSource.User:
                mpbrConfig.BufferSelect = XvtMarginTestMpbrBufferSelect.XvtMarginTestMpbrBufSelectUserProvidedBuff;
                // Base 16 conversion accepts the 0x prefix, so "0x1F, 10" gives 31 and 10. A word
                // that is not a number throws FormatException. A negative decimal, or one above
                // uint.MaxValue, throws OverflowException. Because Take runs before ToArray, words
                // after the first 48 are never converted.
                var words = File.ReadAllText(_testConfiguration.UserDataFilePath)
                    .Split(new[] { ' ', ',', '\n', '\r', '\t' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(word => Convert.ToUInt32(word, word.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? 16 : 10))
                    .Take(MPBR_BUFFER_LENGTH).ToArray();
                // Only the values read are copied and the remaining words stay zero, so a file
                // with no values sends an all-zero buffer.
                Array.Copy(words, mpbrConfig.MpbrDataBuff, words.Length);
                break;
        }
        return mpbrConfig;
    }

    protected override void PrintResultsTable()
    {
        var table = new TextTable();
        // Header order must match the order of the selectors that follow.
        table.LoadData(_results, new[] { "Direction", "16 BTU Packets", "BTU Errors", "Result" },
            u => u.Direction,
            u => u.Packets,
            u => u.BtuErrors,
            u => u.Result);
        // When mLogger is null the table is built but not logged.
        mLogger?.Info(table.ToStringTable());
    }

    protected override void PushStartTestMessage()
    {
        PushMessages(new GenericStringMessage("message", "Start Mpbr Test:"));
    }

    protected override void PushTestCompletedMessage()
    {
        PushMessages(new GenericStringMessage("message", "Mpbr test completed"));
    }
}
