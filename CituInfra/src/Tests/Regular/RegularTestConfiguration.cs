using CituInfra.Configurations.CRF;
using CituInfra.Enums;

namespace CituInfra.Tests.Regular;

/// <summary>
/// Regular test configuration: one generator run per test, bounded by a packet count (Packets), a
/// duration (Time) or a stop command (Continuous).
/// </summary>
public class RegularTestConfiguration : TestConfigurationBase
{
    public TimeSpan RefreshInterval { get; private set; }
    public TimeSpan TestDuration { get; private set; }
    public TestMode TestMode { get; private set; }
    public uint NumberOfPackets { get; private set; }
    public CrfConfigurations CrfConfigurations { get; private set; }

    public RegularTestConfiguration(
        bool isNoAutomation,
        bool isToResetConfiguration,
        DataPattern pattern,
        TimeSpan refreshInterval,
        TimeSpan testDuration,
        TestMode testMode,
        uint numberOfPackets,
        BusOptions briConfig,
        BusOptions rgiConfig,
        BusOptions cnvioConfig) : base(isNoAutomation, isToResetConfiguration)
    {
        TestMode = testMode;
        TestDuration = testDuration;
        RefreshInterval = refreshInterval;
        // Only the Packets mode limits the run; zero packets keeps the generator running.
        NumberOfPackets = testMode == TestMode.Packets ? numberOfPackets : 0;
        CrfConfigurations = CreateCrfConfiguration(pattern, NumberOfPackets, briConfig, rgiConfig, cnvioConfig);
    }
}
