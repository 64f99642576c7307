using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using CituInfra;
using CituInfra.Configurations.CnvioMargining;
using CituInfra.DAL;
using CituInfra.Enums;
using CituInfra.Exceptions;
using CituInfra.Flows;
using CituInfra.Modules;
using CituInfra.Statistics.CRF;
using CituInfra.Statistics.STEP;
using CituInfra.Tests.Marginal.STEP;
using CituInfra.Tests.Mpbr;
using Microsoft.VisualBasic.FileIO;
using HelperMethods = OEMToolsCore.HelperMethods;
using OEMToolsCore.Enums;
using OEMToolsCoreUnitTests.DummyClasses;
using XvtCommandsDotNetWrapper.WifiCommands;

namespace Citu.Tests;

/// <summary>
/// The rules the jobs rest on: how a command line becomes test options, and when statistics pass.
/// </summary>
public class RulesTests
{
    [Fact]
    public void CommandLineSelectsTestTypeModeTimesAndBuses()
    {
        var options = HelperMethods.ParseRawCommand<CituOptions>(
            "--citu --start -m load_time --set_statistics_interval 0.5 --set_duration 2 --set_rgi_config rgi_mac_to_crf --set_data_pattern all");
        Assert.Equal((TestType.Load, TestMode.Time), (options.TestType, options.TestMode));
        Assert.Equal(TimeSpan.FromSeconds(30), options.StatisticsInterval);
        Assert.Equal(TimeSpan.FromMinutes(2), options.TestDuration);
        Assert.Equal(BusConfig.Packets_MacToCrf, options.RgiOptions.BusConfig);
        Assert.Equal(BusConfig.Packets_BothDirections, options.CnvioOptions.BusConfig);
        Assert.Equal(DataPattern.All, options.DataPattern);

        var wrongBus = HelperMethods.ParseRawCommand<CituOptions>("--citu --set_bri_config bri_sideways");
        Assert.Throws<KeyNotFoundException>(() => { _ = wrongBus.BriOptions; });
        Assert.Null(HelperMethods.ParseRawCommand<CituOptions>("--citu --set_packets abc"));
    }

    [Fact]
    public void PacketStatisticsPassOnlyWhenEveryPacketAndInjectedErrorCameBack()
    {
        CRFPacketsStatistics Statistics(ulong received, ulong payloadErrors) => new()
        {
            TransmittedPackets = 100, ReceivedPackets = received,
            InjectedNonCorrectableErrors = 2, NonCorrectableErrors = 2,
            InjectedPayloadErrors = 1, PayloadErrors = payloadErrors
        };
        Assert.True(Statistics(100, 1).IsPass);
        Assert.False(Statistics(99, 1).IsPass);
        Assert.Equal(1 / 102d, Statistics(99, 1).Per, 6);
        Assert.False(Statistics(100, 0).IsPass);
        Assert.False(new CRFPacketsStatistics().IsPass);

        Assert.True(new StepPacketsStatistics { NumberOf16BtuPackets = 1000, ErrorBits = 0 }.IsPass);
        Assert.False(new StepPacketsStatistics { NumberOf16BtuPackets = 1000, ErrorBits = 1 }.IsPass);
    }

    [Fact]
    public void MpbrTestFailsWhenTheStepBusHasBitErrors()
    {
        var flow = new StepFlowWithErrors();
        var information = new NICInformation(HwType.CmbA0, MacType.Typhoon, RfType.Medison, new[] { BusType.RGI, BusType.STEP });
        var configuration = new MpbrTestConfiguration(HelperMethods.ParseRawCommand<CituOptions>("--citu --start -m mpbr"));
        var test = new MpbrTest(new DummyLogger(), flow, configuration, information);

        Assert.Throws<TestResultFailException>(test.Start);
        Assert.False(test.IsTestRunning());
        var messages = new List<string>();
        while (test.MessagesChannelReader.TryRead(out var message))
        {
            messages.Add((message as OEMToolsCore.Messages.GenericStringMessage)?.Data ?? string.Empty);
        }
        Assert.Contains(messages, message => message.StartsWith("Mpbr I2R") && message.EndsWith("Fail"));
        Assert.Equal(2, flow.Requests.Count(request => request.TxControl.TxSource == XvtCommandsDotNetWrapper.WifiCommands.Enums.XvtMarginTestTxSourceV1.XvtMarginTestTxSourceMpbr));
    }

