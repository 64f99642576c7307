/*
 * Runs a STEP margin test on the device. For each of the two traffic directions it reads the
 * calibrated margin settings, then steps the receive delay taps away from them. On a full run it
 * also steps fine Tx bias and Tx equalizer values. Every setting is sent to the device and its
 * error statistics are collected. All sweeps share one mutable request object, _configRequest:
 * each sweep edits fields in place and then restores the calibrated values from the device
 * response, so the next sweep starts from calibration. RunRxDelaySweep is the core, and the bias
 * and equalizer sweeps call it once per value they set. Every executed setting becomes a
 * SweepStatisticsData row written to a CSV file and kept in a list. That list drives the
 * completion percentage and the final verdict, which throws TestResultFailException when any Rx
 * delay sweep row reports Fail.
 */
using System.Linq.Expressions;
using CituInfra.Enums;
using CituInfra.Exceptions;
using CituInfra.Flows;
using CituInfra.Handler;
using CituInfra.Modules;
using CituInfra.Statistics.STEP;
using CituInfra.Tests.Marginal.Messages;
using OEMToolsCore.Enums;
using OEMToolsCore.Logger;
using OEMToolsCore.Messages;
using XvtCommandsDotNetWrapper.WifiCommands;
using XvtCommandsDotNetWrapper.WifiCommands.Enums;

namespace CituInfra.Tests.Marginal.STEP
{
    /// <summary>
    /// Derives from TestBase, which supplies mTestRunningCts, mLogger, mTestConfiguration,
    /// PushMessages and the StartLogic hook this class overrides.
    /// </summary>
    public class MarginalTestStep : TestBase
    {
        /// <summary>
        /// Margin-type label for plain Rx delay sweeps; only rows with this label count toward the
        /// final verdict in CreateMarginalTestResult.
        /// </summary>
        public const string RX_DELAY_SWEEP_NAME = "RxDelaySweep";
        /// <summary>
        /// Margin-type label given to the Rx delay sweeps run under each fine Tx bias value.
        /// </summary>
        public const string TX_BIAS_SWEEP_NAME = "TxBiasSweep";

        /// <summary>
        /// The single request that every sweep mutates in place and SendConfiguration sends. The
        /// sweeps rely on restoring it from the calibrated response between stages, so a stage that
        /// does not restore it leaks its settings into the next.
        /// </summary>
        private XvtCmdMarginTestConfigRequestV1 _configRequest;
        private readonly IFlow<StepStatistics, XvtCmdMarginTestConfigRequestV1> mTestFlow;
        private readonly ICituDeviceHandler mDeviceHandler;
        /// <summary>
        /// Total period duration per setting, chosen from the confidence level. SendConfiguration
        /// splits it into 100_000 chunks, so 3_000_000 gives 30 device runs whose statistics are
        /// summed.
        /// </summary>
        private readonly uint mIndexTestDuration;
        /// <summary>
        /// Denominator for the completion percentage: the per-direction estimate times the two
        /// directions, for example 1750 × 2 = 3500 on a full run.
        /// </summary>
        private int _totalNumberOfIterations;

        /// <summary>
        /// Upper bound for every Rx delay tap; the sweeps stop, or skip a step, once a tap would
        /// pass 15.
        /// </summary>
        const int MAX_DELAY_CALIBRATION_VALUE = 15;
        /// <summary>
        /// Upper bound for the fine Tx bias sweep.
        /// </summary>
        const int MAX_BIAS_CALIBRATION_VALUE = 8;
        /// <summary>
        /// Window for the summed delay 1, 2 and 3 offsets; on a short run, settings outside it are
        /// skipped.
        /// </summary>
        private const int SHORT_RUN_TOTAL_OFFSET_MIN_RANGE = -5;
        private const int SHORT_RUN_TOTAL_OFFSET_MAX_RANGE = 5;
        private const int LOW_CONFIDENCE_DURATION_MS = 300;
        private const int MED_CONFIDENCE_DURATION_MS = 1000;
        private const int HIGH_CONFIDENCE_DURATION_MS = 3000;

        // The estimated number is calculated for a full run on a single direction.
        // Calculated by going over all options in a run and calculating the overall iteration counts.
        // The measure the percentage of the test passed, it is being calculated at the end of each iteration.
        private const int ESTIMATED_NUMBER_OF_ITERATIONS_PER_DIRECTION_FULL_RUN = 1750;
        // The estimated number of iterations on a short run.
        private const int ESTIMATED_NUMBER_OF_ITERATIONS_PER_DIRECTION_SHORT_RUN = 11;

        /// <summary>
        /// Typed view of the base configuration. The cast holds because the constructor hands the
        /// base a MarginalTestStepConfiguration.
        /// </summary>
        private MarginalTestStepConfiguration _testConfiguration =>
            (MarginalTestStepConfiguration)mTestConfiguration;

