/*
 * Runs the basic CRF and STEP check. After resetting the driver it repeats passes, each handing
 * BufferStatistics one CRF configuration with packets in both directions on every available bus,
 * then two STEP margin configurations, one per direction. The loop ends when IsTestCompleted
 * passes on the buffered data or the test is cancelled. Only an uncancelled run then pushes the
 * statistics and a BasicTestMessage. PrintResultsTable logs PASS or FAIL per bus and direction
 * from the same buffered data.
 */
using CituInfra.Configurations.CRF;
using CituInfra.Enums;
using CituInfra.Flows;
using CituInfra.Messages;
using CituInfra.Modules;
using CituInfra.Statistics.CRF;
using CituInfra.Statistics.STEP;
using OEMToolsCore.Logger;
using OEMToolsCore.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using XvtCommandsDotNetWrapper.WifiCommands;
using XvtCommandsDotNetWrapper.WifiCommands.Enums;

namespace CituInfra.Tests.Basic
{
    public class BasicTest : StatisticsTest
    {
        /// <summary>
        /// Used both as the packet count configured for each CRF pass and as the minimum
        /// transmitted count IsTestCompleted waits for in each direction.
        /// </summary>
        public const int NUMBER_OF_PACKETS = 10;

        /// <summary>
        /// Buses whose enum value is at most 2 take the CRF path; larger values are handled only
        /// when they are STEP, and any other bus above 2 is skipped by both the completion check
        /// and the table.
        /// </summary>
        private const int MAX_CRF_BUS_INDEX = 2;
        private const string STATISTICS_MESSAGE_TEST_NAME = "basic";
        private const string TABLE_CELL_PASS_TEXT = "PASS";
        private const string TABLE_CELL_FAIL_TEXT = "FAIL";

        public BasicTest(ILogger logger, IFlow<CRFStatistics, FlowConfigurations> crfFlow,
            IFlow<StepStatistics, XvtCmdMarginTestConfigRequestV1> stepFlow, TestConfigurationBase testConfigurationBase,
            NICInformation deviceInformation)
            : base(logger, stepFlow, crfFlow, testConfigurationBase, deviceInformation, STATISTICS_MESSAGE_TEST_NAME)
        {
        }

        protected override void StartLogic()
        {
            // Resets the driver once, before the first pass.
            mFlowCrf.ResetDriver();

            var isTestRunning = true;
            // Built once and reused on every pass.
            var crfFlowConfigurations = GetFlowConfigurations();
            // Cancellation is checked only between passes, so a pass in progress runs to its end.
            while (isTestRunning && !mTestRunningCts.IsCancellationRequested)
            {
                BufferStatistics(crfFlowConfigurations);

                var directions = new List<XvtMarginTestDirectionV1>
                {
                    XvtMarginTestDirectionV1.i2r_F00_r2i_00F,
                    XvtMarginTestDirectionV1.r2i_F00_i2r_00F
                };
                
                foreach (var direction in directions)
                {
                    // A new request per direction, since Direction is written into it before
                    // buffering.
                    var stepFlowConfigurations = GetStepFlowConfigurations();
                    stepFlowConfigurations.Direction = direction;
                    BufferStatistics(stepFlowConfigurations);
                }

                isTestRunning = !IsTestCompleted(_crfBufferedStatistics, _stepBufferedStatistics);
            }

            // A cancelled run pushes neither statistics nor the result message.
            if (!mTestRunningCts.IsCancellationRequested)
            {
                PushStatistics();
                var message = new BasicTestMessage();
                message.ParseStatistics(_crfBufferedStatistics, mDeviceInformation.AvailableBusTypes);
                // STEP results are added to the message only when the device reports a STEP bus.
                if (mDeviceInformation.AvailableBusTypes.Contains(BusType.STEP))
                    message.ParseStatistics(_stepBufferedStatistics);
                PushMessages(message);
            }
        }

        private FlowConfigurations GetFlowConfigurations()
        {
            var flowConfigurations = new FlowConfigurations();
            var crfConfigurations = flowConfigurations.CrfConfigurations;

            crfConfigurations.NumberOfPackets = NUMBER_OF_PACKETS;
            crfConfigurations.DataPattern = DataPattern.Alternate01;

            foreach (var bus in mDeviceInformation.AvailableBusTypes)
            {
                // Every available bus, STEP included if present, is set to packets in both
                // directions.
                crfConfigurations[bus].BusConfig = BusConfig.Packets_BothDirections;
            }

            return flowConfigurations;
        }

        /// <summary>
        /// Only the LFSR transmit source is selected here, and the completion check and results
        /// table likewise read only the Lfsr leaves.
        /// </summary>
        private XvtCmdMarginTestConfigRequestV1 GetStepFlowConfigurations()
        {
            return new XvtCmdMarginTestConfigRequestV1
            {
                TxControl = { TxSource = XvtMarginTestTxSourceV1.Lfsr },
                TimingConfig =
                {
                    PeriodsDelay = 1,
                    PeriodsCount = 1,
                    PeriodDuration = 100
                }
            };
        }