    [Fact]
    public void SweepCsvRowIsTheSameUnderACommaCulture()
    {
        var response = new XvtCmdRspMarginStepStatsApiV1
        {
            Lfsr = new XvtLfsrResultsApiV1 { NumOf16BtuPackets = 1000, ErrorBits = 1 },
            Histograms = Enumerable.Range(1, 16).Select(count => (uint)count).ToArray()
        };
        var statistics = new StepStatistics(response, BusTrafficDirectionStep.I2R);
        string RowIn(string culture)
        {
            var current = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo(culture);
            try
            {
                return new SweepStatisticsData("RxDelaySweep", default, default, statistics).ToCsvRow();
            }
            finally
            {
                CultureInfo.CurrentCulture = current;
            }
        }

        Assert.Equal(RowIn(""), RowIn("de-DE"));
    }

    [Fact]
    public void SavingMarginingKeepsEveryRowWhenALineCannotBeRead()
    {
        var csvPath = Path.GetTempFileName();
        try
        {
            string[] lines = { "00:11:22:33:44:55,1,2,3,4", "00:11:22:33:44:66,\"5\"6,7,8", "00:11:22:33:44:77,9,10,11,12" };
            File.WriteAllLines(csvPath, lines);
            Assert.Throws<MalformedLineException>(() => new CnvioMarginingMacConfigurations().SaveToCsv("00:11:22:33:44:77", csvPath));
            Assert.Equal(lines, File.ReadAllLines(csvPath));
        }
        finally
        {
            File.Delete(csvPath);
        }
    }

    [Fact]
    public void StatisticsRowsQueuedWhileTheCsvIsHeldOpenAreWrittenOnceItIsFree()
    {
        var csvPath = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.csv");
        var dal = new StatisticsCsvDAL(default, default, new[] { BusType.BRI });
        try
        {
            dal.Start(csvPath);
            Assert.True(SpinWait.SpinUntil(() => File.Exists(csvPath) && File.ReadAllLines(csvPath).Length == 1, 5000));
            using (new FileStream(csvPath, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                dal.InsertStatisticsAsync(new FlowConfigurations(), new CRFStatistics(), DateTime.Now);
                Thread.Sleep(300);
            }
            Assert.True(SpinWait.SpinUntil(() => File.ReadAllLines(csvPath).Length == 2, 5000));
        }
        finally
        {
            dal.Stop();
            File.Delete(csvPath);
        }
    }

    /// <summary>A STEP flow whose device counts one BTU error in every run.</summary>
    private class StepFlowWithErrors : IFlow<StepStatistics, XvtCmdMarginTestConfigRequestV1>
    {
        public List<XvtCmdMarginTestConfigRequestV1> Requests { get; } = new();

        public StepStatistics Execute(XvtCmdMarginTestConfigRequestV1 configuration)
        {
            Requests.Add(configuration);
            var response = new XvtCmdRspMarginStepStatsApiV1
            {
                Mpbr = new XvtMarginTestMpbrResultsV1 { NumOf16BtuPackets = 1000, BtuErrors = 1 },
                Histograms = new uint[16]
            };
            return new StepStatistics(response, (BusTrafficDirectionStep)configuration.Direction);
        }

        public void Start(XvtCmdMarginTestConfigRequestV1 configuration) { }
        public StepStatistics GetStatistics(TimeSpan waitTime) => new();
        public void Stop(XvtCmdMarginTestConfigRequestV1 configuration) { }
        public void ResetDriver() { }
    }
}
