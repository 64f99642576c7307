/*
 * Serves as the base for tests that gather bus statistics over repeated runs. Each
 * BufferStatistics call runs the CRF or STEP flow once and adds the result into a running total
 * held by the instance. PushStatistics sends both totals as one message and logs a text table of
 * the CRF totals at Debug level. Nothing in this class resets the totals, so each push reports
 * everything gathered since construction.
 */
using CituInfra.Enums;
using CituInfra.Flows;
using CituInfra.Modules;
using CituInfra.Statistics.CRF;
using CituInfra.Statistics.STEP;
using OEMToolsCore.Messages;
using OEMToolsCore.Logger;
using System.Text;
using XvtCommandsDotNetWrapper.WifiCommands;
using CituInfra.Tests.CommonMessages;
using System;
using System.Collections.Generic;
using OEMToolsCore.Enums;
using System.Linq;

namespace CituInfra.Tests
{
	public abstract class StatisticsTest : TestBase
	{
		protected IFlow<StepStatistics, XvtCmdMarginTestConfigRequestV1> mFlowStep;
		protected IFlow<CRFStatistics, FlowConfigurations> mFlowCrf;
		/// <summary>
		/// The STEP and CRF running totals start empty and grow with each buffered run through the
		/// statistics + operator.
		/// </summary>
		protected StepStatistics _stepBufferedStatistics;
		protected CRFStatistics _crfBufferedStatistics;
		protected string _statisticsTestName;
		protected StatisticsTest(
			ILogger logger,
			IFlow<StepStatistics, XvtCmdMarginTestConfigRequestV1> flowStep,
			IFlow<CRFStatistics, FlowConfigurations> flowCrf,
			TestConfigurationBase testConfigurationBase,
			NICInformation deviceInformation,
			string statisticsTestName)
			: base(logger, testConfigurationBase, deviceInformation)
		{
			mFlowStep = flowStep;
			mFlowCrf = flowCrf;
			_statisticsTestName = statisticsTestName;
			_crfBufferedStatistics = new();
			_stepBufferedStatistics = new();
		}

		protected void BufferStatistics(FlowConfigurations flowConfigurations)
		{
			// If all three CRF buses are disabled, the flow is not run at all and the totals stay
			// unchanged. Each bus must have an entry in CrfConfigurations, or the indexer throws.
			if (flowConfigurations.CrfConfigurations[BusType.CNVIO].BusConfig == BusConfig.Disabled
				&& flowConfigurations.CrfConfigurations[BusType.RGI].BusConfig == BusConfig.Disabled
				&& flowConfigurations.CrfConfigurations[BusType.BRI].BusConfig == BusConfig.Disabled)
			{
				return;
			}
			var statistics = mFlowCrf.Execute(flowConfigurations);
			// Each run's own result is saved before being added to the total, so saved records
			// hold per-run values and the total holds the sum.
			SaveStatisticsNoWait(statistics, flowConfigurations);
			_crfBufferedStatistics += statistics;
		}

		/// <summary>
		/// STEP results are only gathered when the device lists a STEP bus, and unlike CRF runs
		/// they are not saved per run.
		/// </summary>
		protected void BufferStatistics(XvtCmdMarginTestConfigRequestV1 flowConfigurations)
		{
			if (mDeviceInformation.AvailableBusTypes.Contains(BusType.STEP))
			{
				var statistics = mFlowStep.Execute(flowConfigurations);
				_stepBufferedStatistics += statistics;
			}
		}

		/// <summary>
		/// Sends the combined totals of both buses, then logs the same CRF totals as a table for
		/// debugging.
		/// </summary>
		protected void PushStatistics()
		{
			var statisticMessage = new StatisticMessage(_crfBufferedStatistics,
				_stepBufferedStatistics, mDeviceInformation.AvailableBusTypes, _statisticsTestName);
			PushMessages(statisticMessage);
			mLogger.Log(OEMToolsCore.Enums.LogLevel.Debug, StatisticsTableString());
		}

		/// <summary>
		/// Builds one table per available bus and per traffic direction from the Packets totals.
		/// Each table has rows for sent and received packets and for injected and detected errors.
		/// CNVIO gets an extra payload-error row.
		/// </summary>
		protected string StatisticsTableString()
		{
			var statistics = new StringBuilder();
			statistics.AppendLine(Environment.NewLine);

			foreach (var busType in mDeviceInformation.AvailableBusTypes)
			{
				foreach (var busTrafficDirection in Enum.GetValues<BusTrafficDirection>())
				{
					var currentStatistics = _crfBufferedStatistics[busType][busTrafficDirection][BusTrafficType.Packets].ToCrfPacketStatistics();
					var rows = new List<(string Name, ulong TrafficGenerated, ulong TrafficReceived)>
					{
						(Name: "Number Of Packets", currentStatistics.TransmittedPackets, currentStatistics.ReceivedPackets),
						(Name: "Correctable Errors", currentStatistics.InjectedCorrectableErrors, currentStatistics.CorrectableErrors),
						(Name: "NonCorrectable Errors", currentStatistics.InjectedNonCorrectableErrors, currentStatistics.NonCorrectableErrors)
					};
					if (busType == BusType.CNVIO)
					{
						rows.Add((Name: "Payload Errors", currentStatistics.InjectedPayloadErrors, currentStatistics.PayloadErrors));
					}
					var table = new TextTable();
					table.LoadData(rows,
						new string[] { $"Direction: {busTrafficDirection}", "Generated Traffic", "Received Traffic" },
						u => u.Name,
						u => u.TrafficGenerated,
						u => u.TrafficReceived);
					statistics.AppendLine(table.GetHeaderSplitter());
					// Padding to half the splitter width places the label near the middle. For
					// example, a 60-character splitter pads the line to 30 characters.
					statistics.AppendLine($"Bus Type: {busType}".PadLeft(table.GetHeaderSplitter().Length / 2));
					statistics.AppendLine(table.GetHeaderSplitter());
					statistics.AppendLine(table.ToStringTable());
					statistics.AppendLine(table.GetHeaderSplitter());
					// The packet error rate line is printed below the table and padded to the same
					// rough middle.
					statistics.AppendLine($"PER (%): {currentStatistics.Per}".PadLeft(table.GetHeaderSplitter().Length / 2));
					statistics.AppendLine(table.GetHeaderSplitter());
					statistics.AppendLine(Environment.NewLine);
				}
			}

			return statistics.ToString();
		}
	}
}
