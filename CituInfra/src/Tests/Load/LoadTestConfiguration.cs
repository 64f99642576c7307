/*
 * Holds the load test's settings, all fixed at construction. It builds the CRF configuration from
 * the chosen data pattern, a fixed packet count, and the BRI, RGI and CNVIO bus options.
 */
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
    /// This value is passed unchanged as the packet count to the CRF configuration built below.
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
        // CreateCrfConfiguration comes from the base class; the stored pattern field is read only
        // here.
        CrfConfigurations = CreateCrfConfiguration(mDataPattern, MAX_PACKET_COUNT, briConfig, rgiConfig, cnvioConfig);
    }
}
