using System;
using CituInfra.Configurations.CRF;
using CituInfra.Enums;
using CituInfra.Modules;

namespace CituInfra.Tests.Load;

/// <summary>
/// Load Test specific configuration
/// </summary>
public class LoadTestConfiguration : TestConfigurationBase
{
    /// <summary>
    /// Every CRF configuration built here requests this packet count.
    /// </summary>
    public const uint MAX_PACKET_COUNT = 32767;
    
    private readonly DataPattern mDataPattern;

    public TimeSpan RefreshInterval { get; private set; }

    public TimeSpan TestDuration { get; private set; }
    public TestMode TestMode { get; private set; }
    public CrfConfigurations CrfConfigurations { get; private set; }

    public LoadTestConfiguration(
        bool isNoAutomation,
        bool isToResetConfiguration,
        DataPattern pattern,
        TimeSpan refreshInterval,
        TimeSpan testDuration,
        TestMode testMode,
        BusOptions briConfig,
        BusOptions rgiConfig,
        BusOptions cnvioConfig) : base(isNoAutomation, isToResetConfiguration)
    {
        mDataPattern = pattern;
        TestMode = testMode;
        TestDuration = testDuration;
        RefreshInterval = refreshInterval;
        CrfConfigurations = CreateCrfConfiguration(briConfig, rgiConfig, cnvioConfig);
    }

    /// <summary>
    /// Each bus option overwrites the bus config of its own bus type. If two options share a bus
    /// type, the last one wins.
    /// </summary>
    private CrfConfigurations CreateCrfConfiguration(params BusOptions[] busesOptions)
    {
        var crfConfigurations = new CrfConfigurations
        {
            DataPattern = mDataPattern,
            NumberOfPackets = MAX_PACKET_COUNT
        };
        foreach (var busConfiguration in busesOptions)
        {
            crfConfigurations[busConfiguration.BusType].BusConfig = busConfiguration.BusConfig;
            crfConfigurations[busConfiguration.BusType].CorrectableErrors = busConfiguration.CorrectableErrors;
            crfConfigurations[busConfiguration.BusType].NonCorrectableErrors = busConfiguration.NonCorrectableErrors;
            crfConfigurations[busConfiguration.BusType].PayloadErrors = busConfiguration.PayloadErrors;
        }
        return crfConfigurations;
    }
}
