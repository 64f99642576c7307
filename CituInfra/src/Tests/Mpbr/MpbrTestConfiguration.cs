using CituInfra.Enums;

namespace CituInfra.Tests.Mpbr;

/// <summary>
/// Mpbr test configuration: where the transmitted buffer comes from, and for the User source the
/// file that holds it.
/// </summary>
public class MpbrTestConfiguration : TestConfigurationBase
{
    public MpbrDataSource MpbrDataSource { get; private set; }
    public string UserDataFilePath { get; private set; }

    public MpbrTestConfiguration(CituOptions options) : base(options.NoAutomation, options.ResetConfig)
    {
        MpbrDataSource = options.MpbrDataSource;
        UserDataFilePath = options.UserDataFilePath;
    }
}