        /// <summary>
        /// Starts true and ANDs in each bus's condition, so one short bus keeps the loop going: a
        /// CRF bus at 10 packets MacToCrf but 9 CrfToMac returns false. An empty bus list returns
        /// true at once.
        /// </summary>
        private bool IsTestCompleted(CRFStatistics statistics, StepStatistics stepStatistics)
        {
            var isCompleted = true;
            foreach (var bus in mDeviceInformation.AvailableBusTypes)
            {
                if ((int)bus > MAX_CRF_BUS_INDEX)
                {
                    switch (bus)
                    {
                        case BusType.STEP:
                            // STEP is done when the Lfsr counters show any 16-BTU packets in both
                            // I2R and R2I.
                            List<BusTrafficDirectionStep> directions = [BusTrafficDirectionStep.I2R, BusTrafficDirectionStep.R2I];

                            foreach (var direction in directions)
                            {
                                var busPacketStatistics = stepStatistics[direction][BusTrafficTypeStep.Lfsr].ToStepPacketStatistics();
                                isCompleted &= busPacketStatistics.NumberOf16BtuPackets != 0;
                            }

                            break;

                    }
                }
                else
                {
                    var busesDirections = Enum.GetValues<BusTrafficDirection>();
                    foreach (var direction in busesDirections)
                    {
                        var busPacketStatistics =
                            statistics[bus][direction][BusTrafficType.Packets]
                            .ToCrfPacketStatistics();
                        // Uses >= so a pass that overshoots the configured count still counts as
                        // complete.
                        isCompleted &= busPacketStatistics.TransmittedPackets >= NUMBER_OF_PACKETS;
                    }
                }
            }

            return isCompleted;
        }

        /// <summary>
        /// CRF buses are judged by IsPerPass alone, not the full IsPass, and STEP by the Lfsr
        /// IsBerPass; I2R fills the Mac =&gt; Crf column and R2I the Crf =&gt; Mac column.
        /// </summary>
        protected override void PrintResultsTable()
        {
            List<(string BusName, string MacCrfResult, string CrfMacResult)> tableData = new();
            foreach (var bus in mDeviceInformation.AvailableBusTypes)
            {
                if ((int)bus > MAX_CRF_BUS_INDEX)
                {
                    switch (bus)
                    {
                        case BusType.STEP:
                            var macCrfPacketsStatistics = _stepBufferedStatistics[BusTrafficDirectionStep.I2R][BusTrafficTypeStep.Lfsr].ToStepPacketStatistics();
                            var crfMacPacketsStatistics = _stepBufferedStatistics[BusTrafficDirectionStep.R2I][BusTrafficTypeStep.Lfsr].ToStepPacketStatistics();

                            tableData.Add(new(bus.ToString(),
                                macCrfPacketsStatistics.IsBerPass
                                    ? TABLE_CELL_PASS_TEXT
                                    : TABLE_CELL_FAIL_TEXT,
                                crfMacPacketsStatistics.IsBerPass
                                    ? TABLE_CELL_PASS_TEXT
                                    : TABLE_CELL_FAIL_TEXT));
                            break;
                    }
                }
                else
                {
                    var macCrfPacketsStatistics =
                        _crfBufferedStatistics[bus][BusTrafficDirection.MacToCrf][BusTrafficType.Packets]
                        .ToCrfPacketStatistics();

                    var crfMacPacketsStatistics =
                        _crfBufferedStatistics[bus][BusTrafficDirection.CrfToMac][BusTrafficType.Packets]
                        .ToCrfPacketStatistics();
                    tableData.Add(new(bus.ToString(),
                        macCrfPacketsStatistics.IsPerPass ? TABLE_CELL_PASS_TEXT : TABLE_CELL_FAIL_TEXT,
                        crfMacPacketsStatistics.IsPerPass ? TABLE_CELL_PASS_TEXT : TABLE_CELL_FAIL_TEXT));
                }
            }

            // mLogger may be null, and then nothing is logged.
            mLogger?.Info(Environment.NewLine);
            var table = new TextTable();

            // The three selectors must stay in the same order as the headers.
            table.LoadData(tableData, new[] { "Bus", "Mac => Crf", "Crf => Mac" },
            u => u.BusName,
            u => u.MacCrfResult,
                u => u.CrfMacResult
            );

            mLogger?.Info(table.ToStringTable());
        }

        protected override void PushStartTestMessage()
        {
            PushMessages(new GenericStringMessage("message", "Start Basic Test:"));
        }

        protected override void PushTestCompletedMessage()
        {
            PushMessages(new GenericStringMessage("message", "Basic test completed"));
        }
    }
}
