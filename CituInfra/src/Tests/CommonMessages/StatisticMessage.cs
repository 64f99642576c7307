/*
 * Builds the "Test Statistics" message that reports per-bus traffic counters for a test run. The
 * test-name constructor creates the payload. The statistics constructor chains to it, then turns
 * each available bus type into a CRFBusStatisticsSubMessage. BRI, RGI and CNVIO read packet
 * counters per direction from the CRF statistics, while STEP reads LFSR counters from the STEP
 * statistics. CrfStatisticSubMessage is the JSON payload, holding the test type and the bus list,
 * and ToString renders that same list as indented text.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Text;
using CituInfra.Enums;
using CituInfra.Messages;
using CituInfra.Messages.SubMessages;
using CituInfra.Statistics.CRF;
using CituInfra.Statistics.STEP;
using CituInfra.Tests.Marginal;
using Newtonsoft.Json;
using OEMToolsCore.Messages;
using static CituInfra.Messages.SubMessages.CRFBusStatisticsSubMessage;

namespace CituInfra.Tests.CommonMessages;

[Serializable]
public class StatisticMessage : MessageBase<CrfStatisticSubMessage>
{
    private const string MESSAGE_TYPE = "Test Statistics";
    /// <param name="testName">
    /// Name of current test type
    /// </param>
    public StatisticMessage(string testName) : base(MESSAGE_TYPE)
    {
        // Creating Data here lets the chained statistics constructor append bus entries straight
        // away.
        Data = new CrfStatisticSubMessage { TestType = testName };
    }
    
    public StatisticMessage(CRFStatistics crfStatistics,
        StepStatistics stepStatistics,
        IEnumerable<BusType> availableBusTypes,
        string testName) : this(testName)
    {
        CRFBusStatisticsSubMessage? busStatisticsSubMessage = null;
        foreach (var busType in availableBusTypes)
        {
            switch(busType)
            {
                case BusType.BRI :
                case BusType.RGI:
                case BusType.CNVIO :
                {
                    // Each of these three buses is looked up by its own BusType key, and only the
                    // Packets traffic type is reported for either direction.
                    var crfBusStatisticsBase = crfStatistics[busType];
                    var macToCrfStatistics = crfBusStatisticsBase[BusTrafficDirection.MacToCrf][BusTrafficType.Packets];
                    var crfToMacStatistics = crfBusStatisticsBase[BusTrafficDirection.CrfToMac][BusTrafficType.Packets];
                    busStatisticsSubMessage = new CRFBusStatisticsSubMessage(busType, macToCrfStatistics, crfToMacStatistics);
                    break;
                }
                case BusType.STEP :
                {
                    // STEP has its own direction names: I2R fills the Mac-to-CRF slot and R2I
                    // fills the CRF-to-Mac slot, both from LFSR traffic.
                    var macToCrfStatistics = stepStatistics[BusTrafficDirectionStep.I2R][BusTrafficTypeStep.Lfsr];
                    var crfToMacStatistics = stepStatistics[BusTrafficDirectionStep.R2I][BusTrafficTypeStep.Lfsr];
                    busStatisticsSubMessage = new CRFBusStatisticsSubMessage(macToCrfStatistics, crfToMacStatistics);
                    break;
                }
            }
            // An entry is added for each enumerated bus type, so the list follows the order of
            // availableBusTypes.
            Data?.BusStatisticsSubMessages.Add(busStatisticsSubMessage);
        }
    }

    public override string ToString()
    {
        var sb = new StringBuilder();
        // Writes one tab-indented topic line, then one line per item with two tabs, e.g. key K
        // with value 5 gives "\t\tK: 5".
        void AppendValues(string topic, IDictionary<string, string> items)
        {
            sb.AppendLine($"\t{topic}:");
            foreach (var item in items)
                sb.AppendLine($"\t\t{item.Key}: {item.Value}");
        }

        if (Data != null)
        {
            foreach (var busStatisticsSubMessage in Data.BusStatisticsSubMessages)
            {
                sb.AppendLine(busStatisticsSubMessage.BusType.ToString());
                AppendValues("Mac -> CRF", busStatisticsSubMessage.MacToCrfValues);
                AppendValues("CRF -> Mac", busStatisticsSubMessage.CrfToMacValues);
                sb.AppendLine();
            }
        }

        return sb.ToString();
    }
}

[Serializable]
public class CrfStatisticSubMessage
{
    /// <summary>
    /// The attributes fix the JSON names testType and data, so renaming these properties leaves the
    /// serialized shape unchanged.
    /// </summary>
    [JsonProperty("testType")]
    public string TestType { get; set; } = string.Empty;

    [JsonProperty("data")]
    public List<CRFBusStatisticsSubMessage> BusStatisticsSubMessages { get; set; } = new List<CRFBusStatisticsSubMessage>();
}