        private readonly string mCsvResultsFilePath;

        /// <summary>
        /// Timestamped default file name, fixed when the object is built. Field initializers run
        /// before the constructor body, so the name is ready when the path is chosen.
        /// </summary>
        private string TEST_CSV_FILE_NAME = $"StepMarginalTest_{DateTime.Now:MM_dd_yyyy_hh_mm_ss}.csv";
        /// <summary>
        /// Every executed setting from both directions and all sweeps, in run order. Its count
        /// drives the percentage and its Rx delay rows drive the verdict.
        /// </summary>
        private List<SweepStatisticsData> _marginalTestSweepStatsList = [];
        /// <summary>
        /// Starts true and is changed only by CreateMarginalTestResult, so a cancelled run, which
        /// skips that call, never raises the failure exception.
        /// </summary>
        private bool _isTestPass = true;

        public MarginalTestStep(ILogger logger,
            IFlow<StepStatistics, XvtCmdMarginTestConfigRequestV1> testFlow,
            MarginalTestStepConfiguration testConfiguration,
            NICInformation deviceInformation,
            ICituDeviceHandler deviceHandler) :
            base(logger, testConfiguration, deviceInformation)
        {
            mTestFlow = testFlow;
            
            // Any confidence value other than Low, Medium or High stops construction with
            // ArgumentOutOfRangeException.
            switch (testConfiguration.ConfidenceLevel)
            {
                case ConfidenceLevel.Low:
                    mIndexTestDuration = 300_000; // 300ms @1Gbps
                    break;
                case ConfidenceLevel.Medium:
                    mIndexTestDuration = 1_000_000; // 1s @1Gbps
                    break;
                case ConfidenceLevel.High:
                    mIndexTestDuration = 3_000_000; // 3s @1Gbps
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            
            // A null or empty CSV path falls back to the timestamped file in the working
            // directory.
            mCsvResultsFilePath = string.IsNullOrEmpty(testConfiguration.CsvTestOutputPath) ? Path.Join(".", TEST_CSV_FILE_NAME) : testConfiguration.CsvTestOutputPath;

            mDeviceHandler = deviceHandler;
            // Builds the request defaults here so _configRequest is not null when StartLogic runs.
            InitRequestConfiguration();
        }

        protected override void StartLogic()
        {
            // Resetting the driver makes sure the margin configuration in the chip is back to default
            mDeviceHandler.ResetDriver();

            // Both directions are tested, in this order; the list size also scales the iteration
            // estimate.
            List<XvtMarginTestDirectionV1> directions =
                [XvtMarginTestDirectionV1.TxRx, XvtMarginTestDirectionV1.RxTx];

            // calculate the total number of iterations
            var iterationsPerDirection = _testConfiguration.IsFullRun
                ? ESTIMATED_NUMBER_OF_ITERATIONS_PER_DIRECTION_FULL_RUN
                : ESTIMATED_NUMBER_OF_ITERATIONS_PER_DIRECTION_SHORT_RUN;
            _totalNumberOfIterations = iterationsPerDirection * directions.Count;
            // Bidirectional mode sets the Tx source once, before the loop. It holds for both
            // directions because SetRequestConfigFromResponse does not touch TxControl.
            if (_testConfiguration.IsMarginalStepBiDirectional)
                _configRequest.TxControl.TxSource = XvtMarginTestTxSourceV1.Both;
            // Creates or overwrites the results file with the header row, so rows from an earlier
            // run with the same path are lost.
            CreateCsvFileHeaders();

            foreach (var direction in directions)
            {
                // Cancellation is checked per direction as well as inside the sweeps, so a stop
                // request skips the remaining direction entirely.
                if (mTestRunningCts.IsCancellationRequested)
                    break;

                // Each direction has its own calibrated values. They are copied into the request
                // and also kept as the baseline that every offset and reset refers to.
                XvtCmdMarginTestConfigResponseV1 initialConfig = mDeviceHandler.GetMarginStepConfiguration(direction);
                SetRequestConfigFromResponse(initialConfig);
                // Set after the copy; the HANA check in RunRxDelaySweep and the statistics cast in
                // SendConfiguration both read this direction.
                _configRequest.Direction = direction;
                RunRxDelaySweep(initialConfig);

                // A short run does only the Rx delay sweep per direction. A full run adds one
                // delay sweep per fine bias value and 20 more for the equalizer grid.
                if (_testConfiguration.IsFullRun)
                {
                    RunFineTxBiasSweep(initialConfig);
                    RunTxEqualizerSweep(initialConfig);
                }
            }
            
            // The summary, table and verdict are produced only for an uncancelled run. The forced
            // 100 covers any gap between the estimate and the actual row count.
            if (!mTestRunningCts.IsCancellationRequested)
            {
                PushMessages(new MarginalTestPercentageMessage(100));
                
                SendTableHeadersMessage();
                PushMessages(new MarginalStepTestMessage(CreateMarginalTestResult(_marginalTestSweepStatsList)));
            }

            // Failure is reported by pushing the completed message and then throwing, so the
            // caller sees the exception instead of a normal return.
            if (!_isTestPass)
            {
                PushTestCompletedMessage();
                throw new TestResultFailException("Marginal Test Failed");
            }
        }

        /// <summary>
        /// Column names for the summary table, sent just before the result message whose entries
        /// fill it.
        /// </summary>
        private void SendTableHeadersMessage()
        {
            var headers = new List<string> { "Sweep", "Result" };
            PushMessages(new TableHeadersMessage(headers));
        }

        private int CalculateTotalNumberOfIterations(XvtCmdMarginTestConfigResponseV1 initialConfig)
        {
            int fineTxBiasOffset = 0;
            int currentFineTxBiasMin = Math.Max(0, initialConfig.TxBias.FineBias.Value - 1);
            int currentFineTxBiasMax = Math.Max(MAX_DELAY_CALIBRATION_VALUE, initialConfig.TxBias.FineBias.Value + 1);
            fineTxBiasOffset = currentFineTxBiasMax - currentFineTxBiasMin;

            var delay3SweepOffset = initialConfig.RxTdc.TdcDelay3.Value; // For the first part

            int delay1245Sweep = (MAX_DELAY_CALIBRATION_VALUE - Math.Min(initialConfig.RxTdc.TdcDelay4.Value, initialConfig.RxTdc.TdcDelay1.Value)) +
                                 (MAX_DELAY_CALIBRATION_VALUE - Math.Min( initialConfig.RxTdc.TdcDelay2.Value, initialConfig.RxTdc.TdcDelay5.Value));

            var secondPartDelay3SweepOffset = MAX_DELAY_CALIBRATION_VALUE - initialConfig.RxTdc.TdcDelay3.Value + 1; // For the second part


            return delay3SweepOffset + delay1245Sweep + secondPartDelay3SweepOffset + fineTxBiasOffset;
        }

        /// <summary>
        /// Runs a whole Rx delay sweep for each fine Tx bias value within one step of calibration,
        /// clamped to 0..8. For example, a calibrated 4 gives 3, 4 and 5, and a calibrated 0 gives
        /// 0 and 1.
        /// </summary>
        private void RunFineTxBiasSweep(XvtCmdMarginTestConfigResponseV1 initialConfig)
        {
            string superSweepName = $"{TX_BIAS_SWEEP_NAME}";
            
            SetRequestConfigFromResponse(initialConfig);

            var currentFineTxBiasMin = Math.Max(0, initialConfig.TxBias.FineBias.Value - 1);
            var currentFineTxBiasMax = Math.Min(MAX_BIAS_CALIBRATION_VALUE,
                initialConfig.TxBias.FineBias.Value + 1);

            var fineTxBiasValue = currentFineTxBiasMin;
            while (fineTxBiasValue <= currentFineTxBiasMax)
            {
                if (mTestRunningCts.IsCancellationRequested)
                    break;

                // Set on every pass because RunRxDelaySweep restores the calibrated fine bias when
                // it finishes.
                SetParameter(ref _configRequest.Config.TxBias.FineBias, fineTxBiasValue);

                RunRxDelaySweep(initialConfig, superSweepName);

                fineTxBiasValue++;
            }
            
            // Leaves the request at calibration, whatever the last pass or a cancel break left
            // behind.
            SetRequestConfigFromResponse(initialConfig);
        }

        /// <summary>
        /// Runs a whole Rx delay sweep for each Cbst and Rx PMOS cap pair. Cbst goes from max(0, 7
        /// − 3) = 4 to min(7, 7 + 0) = 7 across five cap values, so 4 × 5 = 20 sweeps. The Cbst
        /// range is built from a fixed 7, not from the calibrated Cbst.
        /// </summary>
        private void RunTxEqualizerSweep( XvtCmdMarginTestConfigResponseV1 initialConfig)
        {
            SetRequestConfigFromResponse(initialConfig);
            string superSweepName = "TxEqualizer";
            var initialTxEqualizerCbst = 7;
            var txEqualizerMinRange = 3;
            var txEqualizerMaxRange = 0;
            // The third entry is the delay limit constant, so the cap values are 3, 7, 15, 31 and
            // 63.
            int[] pmosCapCalibrationValues = [3, 7, MAX_DELAY_CALIBRATION_VALUE, 31, 63];

            var cbstMinValue = Math.Max(0, initialTxEqualizerCbst - txEqualizerMinRange);
            var cbstMaxValue = Math.Min(7, initialTxEqualizerCbst + txEqualizerMaxRange);
            for (int cbstValue = cbstMinValue; cbstValue <= cbstMaxValue; cbstValue++)
            {
                foreach (var pmosCapValue in pmosCapCalibrationValues)
                {
                    // Both fields are set inside the inner loop because each RunRxDelaySweep call
                    // ends by restoring the calibrated values.
                    SetParameter(ref _configRequest.Config.TxEqualizer.TxEqualizerCbst, cbstValue);
                    SetParameter(ref _configRequest.Config.RxPmosCap, pmosCapValue);
                    RunRxDelaySweep(initialConfig, superSweepName);
                }
            }
            
            SetRequestConfigFromResponse(initialConfig);
        }
        
        private void SendTestCompletionPercentageMessage()
        {
            var executedIterationCount = _marginalTestSweepStatsList.Count();
            // Executed settings over the estimate; for example, 11 rows of 22 gives 50. The
            // estimate is not an exact count, so StartLogic pushes the final 100 separately.
            var testCompletionPercentage = (double)executedIterationCount / _totalNumberOfIterations * 100;
            PushMessages(new MarginalTestPercentageMessage(testCompletionPercentage));
        }

        /// <summary>
        /// Sweeps the Rx delay taps around calibration and restores calibration afterwards. First,
        /// delays 1/4 and 2/5 are each lowered by the smaller tap of their pair, so that tap
        /// becomes 0; for example, delay 1 at 6 and delay 4 at 4 give an offset of −4, so 2 and 0.
        /// Then delay 3 is swept below calibration, pairs 1/4 and 2/5 are raised step by step, and
        /// delay 3 is swept above calibration.
        /// </summary>
        private void RunRxDelaySweep(XvtCmdMarginTestConfigResponseV1 initialConfig, string superSweepName = "")
        {
            // The bias and equalizer sweeps pass their own label; a direct call labels its rows
            // RxDelaySweep.
            var marginType = superSweepName == string.Empty ? RX_DELAY_SWEEP_NAME : superSweepName;

            var delay14MinOffset = Math.Min(initialConfig.RxTdc.TdcDelay1.Value, initialConfig.RxTdc.TdcDelay4.Value) * -1;
            var delay25MinOffset = Math.Min(initialConfig.RxTdc.TdcDelay2.Value, initialConfig.RxTdc.TdcDelay5.Value) * -1;

            SetParameter(ref _configRequest.Config.RxTdc.TdcDelay1, initialConfig.RxTdc.TdcDelay1.Value + delay14MinOffset);
            SetParameter(ref _configRequest.Config.RxTdc.TdcDelay2, initialConfig.RxTdc.TdcDelay2.Value + delay25MinOffset);
            SetParameter(ref _configRequest.Config.RxTdc.TdcDelay4, initialConfig.RxTdc.TdcDelay4.Value + delay14MinOffset);
            SetParameter(ref _configRequest.Config.RxTdc.TdcDelay5, initialConfig.RxTdc.TdcDelay5.Value + delay25MinOffset);

            // First part of the test - sweep delay 3 from 0 up to the calibration value
            if (mDeviceHandler.GetHwType() == HwType.HANA && _configRequest.Direction != XvtMarginTestDirectionV1.RxTx)
            {
                // Together with the branch below, this skips the delay 3 halves only for HANA
                // hardware in the RxTx direction; the 1/2/4/5 sweep runs in every case.
                Delay3SweepFirstHalf(initialConfig, marginType);
            }
            else if (mDeviceHandler.GetHwType() != HwType.HANA)
            {
                Delay3SweepFirstHalf(initialConfig, marginType);
            }

            // Starts from the lowered 1/4 and 2/5 values set above, with delay 3 back at
            // calibration.
            Delay1245Sweep(initialConfig, marginType);

            // Second part of the test - sweep delay 3 from - from calibration value up to 15
            if (mDeviceHandler.GetHwType() == HwType.HANA && _configRequest.Direction != XvtMarginTestDirectionV1.RxTx)
            {
                Delay3SweepSecondHalf(initialConfig, marginType);
            }
            else if (mDeviceHandler.GetHwType() != HwType.HANA)
            {
                Delay3SweepSecondHalf(initialConfig, marginType);
            }
            // Reset the config values
            SetRequestConfigFromResponse(initialConfig);
        }

        /// <summary>
        /// Net shift of delays 1, 2 and 3 from calibration; delays 4 and 5 are left out of the sum.
        /// For example, offsets of −4, −3 and 0 give −7.
        /// </summary>
        private int GetTotalRxDelayOffset(XvtCmdMarginTestConfigResponseV1 initialConfig)
        {
            var delay1Offset = _configRequest.Config.RxTdc.TdcDelay1.Value - initialConfig.RxTdc.TdcDelay1.Value;
            var delay2Offset = _configRequest.Config.RxTdc.TdcDelay2.Value - initialConfig.RxTdc.TdcDelay2.Value;
            var delay3Offset = _configRequest.Config.RxTdc.TdcDelay3.Value - initialConfig.RxTdc.TdcDelay3.Value;

            return delay1Offset + delay2Offset + delay3Offset;

        }

        /// <summary>
        /// On a full run every setting is executed. On a short run only settings whose net offset
        /// is within −5..5 are executed, so −7 is skipped and −5 is run.
        /// </summary>
        private void ExecuteIteration(XvtCmdMarginTestConfigResponseV1 initialConfig, string marginType)
        {
            // Send configuration to the chip and run statistics if the margin configuration offset is within the allowed limits
            if (GetTotalRxDelayOffset(initialConfig) >= SHORT_RUN_TOTAL_OFFSET_MIN_RANGE && 
                GetTotalRxDelayOffset(initialConfig) <= SHORT_RUN_TOTAL_OFFSET_MAX_RANGE)
            {
                SendConfigAndSaveStatistics(initialConfig, marginType);
                return;
            }

            // If we are doing a full run, run any margin configuration that might cause a fail result
            if (!_testConfiguration.IsFullRun)
                return;

            SendConfigAndSaveStatistics(initialConfig, marginType);
        }

        /// <summary>
        /// Adds the list entry before the percentage update, so the count includes this setting.
        /// </summary>
        private void SendConfigAndSaveStatistics(XvtCmdMarginTestConfigResponseV1 initialConfig, string marginType)
        {
            var stepStatistics = SendConfiguration();
            // Passes both the baseline and the current request, so the row can hold the calibrated
            // and applied values side by side.
            var currentTestStats = new SweepStatisticsData(marginType, initialConfig, _configRequest, stepStatistics);
            currentTestStats.WriteCsvDataToFile(mCsvResultsFilePath);
            _marginalTestSweepStatsList.Add(currentTestStats);
            SendTestCompletionPercentageMessage();
        }

        /// <summary>
        /// Sweeps delay 3 from 0 up to one below calibration, with delays 1/2/4/5 at their lowered
        /// values. A calibration of 0 gives no settings, and a calibration of 5 gives 0..4. Delay 3
        /// is put back to calibration even after a cancel break.
        /// </summary>
        private void Delay3SweepFirstHalf(XvtCmdMarginTestConfigResponseV1 initialConfig, string marginType)
        {
            for (int delay3Value = 0; delay3Value < initialConfig.RxTdc.TdcDelay3.Value; delay3Value++)
            {
                if (mTestRunningCts.IsCancellationRequested)
                    break;

                SetParameter(ref _configRequest.Config.RxTdc.TdcDelay3, delay3Value);

                ExecuteIteration(initialConfig, marginType);
            }

            // Reset to calibration value
            SetParameter(ref _configRequest.Config.RxTdc.TdcDelay3, initialConfig.RxTdc.TdcDelay3.Value); 
        }

        private void Delay3SweepSecondHalf(XvtCmdMarginTestConfigResponseV1 initialConfig, string marginType)
        {
            // Raises delays 1/2/4/5 by one common offset so the largest reaches 15, then sweeps
            // delay 3 from calibration + 1 to 15. For example, taps of 6, 4, 5 and 3 give an
            // offset of 9 and values 15, 13, 14 and 12, while delay 3 calibrated at 15 gives no
            // settings. Delay 3 is left at its last value for RunRxDelaySweep to restore.
            var delay1245Offset = MAX_DELAY_CALIBRATION_VALUE - Max(initialConfig.RxTdc.TdcDelay1.Value,
                initialConfig.RxTdc.TdcDelay2.Value, initialConfig.RxTdc.TdcDelay4.Value, initialConfig.RxTdc.TdcDelay5.Value);
            
            SetParameter(ref _configRequest.Config.RxTdc.TdcDelay1, initialConfig.RxTdc.TdcDelay1.Value + delay1245Offset);
            SetParameter(ref _configRequest.Config.RxTdc.TdcDelay2, initialConfig.RxTdc.TdcDelay2.Value + delay1245Offset);
            SetParameter(ref _configRequest.Config.RxTdc.TdcDelay4, initialConfig.RxTdc.TdcDelay4.Value + delay1245Offset);
            SetParameter(ref _configRequest.Config.RxTdc.TdcDelay5, initialConfig.RxTdc.TdcDelay5.Value + delay1245Offset);

            for (int delay3Value = initialConfig.RxTdc.TdcDelay3.Value+1;
                 delay3Value <= MAX_DELAY_CALIBRATION_VALUE; delay3Value++)
            {
                if (mTestRunningCts.IsCancellationRequested)
                    break;

                SetParameter(ref _configRequest.Config.RxTdc.TdcDelay3, delay3Value);

                ExecuteIteration(initialConfig, marginType);
            }
        }

        /// <summary>
        /// Raises pair 1/4 and pair 2/5 one step at a time in turn, running a setting after each
        /// step, until either pair would pass 15. For example, delays 1/4 calibrated at 6/4 start
        /// from 2/0 and climb to 15/13. When delay 1 would reach 16 the loop stops, and nothing
        /// further runs in that pass.
        /// </summary>
        private void Delay1245Sweep(XvtCmdMarginTestConfigResponseV1 initialConfig, string marginType)
        {
            bool reachedMaxValueDelay1 = false;
            bool reachedMaxValueDelay2 = false;

            // These offsets start negative because RunRxDelaySweep has already lowered the taps;
            // each loop pass adds 1.
            var delay1Offset = _configRequest.Config.RxTdc.TdcDelay1.Value - initialConfig.RxTdc.TdcDelay1.Value;
            var delay2Offset = _configRequest.Config.RxTdc.TdcDelay2.Value - initialConfig.RxTdc.TdcDelay2.Value;

            // Runs the lowered starting point once, before any step.
            ExecuteIteration(initialConfig, marginType);
            while (!(reachedMaxValueDelay1 || reachedMaxValueDelay2) && !mTestRunningCts.IsCancellationRequested)
            {
                delay1Offset = delay1Offset + 1;
                reachedMaxValueDelay1 = SetRxDelayValue(ref _configRequest.Config.RxTdc.TdcDelay1, reachedMaxValueDelay1,
                    initialConfig.RxTdc.TdcDelay1.Value, delay1Offset);
                // Receives delay 1's flag, so delay 4 is not moved once delay 1 has passed the
                // limit; delay 4 can also set the flag on its own.
                reachedMaxValueDelay1 = SetRxDelayValue(ref _configRequest.Config.RxTdc.TdcDelay4, reachedMaxValueDelay1,
                    initialConfig.RxTdc.TdcDelay4.Value, delay1Offset);


                // Checks both flags so that a pair which has just passed the limit does not
                // trigger a run with a half-updated pair.
                if (!reachedMaxValueDelay1 && !reachedMaxValueDelay2)
                {
                    ExecuteIteration(initialConfig, marginType);
                }
                
                delay2Offset = delay2Offset + 1;
                reachedMaxValueDelay2 = SetRxDelayValue(ref _configRequest.Config.RxTdc.TdcDelay2, reachedMaxValueDelay2,
                    initialConfig.RxTdc.TdcDelay2.Value, delay2Offset);
                reachedMaxValueDelay2 = SetRxDelayValue(ref _configRequest.Config.RxTdc.TdcDelay5, reachedMaxValueDelay2,
                    initialConfig.RxTdc.TdcDelay5.Value, delay2Offset);

                if (!reachedMaxValueDelay1 && !reachedMaxValueDelay2)
                {
                    ExecuteIteration(initialConfig, marginType);
                }
            }
            
        }

        /// <summary>
        /// Called only with the four delay values here; LINQ Max throws on an empty array.
        /// </summary>
        private static int Max(params int[] numbers) => numbers.Max();

        /// <summary>
        /// The Direction and PeriodDuration set here are overwritten before any send: StartLogic
        /// sets the direction and SendConfiguration sets the duration.
        /// </summary>
        private void InitRequestConfiguration()
        {
            _configRequest = new XvtCmdMarginTestConfigRequestV1();
            _configRequest.Direction = XvtMarginTestDirectionV1.RxTx;
            _configRequest.TimingConfig.PeriodsCount = 1;
            _configRequest.TimingConfig.PeriodDuration = 100;
            _configRequest.TimingConfig.PeriodsDelay = 1;
            _configRequest.IsHistRequired = 1;
            _configRequest.IsMarginTest = 1;
        }

        /// <summary>
        /// Copies only each parameter's Value and leaves Type untouched, so a field marked Set by
        /// SetParameter stays marked Set, now with its calibrated value. TxControl, direction and
        /// timing are not copied.
        /// </summary>
        private void SetRequestConfigFromResponse(XvtCmdMarginTestConfigResponseV1 configResponse)
        {
            _configRequest.Config.RxTdc.TdcDelay1.Value = configResponse.RxTdc.TdcDelay1.Value;
            _configRequest.Config.RxTdc.TdcDelay2.Value = configResponse.RxTdc.TdcDelay2.Value;
            _configRequest.Config.RxTdc.TdcDelay3.Value = configResponse.RxTdc.TdcDelay3.Value;
            _configRequest.Config.RxTdc.TdcDelay4.Value = configResponse.RxTdc.TdcDelay4.Value;
            _configRequest.Config.RxTdc.TdcDelay5.Value = configResponse.RxTdc.TdcDelay5.Value;
            _configRequest.Config.RxTerm.Value = configResponse.RxTerm.Value;
            _configRequest.Config.TxTerm.Value = configResponse.TxTerm.Value;
            _configRequest.Config.TxBias.CoarseBias.Value = configResponse.TxBias.CoarseBias.Value;
            _configRequest.Config.TxBias.FineBias.Value = configResponse.TxBias.FineBias.Value;
            _configRequest.Config.TxEqualizer.TxEqualizerCbst.Value =
                configResponse.TxEqualizer.TxEqualizerCbst.Value;
            _configRequest.Config.TxEqualizer.TxEqualizerRbst.Value =
                configResponse.TxEqualizer.TxEqualizerRbst.Value;
            _configRequest.Config.RxPmos.PmosN.Value = configResponse.RxPmos.PmosN.Value;
            _configRequest.Config.RxPmos.PmosP.Value = configResponse.RxPmos.PmosP.Value;
            _configRequest.Config.RxPmosCap.Value = configResponse.RxPmosCap.Value;
        }

        /// <summary>
        /// Once the flag is true, the parameter is left unchanged and true is returned. Otherwise
        /// base + offset is written if it is at most 15: base 6 with offset 9 writes 15, while
        /// offset 10 sets the flag instead.
        /// </summary>
        private bool SetRxDelayValue(ref XvtMarginTestStepIntParamV1 delayValue, bool delayExceededFlag, int baseValue,
            int offset)
        {
            if (!delayExceededFlag)
            {
                var currentDelayValue = baseValue + offset;
                if (currentDelayValue <= MAX_DELAY_CALIBRATION_VALUE)
                {
                    SetParameter(ref delayValue, currentDelayValue);
                }
                else
                {
                    delayExceededFlag = true;
                }
            }

            return delayExceededFlag;
        }

        /// <summary>
        /// Marks the parameter as Set along with its value; plain Value writes, such as those in
        /// SetRequestConfigFromResponse, leave Type as it was.
        /// </summary>
        private static void SetParameter(ref XvtMarginTestStepIntParamV1 param, int value)
        {
            param.Value = value;
            param.Type = XvtStepMarginTestParamTypeV1.Set;
        }

        /// <summary>
        /// Applies the configured duration and runs the current request on the device in 100_000
        /// chunks, summing the statistics with the StepStatistics += operator. For example, Low
        /// gives 300_000 / 100_000 = 3 runs and High gives 30. A cancel between chunks returns the
        /// statistics gathered so far. The LFSR error bits, packet count and histograms for the
        /// current direction are logged.
        /// </summary>
        private StepStatistics SendConfiguration()
        {
            // A direct enum cast, relying on matching underlying values between the request
            // direction and the statistics direction.
            BusTrafficDirectionStep dir = (BusTrafficDirectionStep)_configRequest.Direction;
            _configRequest.TimingConfig.PeriodDuration = mIndexTestDuration;
            
            // Create an object to hold the response
            StepStatistics stepStatistics = new();
            
            // In UVV and REV cards, the duration is capped at 100ms. If the test duration exceeds 100ms,
            // the flow needs to be split into iteration cycles, with each iteration having a duration of 100ms.
            if (_configRequest.TimingConfig.PeriodDuration > 100_000)
            {
                uint iterations = _configRequest.TimingConfig.PeriodDuration / 100_000;
                for (int i = 0; i < iterations; i++)
                {
                    // If the operator clicked the close button, stop the test
                    if (mTestRunningCts.IsCancellationRequested)
                        break;
                    // Start a new iteration
                    _configRequest.TimingConfig.PeriodDuration = 100_000;
                    // Each chunk resends the full request, with PeriodDuration forced to 100_000.
                    mDeviceHandler.SetMarginStepConfiguration(_configRequest);
                    var currentTestStatistics =
                        new StepStatistics(mDeviceHandler.GetStepStatistics(), (BusTrafficDirectionStep)_configRequest.Direction);
                    // Add the current iteration result to the test response
                    stepStatistics += currentTestStatistics;
                }

                var remainder = _configRequest.TimingConfig.PeriodDuration % 100_000;
                if (remainder > 0)
                {
                    _configRequest.TimingConfig.PeriodDuration = remainder;
                    mDeviceHandler.SetMarginStepConfiguration(_configRequest);
                    var currentTestStatistics =
                        new StepStatistics(mDeviceHandler.GetStepStatistics(), (BusTrafficDirectionStep)_configRequest.Direction);
                    // Add the current iteration result to the test response
                    stepStatistics += currentTestStatistics;
                }
            }
            else
            {
                mDeviceHandler.SetMarginStepConfiguration(_configRequest);
                var currentTestStats =
                    new StepStatistics(mDeviceHandler.GetStepStatistics(), (BusTrafficDirectionStep)_configRequest.Direction);
                // Add the current iteration result to the test response
                stepStatistics += currentTestStats;
            }

            var statsString = $"Step LFSR Statistics:{Environment.NewLine}" +
                              $"Error bits: {stepStatistics[dir][BusTrafficTypeStep.Lfsr].ToStepPacketStatistics().ErrorBits}{Environment.NewLine}" +
                              $"NumOf16BtuPackets: {stepStatistics[dir][BusTrafficTypeStep.Lfsr].ToStepPacketStatistics().NumberOf16BtuPackets}{Environment.NewLine}" +
                              $"Histograms: {Environment.NewLine}";

            foreach (var hist in stepStatistics[dir].Histograms)
                statsString += $"Hist: {hist} ";

            mLogger.Info(statsString);

            return stepStatistics;
        }

        private void CreateCsvFileHeaders()
        {
            // The header's column order has to line up with the rows that SweepStatisticsData
            // writes to the same path.
            File.WriteAllText(mCsvResultsFilePath,
                $"direction,marginType,delay1 CalibVal,delay4 CalibVal,delay2 CalibVal,delay5 CalibVal,delay3 CalibVal,Fine Tx_bias CalibVal,Coarse Tx_bias CalibVal,Tx term CalibVal,RX_term CalibVal,Rbst CalibVal,Cbst CalibVal,PmosCap CalibVal," +
                $"delay1,delay4,delay2,delay5,delay3,Fine Tx_bias,Coarse Tx_bias,Tx term,RX_term,Rbst,Cbst,PmosCap,delay1_offset,delay2_offset,delay3_offset,delay4_offset,delay5_offset,total_delay_offset,abs_total_delay_offset,Fine Tx_bias offset,Coarse Tx_bias offset,Tx term offset,Rx term offset,Rbst offset,Cbst offset,PmosCap offst,current_num_of_16_btu_packages,error bits,Ber,power state status,verdict per margin type,verdict summary," +
                $"READ0_Hist_0_0_hi,READ0_Hist_0_5_hi,READ1_Hist_1_0_hi,READ1_Hist_1_5_hi,READ2_Hist_2_0_hi,READ2_Hist_2_5_hi,READ3_Hist_3_0_hi,READ3_Hist_3_5_hi,READ4_Hist_0_0_lo,READ4_Hist_0_5_lo,READ5_Hist_1_0_lo,READ5_Hist_1_5_lo,READ6_Hist_2_0_lo,READ6_Hist_2_5_lo,READ7_Hist_3_0_lo,READ7_Hist_3_5_lo," +
                $"Hist_0_hi,Hist_1_hi,Hist_2_hi,Hist_3_hi,Hist_0_lo,Hist_1_lo,Hist_2_lo,Hist_3_lo,Hist_0_hi_margin,Hist_1_hi_margin,Hist_2_hi_margin,Hist_3_hi_margin,Hist_0_lo_margin,Hist_1_lo_margin,Hist_2_lo_margin,Hist_3_lo_margin,Hist_margin,Hist_hilo_gap,Pass_Or_Fail{Environment.NewLine}");
        }

        /// <summary>
        /// Only RxDelaySweep rows decide the result; TxBiasSweep and TxEqualizer rows go to the CSV
        /// but not into the verdict. No such rows gives Pass, and any row whose IsPassOrFail is
        /// Fail, in any letter case, gives Fail. The method also sets _isTestPass as a side effect.
        /// </summary>
        private IEnumerable<MarginalStepParams> CreateMarginalTestResult(IEnumerable<SweepStatisticsData> sweepStatsList)
        {
            var marginalTestResults = new List<MarginalStepParams>();

            var rxDelaySweepStats = sweepStatsList.Where(s => s.MarginType == RX_DELAY_SWEEP_NAME).ToList();

            var rxDelaySweepResult = new MarginalStepParams
            {
                ParameterName = RX_DELAY_SWEEP_NAME,
                Result = rxDelaySweepStats.Any(s => string.Compare(s.IsPassOrFail, "Fail", StringComparison.OrdinalIgnoreCase) == 0) ? "Fail" : "Pass"
            };

            marginalTestResults.Add(rxDelaySweepResult);

            // The test passes only if all sweep results passed
            _isTestPass =  marginalTestResults.All(p => string.Compare(p.Result, "Pass", StringComparison.OrdinalIgnoreCase) == 0);

            return marginalTestResults;
        }

        protected override void PrintResultsTable()
        {
            // Currently this function is not being used
        }

        protected override void PushStartTestMessage()
        {
            PushMessages(new GenericStringMessage("message", "Starting Marginal Test:"));
        }

        /// <summary>
        /// Also called by StartLogic on the failure path, just before the exception is thrown.
        /// </summary>
        protected override void PushTestCompletedMessage()
        {
            PushMessages(new GenericStringMessage("message", "Marginal Test completed"));
        }
    }
}
