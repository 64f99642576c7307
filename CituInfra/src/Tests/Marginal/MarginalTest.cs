/*
 * Sweeps each enabled margining parameter across a window of values around its driver default and
 * grades how well the link holds up. StartLogic first builds the parameter list in
 * CreateMarginalParams, using masks chosen by hardware and MAC type. For each parameter it picks
 * the values to test with GetMarginalTestParamsIndexes and writes each value into the shared
 * flowConfigurations. It then runs traffic through the flow for a duration set by hardware type
 * and confidence level, and counts the values whose packet error rate in both directions stays at
 * or below an expected rate. The pass count is compared against per-device thresholds to give
 * Excellent, Good, Poor or Fail, and the average error rates are stored. Progress messages go out
 * after every value and every parameter; a cancellation returns early, before the final table
 * messages are sent.
 */
using OEMToolsCore.Enums;
using OEMToolsCore.Logger;
using OEMToolsCore.Messages;
using CituInfra.Configurations.CnvioMargining;
using CituInfra.Enums;
using CituInfra.Flows;
using System.Diagnostics;
using CituInfra.Modules;
using CituInfra.Statistics.CRF;
using CituInfra.Tests.Marginal.Messages;
using static OEMToolsCore.Constants.CommonConstants;

namespace CituInfra.Tests.Marginal
{
    /// <summary>
    /// StartLogic overrides the base hook; mTestConfiguration, mDeviceInformation, mLogger,
    /// mTestRunningCts and PushMessages are not declared here and come from TestBase.
    /// </summary>
    public class MarginalTest : TestBase
    {
        // Consts
        private const int NUMBER_OF_PACKETS = 10;
        private const string DEFAULT_MARGINING_CSV_NAME = "defaultMarginingParams.csv";
        // Fields
        private readonly Flow mTestFlow;
        /// <summary>
        /// Entries are appended by CreateMarginalParams and then reversed. StartLogic overwrites
        /// each entry's MinVal, MaxVal, Result and PER fields, and the same list is sent in the
        /// final MarginalTestMessage.
        /// </summary>
        private readonly List<MarginalParams> marginalParamsList = new List<MarginalParams>();
        /// <summary>
        /// One configuration object is reused for every Start and Stop. Its two margining structs
        /// are replaced with driver defaults at the start of each parameter and then changed once
        /// per tested value.
        /// </summary>
        private FlowConfigurations flowConfigurations;
        /// <summary>
        /// Changed only by ParseStatistics.
        /// </summary>
        private int _errorCount;
        private bool _isIndexFailed;

        /// <summary>
        /// The flow configuration is built once here. StartLogic later replaces its margining
        /// structs and sets SetCnvioConfig and WaitTimeForCrfStatistics.
        /// </summary>
        public MarginalTest(ILogger logger, IFlow<CRFStatistics, FlowConfigurations> testFlow,
            MarginalTestConfiguration basicTestConfiguration, NICInformation deviceInformation)
            : base(logger, basicTestConfiguration, deviceInformation)
        {
            // This is an explicit reference cast, so an IFlow implementation that is not a Flow
            // throws InvalidCastException during construction.
            mTestFlow = (Flow)testFlow;
            flowConfigurations = GetFlowConfigurations();
        }

        protected override void StartLogic()
        {
            mTestFlow.ResetDriver();
            CreateMarginalParams();

            // The duration is in seconds: it is multiplied by 1000 into milliseconds for the
            // timing loop, and it is multiplied by busSpeed in the expected error rate formula.
            GetTestDurationForIndex(out uint indexTestDuration, out double busSpeed);
            double currentProgressWithRounding = 0;
            // With an empty list this division gives positive infinity rather than an exception.
            // The parameter loop then never runs, so the value is never used. Example: with four
            // parameters, each parameter is worth 25 percent.
            double progressPerParameter = (100d / marginalParamsList.Count);
            int totalIndexesInAllParameters = 0;
            foreach (MarginalParams marginalParams in marginalParamsList)
            {
                // Counts the full MinVal..MaxVal range, so the per-index step can be smaller than
                // the share of the values actually swept. Progress is snapped back to
                // progressPerParameter times the parameter count after each parameter.
                totalIndexesInAllParameters += marginalParams.MaxVal - marginalParams.MinVal + 1;
            }
            double progressPerLoopInIndexes = 0;
            // This guard stops a division by zero when no parameter is enabled.
            if (totalIndexesInAllParameters != 0)
            {
                // Example: two parameters with ranges 0..7 and 0..31 give 8 + 32 = 40 indexes, so
                // each tested value adds 2.5 percent to the progress.
                progressPerLoopInIndexes = 100 / (double)totalIndexesInAllParameters;
            }

            // Counts the parameters that have finished. Progress is reset to this count times
            // progressPerParameter so the rounding of the per-value steps does not build up.
            int currParameterIndex = 0;
            foreach (MarginalParams marginalParams in marginalParamsList)
            {
                // A cancellation returns before SendTableHeadersMessage, so no results table is
                // sent for a cancelled run.
                if (mTestRunningCts.IsCancellationRequested)
                {
                    return;
                }
                mTestFlow.ResetDriver();

                // Get the values of expected excellent, good and poor.
                GetMarginalResultsValues(marginalParams.Name, out int minForExcellent, out int minForGood, out int minForPoor);

                // Get the indexes for Marginal Param Min, Max and Default Values
                List<int> marginalParamsTestIndexes = GetMarginalTestParamsIndexes(marginalParams.MinVal, marginalParams.MaxVal, marginalParams.DefaultVal, minForExcellent, false);
                // MinVal and MaxVal are narrowed to the lowest and highest value actually tested.
                // Example: range 0..7, default 3 and minForExcellent 4 give the values
                // 3,4,5,6,7,2,1, so MinVal becomes 1 and MaxVal becomes 7.
                marginalParams.MinVal = marginalParamsTestIndexes.Min();
                marginalParams.MaxVal = marginalParamsTestIndexes.Max();

                // Set to default and save DF margining values for future tests.
                flowConfigurations.CnvioMarginingCrfConfigurations = mTestFlow.GetDefaultMarginingConfigs().Item1.Clone();
                flowConfigurations.CnvioMarginingMacConfigurations = mTestFlow.GetDefaultMarginingConfigs().Item2.Clone();

                // Counts the tested values where neither direction's PER went above expectedPer.
                // The grading below compares this count with the thresholds.
                uint numberOfPasses = 0;
                double crfToMacTotalPercentageError = 0;
                double macToCrfTotalPercentageError = 0;

                // CRF parameters select SetCnvioConfig.Crf and MAC parameters select
                // SetCnvioConfig.Mac. The choice is written to the configuration again for every
                // value.
                SetCnvioConfig setCnvioConfig = marginalParams.IsCrf ? SetCnvioConfig.Crf : SetCnvioConfig.Mac;

                foreach (int currIndex in marginalParamsTestIndexes)
                {
                    if (mTestRunningCts.IsCancellationRequested)
                    {
                        return;
                    }
                    // The value is written under the parameter's name into both the CRF struct and
                    // the MAC struct, whichever struct the parameter came from.
                    flowConfigurations.CnvioMarginingCrfConfigurations = flowConfigurations.CnvioMarginingCrfConfigurations.SetStructPropertyValue(marginalParams.Name, currIndex);
                    flowConfigurations.CnvioMarginingMacConfigurations = flowConfigurations.CnvioMarginingMacConfigurations.SetStructPropertyValue(marginalParams.Name, currIndex);
                    flowConfigurations.SetCnvioConfig = setCnvioConfig;

                    // A fresh statistics object for each value. It adds up every Start and
                    // GetStatistics round inside the duration loop, and it is not cleared when a
                    // retry follows an exception.
                    CRFStatistics testStatistics = new CRFStatistics();
                    int numberOfRetries = 0;
                    bool isMarginalWithinTestDuration = false;
                    double expectedPer = 0;

                    // This runs at most two attempts. A run without an exception sets
                    // isMarginalWithinTestDuration and leaves the loop, even when payload errors
                    // raised numberOfRetries. Only an exception makes the loop try again, and a
                    // second exception leaves the flag false.
                    while (!isMarginalWithinTestDuration && numberOfRetries < 2)
                    {
                        if (mTestRunningCts.IsCancellationRequested)
                        {
                            return;
                        }
                        // wait between start and stop.
                        flowConfigurations.WaitTimeForCrfStatistics = TimeSpan.FromMilliseconds(200);
                        // formula ::  1 - (1 - Math.Exp(-k)) ^ ((Bus Speed)x(Time Period))
                        expectedPer = 1 - Math.Pow((1 - Math.Exp(Definitons.MARGINAL_EXPONENT_VALUE)), (indexTestDuration * busSpeed));

                        //We put the indexTestDuration in ms and also declare timer to take into account the time of a single iteration that we can subtract from the  remaining time.
                        int remainingIndexTestDuration = (int)indexTestDuration * 1000;
                        // The loop runs while the remaining time is at least zero, so it always
                        // runs at least once, and its last round can go past the budget. Example:
                        // 5 s becomes 5000 ms; rounds of 1200 ms leave 3800, 2600, 1400, 200 and
                        // then -1000, which gives five rounds.
                        try
                        {
                            while (remainingIndexTestDuration >= 0)
                            {
                                mLogger?.Info($"Remaining index test duration: {remainingIndexTestDuration} ms");
                                Stopwatch watch = new Stopwatch();
                                watch.Start();

                                mTestFlow.Start(flowConfigurations);
                                // Each round's statistics are added to the running total with the
                                // CRFStatistics + operator, so the PER read below covers the whole
                                // duration.
                                testStatistics += mTestFlow.GetStatistics(flowConfigurations.WaitTimeForCrfStatistics);

                                watch.Stop();
                                // Time spent in Start and GetStatistics, including the 200 ms
                                // wait, comes off the budget.
                                remainingIndexTestDuration -= (int)watch.ElapsedMilliseconds;

                                // Breaking here still lets the partial statistics be saved and the
                                // flow be stopped below. The return happens at the next
                                // cancellation check in the outer loops.
                                if (mTestRunningCts.IsCancellationRequested)
                                {
                                    break;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            mLogger.Log(LogLevel.Error, $"Exception occurred during param {marginalParams.Name} with value {currIndex}");
                            mLogger.Log(e);
                            // An exception counts as one retry, and the flow is stopped before the
                            // while condition is checked again. The statistics gathered before the
                            // exception are kept for the next attempt.
                            numberOfRetries++;
                            mTestFlow.Stop(flowConfigurations);
                            continue;
                        }


                        // Statistics are saved for every finished attempt, whether or not it had
                        // payload errors.
                        SaveStatisticsNoWait(testStatistics, flowConfigurations);

                        ulong macToCrfPayloadError = testStatistics[BusType.CNVIO][BusTrafficDirection.MacToCrf][BusTrafficType.Packets].ToCrfPacketStatistics().PayloadErrors;
                        ulong crfToMacPayloadError = testStatistics[BusType.CNVIO][BusTrafficDirection.CrfToMac][BusTrafficType.Packets].ToCrfPacketStatistics().PayloadErrors;
                        // Payload errors in either direction are logged and counted as a retry.
                        // They do not repeat the measurement, because the flag is set just below.
                        if (macToCrfPayloadError > 0 || crfToMacPayloadError > 0)
                        {
                            mLogger.Log(LogLevel.Error, $"Payload error for param {marginalParams.Name} with value {currIndex}");
                            numberOfRetries++;
                        }

                        // The flow is stopped once per finished attempt, and the success flag is
                        // set only after that stop.
                        mTestFlow.Stop(flowConfigurations);
                        isMarginalWithinTestDuration = true;
                    }

                    currentProgressWithRounding += progressPerLoopInIndexes;
                    // Progress rises after every value, including values whose measurement failed
                    // both attempts.
                    PushMessages(new MarginalTestPercentageMessage(currentProgressWithRounding));

                    // Values whose two attempts both threw add nothing to the pass count or to the
                    // PER sums. They are still counted in the divisor used for the averages below.
                    if (isMarginalWithinTestDuration && numberOfRetries <= 2)
                    {
                        double macToCrfPER = testStatistics[BusType.CNVIO][BusTrafficDirection.MacToCrf][BusTrafficType.Packets].ToCrfPacketStatistics().Per;
                        double crfToMacPER = testStatistics[BusType.CNVIO][BusTrafficDirection.CrfToMac][BusTrafficType.Packets].ToCrfPacketStatistics().Per;

                        // numberOfPasses is raised when neither direction's error rate exceeds
                        // expectedPer. A higher count means more values stayed within the expected
                        // rate.
                        if (!(macToCrfPER > expectedPer || crfToMacPER > expectedPer))
                        {
                            numberOfPasses += 1;
                        }

                        // These sums are divided by the number of tested values once the parameter
                        // is done. Example: PERs 0.01 and 0.03 over two values average to 0.02.
                        macToCrfTotalPercentageError += macToCrfPER;
                        crfToMacTotalPercentageError += crfToMacPER;
                    }
                }

                // Thresholds are checked from highest to lowest. Example: with 6 and 4, seven
                // passes give Excellent, five give Good, one gives Poor and zero gives Fail.
                if ((numberOfPasses) >= minForExcellent)
                {
                    marginalParams.Result = "Excellent";
                }
                else if ((numberOfPasses) >= minForGood)
                {
                    marginalParams.Result = "Good";
                }
                else if (numberOfPasses > 0)
                {
                    marginalParams.Result = "Poor";
                }
                else
                {
                    marginalParams.Result = "Fail";
                }
                currParameterIndex++;
                // Example: with four parameters, progress is reset to 50 after the second
                // parameter, whatever the per-value steps added up to.
                currentProgressWithRounding = progressPerParameter * currParameterIndex;

                crfToMacTotalPercentageError /= marginalParamsTestIndexes.Count;
                macToCrfTotalPercentageError /= marginalParamsTestIndexes.Count;

                marginalParams.CrfToMacPer = crfToMacTotalPercentageError;
                marginalParams.MacToCrfPer = macToCrfTotalPercentageError;

                PushMessages(new MarginalTestPercentageMessage(currentProgressWithRounding));
            }

            // The headers go out before the data message, so the column order in
            // SendTableHeadersMessage comes before the parameter rows.
            SendTableHeadersMessage();
            PushMessages(new MarginalTestMessage(marginalParamsList));
        }

        /// <summary>
        /// Maps the confidence level to a sleep constant. A level other than Low, Medium or High
        /// returns 0.
        /// </summary>
        private uint GetTestDurationForIndex()
        {
            uint testDuration = 0;

            switch (((MarginalTestConfiguration)mTestConfiguration).ConfidenceLevel)
            {
                case ConfidenceLevel.Low:
                    testDuration = Definitons.MARGINAL_SLEEP_CONFIDENCE_LEVEL_LOW;
                    break;
                case ConfidenceLevel.Medium:
                    testDuration = Definitons.MARGINAL_SLEEP_CONFIDENCE_LEVEL_MEDIUM;
                    break;
                case ConfidenceLevel.High:
                    testDuration = Definitons.MARGINAL_SLEEP_CONFIDENCE_LEVEL_HIGH;
                    break;
            }
            return testDuration;
        }

        /// <summary>
        /// The six listed hardware types use the HRP duration and bit-rate constants, and every
        /// other type uses the JFP ones. An unlisted confidence level leaves the duration at 0 but
        /// still sets the bus speed. Then expectedPer is 1 - base^0 = 0, and the timing loop runs
        /// once.
        /// </summary>
        private void GetTestDurationForIndex(out uint indexTestDuration, out double busSpeed)
        {
            indexTestDuration = 0;
            busSpeed = 0d;
            switch (mDeviceInformation.HwType)
            {
                case HwType.GvlCx:
                case HwType.CyclonePeakF1:
                case HwType.CyclonePeakF1Lp:
                case HwType.CyclonePeakF1UltraLp:
                case HwType.CyclonePeakF1CxLp:
                case HwType.CyclonePeakF1_1:
                    switch (((MarginalTestConfiguration)mTestConfiguration).ConfidenceLevel)
                    {
                        case ConfidenceLevel.Low:
                            indexTestDuration = Definitons.MARGINAL_HRP_CONFIDENCE_LEVEL_LOW;
                            break;
                        case ConfidenceLevel.Medium:
                            indexTestDuration = Definitons.MARGINAL_HRP_CONFIDENCE_LEVEL_MEDIUM;
                            break;
                        case ConfidenceLevel.High:
                            indexTestDuration = Definitons.MARGINAL_HRP_CONFIDENCE_LEVEL_HIGH;
                            break;
                    }
                    busSpeed = Definitons.MARGINAL_HRP_LANE_BIT_RATE;
                    break;
                default:
                    switch (((MarginalTestConfiguration)mTestConfiguration).ConfidenceLevel)
                    {
                        case ConfidenceLevel.Low:
                            indexTestDuration = Definitons.MARGINAL_JFP_CONFIDENCE_LEVEL_LOW;
                            break;
                        case ConfidenceLevel.Medium:
                            indexTestDuration = Definitons.MARGINAL_JFP_CONFIDENCE_LEVEL_MEDIUM;
                            break;
                        case ConfidenceLevel.High:
                            indexTestDuration = Definitons.MARGINAL_JFP_CONFIDENCE_LEVEL_HIGH;
                            break;
                    }
                    busSpeed = Definitons.MARGINAL_JFP_LANE_BIT_RATE;
                    break;
            }
        }

        /// <summary>
        /// Returns false and increments _errorCount when either direction reports payload errors;
        /// otherwise it returns true and leaves both fields unchanged.
        /// </summary>
        private bool ParseStatistics(CRFStatistics crfStatistics)
        {
            var macToCrfPayloadError = crfStatistics[BusType.CNVIO][BusTrafficDirection.MacToCrf][BusTrafficType.Packets]
                .ToCrfPacketStatistics().PayloadErrors;
            var crfToMacPayloadError = crfStatistics[BusType.CNVIO][BusTrafficDirection.CrfToMac][BusTrafficType.Packets]
                .ToCrfPacketStatistics().PayloadErrors;
            if ((macToCrfPayloadError > 0) || (crfToMacPayloadError > 0))
            {
                _errorCount++;
                _isIndexFailed = false;

                return _isIndexFailed;
            }

            return true;
        }

        /// <summary>
        /// Sets up packet traffic in both directions with an alternating 0/1 data pattern. The
        /// margining structs start empty and are replaced with driver defaults when each parameter
        /// begins.
        /// </summary>
        private FlowConfigurations GetFlowConfigurations()
        {
            FlowConfigurations flowConfigurations = new FlowConfigurations();
            var crfConfig = flowConfigurations.CrfConfigurations;
            crfConfig.NumberOfPackets = NUMBER_OF_PACKETS;
            crfConfig.DataPattern = DataPattern.Alternate01;
            crfConfig[BusType.CNVIO].BusConfig = BusConfig.Packets_BothDirections;
            flowConfigurations.CnvioMarginingCrfConfigurations = new CnvioMarginingCrfConfigurations();
            flowConfigurations.CnvioMarginingMacConfigurations = new CnvioMarginingMacConfigurations();
            return flowConfigurations;
        }

        /// <summary>
        /// A parameter is added when its mask field is nonzero, because Convert.ToBoolean treats
        /// any nonzero number as true. Each entry gets its driver default (Item1 for CRF, Item2 for
        /// MAC) and the full range from 0 up to an upper bound that depends on the device.
        /// </summary>
        private void CreateMarginalParams()
        {
            CnvioMarginingCrfConfigurations mask = GetMarginalParamsMask();
            CnvioMarginingMacConfigurations maskCnvioMac = GetMarginalMacParamsMask();

            if (Convert.ToBoolean(mask.RxClockCommonLevel))
            {
                SetMarginalParam(nameof(mask.RxClockCommonLevel), mTestFlow.GetDefaultMarginingConfigs().Item1.RxClockCommonLevel, 0, SEVEN, true);
            }
            if (Convert.ToBoolean(mask.RxClockDelay))
            {
                SetMarginalParam(nameof(mask.RxClockDelay), mTestFlow.GetDefaultMarginingConfigs().Item1.RxClockDelay, 0, SEVEN, true);
            }
            if (Convert.ToBoolean(mask.RxClockDelayD0))
            {
                SetMarginalParam(nameof(mask.RxClockDelayD0), mTestFlow.GetDefaultMarginingConfigs().Item1.RxClockDelayD0, 0, THIRTY_ONE, true);
            }
            if (Convert.ToBoolean(mask.RxClockDelayD1))
            {
                SetMarginalParam(nameof(mask.RxClockDelayD1), mTestFlow.GetDefaultMarginingConfigs().Item1.RxClockDelayD1, 0, THIRTY_ONE, true);
            }
            if (Convert.ToBoolean(mask.RxDataDelay))
            {
                SetMarginalParam(nameof(mask.RxDataDelay), mTestFlow.GetDefaultMarginingConfigs().Item1.RxDataDelay, 0, SEVEN, true);
            }
            // The upper bound for TxClockAmplitude is THIRTY_SIX for the six listed hardware types
            // and FIFTEEN for the rest. The default is cast to int for SetMarginalParam.
            if (Convert.ToBoolean(mask.TxClockAmplitude))
            {
                switch (mDeviceInformation.HwType)
                {
                    case HwType.GvlCx:
                    case HwType.CyclonePeakF1:
                    case HwType.CyclonePeakF1Lp:
                    case HwType.CyclonePeakF1UltraLp:
                    case HwType.CyclonePeakF1CxLp:
                    case HwType.CyclonePeakF1_1:
                        SetMarginalParam(nameof(mask.TxClockAmplitude), (int)mTestFlow.GetDefaultMarginingConfigs().Item1.TxClockAmplitude, 0, THIRTY_SIX, true);
                        break;
                    default:
                        SetMarginalParam(nameof(mask.TxClockAmplitude), (int)mTestFlow.GetDefaultMarginingConfigs().Item1.TxClockAmplitude, 0, FIFTEEN, true);
                        break;
                }
            }
            if (Convert.ToBoolean(mask.TxClockCommonLevel))
            {
                SetMarginalParam(nameof(mask.TxClockCommonLevel), mTestFlow.GetDefaultMarginingConfigs().Item1.TxClockCommonLevel, 0, FIFTEEN, true);
            }
            if (Convert.ToBoolean(mask.TxClockDelay))
            {
                SetMarginalParam(nameof(mask.TxClockDelay), mTestFlow.GetDefaultMarginingConfigs().Item1.TxClockDelay, 0, SEVEN, true);
            }
            // The upper bounds for the MAC clock delays depend on MacType: 63 for Integrated,
            // THIRTY_ONE for SnjB3d and HrPIqspM on the P0 fields, and TWO_HUNDRED_FIFTY_FIVE
            // otherwise.
            if (Convert.ToBoolean(maskCnvioMac.RxClockDelayD0P0))
            {
                if (mDeviceInformation.MacType == MacType.Integrated)
                {
                    SetMarginalParam(nameof(maskCnvioMac.RxClockDelayD0P0), mTestFlow.GetDefaultMarginingConfigs().Item2.RxClockDelayD0P0, 0, 63, false);
                }
                else if (mDeviceInformation.MacType is MacType.SnjB3d or MacType.HrPIqspM)
                {
                    SetMarginalParam(nameof(maskCnvioMac.RxClockDelayD0P0), mTestFlow.GetDefaultMarginingConfigs().Item2.RxClockDelayD0P0, 0, THIRTY_ONE, false);
                }
                else
                {
                    SetMarginalParam(nameof(maskCnvioMac.RxClockDelayD0P0), mTestFlow.GetDefaultMarginingConfigs().Item2.RxClockDelayD0P0, 0, TWO_HUNDRED_FIFTY_FIVE, false);
                }
            }
            if (Convert.ToBoolean(maskCnvioMac.RxClockDelayD0P90))
            {
                if (mDeviceInformation.MacType == MacType.Integrated)
                {
                    SetMarginalParam(nameof(maskCnvioMac.RxClockDelayD0P90), mTestFlow.GetDefaultMarginingConfigs().Item2.RxClockDelayD0P90, 0, 63, false);
                }
                else
                {
                    SetMarginalParam(nameof(maskCnvioMac.RxClockDelayD0P90), mTestFlow.GetDefaultMarginingConfigs().Item2.RxClockDelayD0P90, 0, TWO_HUNDRED_FIFTY_FIVE, false);
                }
            }
            if (Convert.ToBoolean(maskCnvioMac.RxClockDelayD1P0))
            {
                if (mDeviceInformation.MacType == MacType.Integrated)
                {
                    SetMarginalParam(nameof(maskCnvioMac.RxClockDelayD1P0), mTestFlow.GetDefaultMarginingConfigs().Item2.RxClockDelayD1P0, 0, 63, false);
                }
                else if (mDeviceInformation.MacType is MacType.SnjB3d or MacType.HrPIqspM)
                {
                    SetMarginalParam(nameof(maskCnvioMac.RxClockDelayD1P0), mTestFlow.GetDefaultMarginingConfigs().Item2.RxClockDelayD1P0, 0, THIRTY_ONE, false);
                }
                else
                {
                    SetMarginalParam(nameof(maskCnvioMac.RxClockDelayD1P0), mTestFlow.GetDefaultMarginingConfigs().Item2.RxClockDelayD1P0, 0, TWO_HUNDRED_FIFTY_FIVE, false);
                }
            }
            if (Convert.ToBoolean(maskCnvioMac.RxClockDelayD1P90))
            {
                if (mDeviceInformation.MacType == MacType.Integrated)
                {
                    SetMarginalParam(nameof(maskCnvioMac.RxClockDelayD1P90), mTestFlow.GetDefaultMarginingConfigs().Item2.RxClockDelayD1P90, 0, 63, false);
                }
                else
                {
                    SetMarginalParam(nameof(maskCnvioMac.RxClockDelayD1P90), mTestFlow.GetDefaultMarginingConfigs().Item2.RxClockDelayD1P90, 0, TWO_HUNDRED_FIFTY_FIVE, false);
                }
            }
            // After reversing, the sweep runs in the opposite order to insertion. Any MAC
            // parameters therefore run first, and RxClockCommonLevel runs last if it is enabled.
            marginalParamsList.Reverse();
        }

        /// <summary>
        /// Appends an entry with the full legal range. StartLogic later narrows MinVal and MaxVal
        /// to the values it actually tests.
        /// </summary>
        private void SetMarginalParam(string paramName, int defaultVal, int minVal, int maxVal, bool isCrf)
        {
            marginalParamsList.Add(new MarginalParams
            {
                Name = paramName,
                DefaultVal = defaultVal,
                IsCrf = isCrf,
                MinVal = minVal,
                MaxVal = maxVal
            });
        }

        /// <summary>
        /// The five listed hardware types get the mask with TxClockAmplitude, RxClockDelayD0 and
        /// RxClockDelayD1. Every other type gets the six-field mask.
        /// </summary>
        private CnvioMarginingCrfConfigurations GetMarginalParamsMask()
        {
            switch (mDeviceInformation.HwType)
            {
                case HwType.CoralLp:
                case HwType.CoralStdF0:
                case HwType.CyclonePeakF1:
                case HwType.GvlCx:
                case HwType.CyclonePeakF1Lp:
                    return GetCnvioMarginingParamsMaskHrP();
                default:
                    return GetCnvioMarginingParamsMask();
            }
        }

        /// <summary>
        /// MAC parameters can be enabled only for the five listed hardware types. Every other
        /// hardware type, and any MacType not listed, gets the all-zero mask, so no MAC parameter
        /// is swept.
        /// </summary>
        private CnvioMarginingMacConfigurations GetMarginalMacParamsMask()
        {
            switch (mDeviceInformation.HwType)
            {
                case HwType.CoralLp:
                case HwType.CoralStdF0:
                case HwType.CyclonePeakF1:
                case HwType.GvlCx:
                case HwType.CyclonePeakF1Lp:
                    switch (mDeviceInformation.MacType)
                    {
                        case MacType.Integrated:
                        case MacType.General:
                        case MacType.SnjB3d:
                            return GetCnvioMacMarginingParametersMaskQsr();
                        case MacType.BxtF1:
                        case MacType.HrPIqspM:
                            return GetCnvioMacMarginingParametersMaskMagnetar();
                        case MacType.GenLp:
                            return GetCnvioMacMarginingParametersMaskSnj();
                        default:
                            return GetCnvioMacMarginingParametersMask();
                    }
                default:
                    return GetCnvioMacMarginingParametersMask();
            }
        }

        /// <summary>
        /// The ascending run has upperLimit values from the default up to max at most. The
        /// descending run counts down from default-1 to a bottom that is never below 1.
        /// </summary>
        private List<int> GetMarginalTestParamsIndexes(int min, int max, int defaultVal, int topAndBottomMaxBoundry,
            bool isFullRun)
        {
            // The ascending run starts at the default, so the default is always tested first. It
            // has at most topAndBottomMaxBoundry + 1 values and does not pass max. Example: a
            // default equal to max gives one value.
            var upperLimit = Math.Min(topAndBottomMaxBoundry + 1, max - defaultVal + 1);
            List<int> list = Enumerable.Range(defaultVal, upperLimit).ToList();
            // The bottom is the highest of 1, default minus the boundary, and min, so 0 is never
            // tested. Example: default 20, boundary 11 and min 0 give a bottom of 9, so the values
            // 19 down to 9 follow.
            int bottomMinBoundry = new[] { 1, defaultVal - topAndBottomMaxBoundry, min }.Max();
            // Math.Max keeps the count from going negative when the default is at or below the
            // bottom, such as a default of 0 or 1; in that case no descending values are added.
            var number = Enumerable.Range(bottomMinBoundry, Math.Max(0, defaultVal - bottomMinBoundry)).OrderByDescending((int i) => i);
            list.AddRange(number);
            return list;
        }

        /// <summary>
        /// StartLogic passes minForExcellent as the window half-width as well as the Excellent
        /// threshold. Up to minForExcellent + 1 values above the default and minForExcellent values
        /// below it are tested. Hardware and MAC type combinations not listed here leave all three
        /// at zero.
        /// </summary>
        private void GetMarginalResultsValues(string paramName, out int minForExcellent, out int minForGood, out int minForPoor)
        {
            minForExcellent = 0;
            minForGood = 0;
            minForPoor = 0;

            switch (mDeviceInformation.HwType)
            {
                case HwType.CyclonePeakF1:
                case HwType.CyclonePeakF1Lp:
                case HwType.CyclonePeakF1UltraLp:
                case HwType.CyclonePeakF1CxLp:
                    switch (mDeviceInformation.MacType)
                    {
                        case MacType.General:
                        case MacType.SnjB3d:
                            minForExcellent = 6;
                            minForGood = 4;
                            minForPoor = 4;
                            break;
                        case MacType.BxtF1:
                        case MacType.HrPIqspM:
                            minForExcellent = 4;
                            minForGood = 3;
                            minForPoor = 2;
                            break;
                    }
                    break;
                case HwType.CoralLp:
                case HwType.CoralStdF0:
                case HwType.GvlCx:
                    switch (mDeviceInformation.MacType)
                    {
                        case MacType.Integrated:
                        case MacType.General:
                            // For these two MAC types, the CRF Tx parameters and the MAC Rx
                            // clock-delay parameters get the higher 11/7 thresholds, and all other
                            // parameters get 5/3.
                            if (IsCnviRxParam(paramName) || IsCnvrTxParam(paramName))
                            {
                                minForExcellent = 11;
                                minForGood = 7;
                                minForPoor = 7;
                            }
                            else
                            {
                                minForExcellent = 5;
                                minForGood = 3;
                                minForPoor = 3;
                            }
                            break;
                        case MacType.BxtF1:
                        case MacType.HrPIqspM:
                            minForExcellent = 4;
                            minForGood = 3;
                            minForPoor = 2;
                            break;
                    }
                    break;
                default:
                    switch (mDeviceInformation.MacType)
                    {
                        case MacType.Integrated:
                            minForExcellent = 4;
                            minForGood = 3;
                            minForPoor = 2;
                            break;
                        case MacType.General:
                        case MacType.SnjB3d:
                            if (IsCnviRxParam(paramName) || IsCnvrTxParam(paramName))
                            {
                                minForExcellent = 11;
                                minForGood = 7;
                                minForPoor = 7;
                            }
                            else
                            {
                                minForExcellent = 4;
                                minForGood = 3;
                                minForPoor = 2;
                            }
                            break;
                        default:
                            minForExcellent = 4;
                            minForGood = 3;
                            minForPoor = 2;
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Matches the three CRF transmit parameter names by case-sensitive ordinal comparison.
        /// </summary>
        private bool IsCnvrTxParam(string paramName)
        {
            return new List<string>()
            {
                nameof(CnvioMarginingCrfConfigurations.TxClockAmplitude),
                nameof(CnvioMarginingCrfConfigurations.TxClockCommonLevel),
                nameof(CnvioMarginingCrfConfigurations.TxClockDelay)
            }.Any(param => param.Equals(paramName));
        }

        /// <summary>
        /// Matches the four MAC receive clock-delay names. GetMarginalResultsValues uses it
        /// together with IsCnvrTxParam to pick the higher thresholds.
        /// </summary>
        private bool IsCnviRxParam(string paramName)
        {
            return new List<string>()
            {
                nameof(CnvioMarginingMacConfigurations.RxClockDelayD0P0),
                nameof(CnvioMarginingMacConfigurations.RxClockDelayD0P90),
                nameof(CnvioMarginingMacConfigurations.RxClockDelayD1P0),
                nameof(CnvioMarginingMacConfigurations.RxClockDelayD1P90),
            }.Any(param => param.Equals(paramName));
        }

        /// <summary>
        /// In these masks a field set to 1 enables that parameter in CreateMarginalParams, and an
        /// unset field leaves it out.
        /// </summary>
        private CnvioMarginingCrfConfigurations GetCnvioMarginingParamsMask()
        {
            return new CnvioMarginingCrfConfigurations
            {
                TxClockDelay = 1,
                TxClockAmplitude = 1,
                TxClockCommonLevel = 1,
                RxClockDelay = 1,
                RxDataDelay = 1,
                RxClockCommonLevel = 1
            };
        }

        private CnvioMarginingCrfConfigurations GetCnvioMarginingParamsMaskHrP()
        {
            return new CnvioMarginingCrfConfigurations
            {
                TxClockAmplitude = 1,
                RxClockDelayD0 = 1,
                RxClockDelayD1 = 1
            };
        }

        /// <summary>
        /// All four fields are zero, so no MAC parameter is added.
        /// </summary>
        private CnvioMarginingMacConfigurations GetCnvioMacMarginingParametersMask()
        {
            return new CnvioMarginingMacConfigurations
            {
                RxClockDelayD0P0 = 0,
                RxClockDelayD0P90 = 0,
                RxClockDelayD1P0 = 0,
                RxClockDelayD1P90 = 0
            };
        }

        private CnvioMarginingMacConfigurations GetCnvioMacMarginingParametersMaskQsr()
        {
            return new CnvioMarginingMacConfigurations
            {
                RxClockDelayD0P0 = 1,
                RxClockDelayD0P90 = 1,
                RxClockDelayD1P0 = 1,
                RxClockDelayD1P90 = 1
            };
        }
        /// <summary>
        /// Only the D0 delays are enabled.
        /// </summary>
        private CnvioMarginingMacConfigurations GetCnvioMacMarginingParametersMaskSnj()
        {
            return new CnvioMarginingMacConfigurations
            {
                RxClockDelayD0P0 = 1,
                RxClockDelayD0P90 = 1,
                RxClockDelayD1P0 = 0,
                RxClockDelayD1P90 = 0
            };
        }

        /// <summary>
        /// Only the P0 phases of D0 and D1 are enabled.
        /// </summary>
        private CnvioMarginingMacConfigurations GetCnvioMacMarginingParametersMaskMagnetar()
        {
            return new CnvioMarginingMacConfigurations
            {
                RxClockDelayD0P0 = 1,
                RxClockDelayD0P90 = 0,
                RxClockDelayD1P0 = 1,
                RxClockDelayD1P90 = 0
            };
        }
        /// <summary>
        /// Nothing is printed here. Per-parameter results reach listeners through the
        /// MarginalTestMessage pushed at the end of StartLogic.
        /// </summary>
        protected override void PrintResultsTable()
        {
        }

        protected override void PushStartTestMessage()
        {
            PushMessages(new GenericStringMessage("message", "Starting Marginal Test:"));
        }

        protected override void PushTestCompletedMessage()
        {
            PushMessages(new GenericStringMessage("message", "Marginal Test completed"));
        }

        /// <summary>
        /// Seven column titles: name, the two PER averages, grade, and the low, default and high
        /// values.
        /// </summary>
        private void SendTableHeadersMessage()
        {
            List<string> tableHeaders = new List<string> { "Parameter Name", "CRF->MAC PER(%)", "MAC->CRF PER(%)", "Results", "Low end Index", "Default Index", "High end Index" };
            PushMessages(new TableHeadersMessage(tableHeaders));
        }
    }

    /// <summary>
    /// A mutable record for one parameter. SetMarginalParam fills the name, default, range and
    /// IsCrf; StartLogic narrows the range and writes the grade and the PER averages.
    /// </summary>
    public class MarginalParams
    {
        public string Name = string.Empty;
        /// <summary>
        /// Stays empty until the parameter's sweep finishes; it then holds Excellent, Good, Poor or
        /// Fail.
        /// </summary>
        public string Result = string.Empty;
        public bool IsCrf;
        public int DefaultVal;
        /// <summary>
        /// These start as the full legal range and are replaced with the lowest and highest tested
        /// values.
        /// </summary>
        public int MinVal;
        public int MaxVal;
        /// <summary>
        /// The average PER over all tested values of this parameter, in each direction.
        /// </summary>
        public double MacToCrfPer;
        public double CrfToMacPer;
    }


}
